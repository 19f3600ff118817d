/*
 * Sends one sale position to the open receipt as a queued step of an online fiscalisation.
 */
using Welvaza.Fiskalizacja.Wspolne;
using log4net;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieWyslaniaPozycjiFiskalizacjiOnline : AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow
    {
        private readonly IElementDokumentFiskalny pozycja;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ZadanieWyslaniaPozycjiFiskalizacjiOnline(ZadanieFiskalizacjiOnline zadanieGlowne, IElementDokumentFiskalny pozycja)
            : base(zadanieGlowne)
        {
            this.pozycja = pozycja;
        }

        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            urzadzenie.FiskalizujPozycje(pozycja);
            // Logged only when FiskalizujPozycje returned without throwing; otherwise the base
            // error handling runs instead.
            log.DebugFormat("Zafiskalizowano pozycję {0}", pozycja);
        }
    }
}
