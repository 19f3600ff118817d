/*
 * Closes the receipt with the paid amount and buyer identification number as the last queued step
 * of an online fiscalisation, then marks this step Zafiskalizowany.
 */
using Welvaza.Fiskalizacja.Wspolne;
using log4net;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieZakonczeniaFiskalizacjiOnline : AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow
    {
        private readonly int idParagonu;
        private readonly decimal wplaconaKwota;
        private readonly NumerIdentNabywcyFiskalizacja numerIdNabywcy;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ZadanieZakonczeniaFiskalizacjiOnline(ZadanieFiskalizacjiOnline zadanieGlowne, int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
            : base(zadanieGlowne)
        {
            this.idParagonu = idParagonu;
            this.wplaconaKwota = wplaconaKwota;
            // May be null; it is passed on to the device unchanged.
            this.numerIdNabywcy = nrIdNabywcy;
        }

        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            urzadzenie.ZakonczFiskalizacje(idParagonu, wplaconaKwota,numerIdNabywcy);
            // Set only after ZakonczFiskalizacje returns; if that call throws, the base handling
            // sets an error state instead.
            StanFiskalizacji = StanFiskalizacjiClass.Zafiskalizowany;
        }
    }
}
