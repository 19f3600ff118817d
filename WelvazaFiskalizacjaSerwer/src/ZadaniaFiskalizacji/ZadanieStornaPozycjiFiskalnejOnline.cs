/*
 * Voids one position on the open receipt as a queued step of an online fiscalisation, with errors
 * handled by the base class.
 */
using Welvaza.Fiskalizacja.Wspolne;
using log4net;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieStornaPozycjiFiskalnejOnline : AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow
    {
        private readonly IElementDokumentFiskalny pozycja;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ZadanieStornaPozycjiFiskalnejOnline(ZadanieFiskalizacjiOnline zadanieGlowne, IElementDokumentFiskalny pozycja)
            : base(zadanieGlowne)
        {
            this.pozycja = pozycja;
        }

        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            // Runs after all earlier queued steps, since the device queue keeps the order tasks
            // were added.
            urzadzenie.StornoPozycji(pozycja);
        }
    }
}
