/*
 * Runs the daily report as a queued task, recording the device name, marking success as
 * Zafiskalizowany and stamping the finish time whether or not the report succeeds.
 */
using Welvaza.Fiskalizacja.Wspolne;
using System;
using log4net;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieWykonaniaRaportuDobowego : AbstrakcyjneZadanieFiskalizacjiZObslugaBledow
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ZadanieWykonaniaRaportuDobowego(string nazwaStanowiska)
        {
            this.nazwaStanowiska = nazwaStanowiska;
        }
        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            try
            {
                log.Info("Wykonywanie raportu dobowego");
                log.Debug(urzadzenie);
                // Set before the report call, so the status names the device even if the report
                // fails.
                this.nazwaUrzadzenia = urzadzenie.NazwaUrzadzenia;
                urzadzenie.WykonajRaportDobowy();
                StanFiskalizacji = StanFiskalizacjiClass.Zafiskalizowany;
            }
            finally
            {
                // The finally block runs before the base Wykonaj catches any exception, so failed
                // reports also get a finish time.
                czasZakonczenia = System.DateTime.Now;
            }
        }
    }
}
