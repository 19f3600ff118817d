/*
 * Programs the printer header lines as a queued task. Failures go through the base error handling,
 * and a successful run leaves the state at Oczekuje because nothing sets it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieProgramowaniaNaglowka : AbstrakcyjneZadanieFiskalizacjiZObslugaBledow
    {
        private readonly IEnumerable<string> linieNaglowka;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ZadanieProgramowaniaNaglowka(IEnumerable<string> linieNaglowka, string nazwaStanowiska)
        {
            // Rejects null at construction, so the failure reaches the caller instead of appearing
            // later when the queue runs.
            if (linieNaglowka == null)
            {
                throw new ArgumentNullException("linieNaglowka");
            }
            // The sequence is stored as given and read only when the task runs.
            this.linieNaglowka = linieNaglowka;
            this.nazwaStanowiska = nazwaStanowiska;
        }

        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            urzadzenie.ProgramujNaglowek(linieNaglowka);
        }
    }
}
