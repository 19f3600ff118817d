/*
 * Pairs the station name given when a device was reserved with the device itself; one instance is
 * stored per reservation token, and neither value changes after construction.
 */
namespace Welvaza.Fiskalizacja.Serwer
{
    internal class InformacjeORezerwacji
    {
        private readonly string nazwaStanowiska;

        private readonly UrzadzenieFiskalne urzadzenie;

        public string NazwaStanowiska
        {
            get { return this.nazwaStanowiska; }
        }

        public UrzadzenieFiskalne Urzadzenie
        {
            get { return this.urzadzenie; }
        }

        public InformacjeORezerwacji(string nazwaStanowiska, UrzadzenieFiskalne urzadzenie)
        {
            this.nazwaStanowiska = nazwaStanowiska;
            this.urzadzenie = urzadzenie;
        }
    }
}
