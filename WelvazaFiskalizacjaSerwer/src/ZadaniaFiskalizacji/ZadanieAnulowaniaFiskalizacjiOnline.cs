/*
 * Cancels the current receipt on the device, marks this step Anulowany and sets the finish time on
 * the parent online task rather than on this step.
 */
using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public class ZadanieAnulowaniaFiskalizacjiOnline : AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow
    {
        public ZadanieAnulowaniaFiskalizacjiOnline(ZadanieFiskalizacjiOnline zadanieGlowne)
            : base(zadanieGlowne)
        {
        }

        public override void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie)
        {
            // If cancelling throws, the two lines after it are skipped and the base error handling
            // sets the state instead.
            urzadzenie.AnulujFiskalizacje();
            StanFiskalizacji = StanFiskalizacjiClass.Anulowany;
            zadanieGlowne.CzasZakonczenia = System.DateTime.Now;
        }
    }
}
