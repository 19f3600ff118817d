/*
 * Base class for helper jobs that belong to an online fiscalization job. Reading or writing
 * StanFiskalizacji goes through to the main job, so the helper and the main job share one
 * fiscalization status.
 */
using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public abstract class AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow : AbstrakcyjneZadanieFiskalizacjiZObslugaBledow
    {
        protected readonly ZadanieFiskalizacjiOnline zadanieGlowne;

        public AbstrakcyjneZadanieFiskalizacjiOnlineZObslugaBledow(ZadanieFiskalizacjiOnline zadanieGlowne)
        {
            this.zadanieGlowne = zadanieGlowne;
        }

        public override StanFiskalizacjiClass StanFiskalizacji
        {
            get { return zadanieGlowne.StanFiskalizacji; }
            set { zadanieGlowne.StanFiskalizacji = value; }
        }
    }
}
