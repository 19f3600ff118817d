/*
 * Opens the cash drawer as a queued task without the shared error handling; any exception is only
 * logged, leaving the state and finish time unchanged.
 */
using System;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;
using log4net;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieOtwarciaSzuflady : DostawcaStanuZadania, IZadanieFiskalizacji
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Wykonaj(IUrzadzenieFiskalne urzadzenie)
        {
            try
            {
                urzadzenie.OtworzSzuflade();
            }
            catch (Exception e)
            {
                log.Error("Błąd podczas otwierania szuflady", e);
            }
        }
    }
}
