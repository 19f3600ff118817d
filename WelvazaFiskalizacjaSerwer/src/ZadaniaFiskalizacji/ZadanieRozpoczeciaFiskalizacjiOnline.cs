/*
 * Opens a receipt on the device as the first step of an online fiscalisation, forwarding the
 * receipt id and, when given, the fiscal document.
 */
using System.Reflection;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using log4net;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieRozpoczeciaFiskalizacjiOnline : AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow
    {
        private int idParagonu;
        private DokumentFiskalny m_dok;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Leaves the document null, so the device starts the receipt without document data.
        /// </summary>
        public ZadanieRozpoczeciaFiskalizacjiOnline(ZadanieFiskalizacjiOnline zadanieGlowne, int idParagonu)
            :base(zadanieGlowne)
        {
            this.idParagonu = idParagonu;
            m_dok = null;
        }

        public ZadanieRozpoczeciaFiskalizacjiOnline(ZadanieFiskalizacjiOnline zadanieGlowne, int idParagonu, DokumentFiskalny dokFisk)
        : base(zadanieGlowne)
        {
            this.idParagonu = idParagonu;
            this.m_dok = dokFisk;
        }

        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            // Sets no state on success; exceptions go to the base error handling.
            urzadzenie.RozpocznijFiskalizacje(m_dok, idParagonu);
        }
    }
}
