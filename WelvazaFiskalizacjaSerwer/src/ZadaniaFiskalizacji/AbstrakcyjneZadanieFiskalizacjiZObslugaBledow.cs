/*
 * Runs a task's device commands and turns each known fiscal exception into a logged error, a
 * device error call and a task state. Subclasses put their device calls in WykonajPolecenia, and
 * Wykonaj wraps that call. If a subclass sets a success state and then throws, the error state set
 * here replaces it. Exceptions of any other type are not caught and leave Wykonaj.
 */
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using log4net;
using System.Reflection;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    /// <summary>
    /// Obsługuje błędy fiskalizacji.
    /// </summary>
    public abstract class AbstrakcyjneZadanieFiskalizacjiZObslugaBledow : DostawcaStanuZadania, IZadanieFiskalizacji
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passes null device and station names; subclasses using this constructor set
        /// nazwaStanowiska themselves afterwards.
        /// </summary>
        protected AbstrakcyjneZadanieFiskalizacjiZObslugaBledow()
            : base(null, null)
        {
        }

        protected AbstrakcyjneZadanieFiskalizacjiZObslugaBledow(string nazwaUrzadzenia, string nazwaStanowiska)
            : base(nazwaUrzadzenia, nazwaStanowiska)
        {

        }

        public virtual void Wykonaj(IUrzadzenieFiskalne urzadzenie)
        {
            try
            {
                WykonajPolecenia(urzadzenie);
            }
            catch (DrukarkaOfflineException e)
            {
                // Offline printer is the only case that calls neither BladObslugowy nor
                // BladBezobslugowy on the device; it only records the state.
                log.Error("Drukarka w trybie offline", e);
                stanFiskalizacji = StanFiskalizacjiClass.DrukarkaOffline;
                StanFiskalizacji = StanFiskalizacjiClass.DrukarkaOffline;
            }
            catch (BrakPapieruException e)
            {
                log.Error("Brak papieru", e);
                // Paper, daily-report and transmission failures report BladObslugowy to the
                // device, while NIP, buyer-data and other fiscal failures below report
                // BladBezobslugowy.
                urzadzenie.BladObslugowy();
                StanFiskalizacji = StanFiskalizacjiClass.BrakPapieru;
            }
            catch (NiewykonanyRaportDobowyException e)
            {
                log.Error("Niewykonany raport dobowy", e);
                urzadzenie.BladObslugowy();
                StanFiskalizacji = StanFiskalizacjiClass.NiewykonanyRaportDobowy;
            }
            catch (BladTransmisjiException e)
            {
                log.Error("Błąd transmisji", e);
                urzadzenie.BladObslugowy();
                StanFiskalizacji = StanFiskalizacjiClass.BladTransmisji;
            }
            catch (NiepoprawnyNIPException)
            {
                log.Error("Brak/Błędny numer NIP nabywcy.");
                urzadzenie.BladBezobslugowy();
                StanFiskalizacji = StanFiskalizacjiClass.NiepoprawnyNIP;
            }
            catch (BladDanychNabywcyException)
            {
                log.Error("Brak/Błędny numer NIP nabywcy.");
                urzadzenie.BladBezobslugowy();
                StanFiskalizacji = StanFiskalizacjiClass.NiepoprawneDaneNabywcy;
            }
            catch (FiskalizacjaException e)
            {
                log.Error("Błąd fiskalizacji", e);
                urzadzenie.BladBezobslugowy();
                // FiskalizacjaException is caught after the specific types, so they keep their own
                // handling, and its message is kept in a generic Blad state.
                StanFiskalizacji = new StanFiskalizacjiClass( StanFiskalizacjiClass.StanFiskalizacjiEnum.Blad, e.Message);
            }
        }

        /// <summary>
        /// Subclasses issue their device commands here; exceptions they throw are handled by
        /// Wykonaj.
        /// </summary>
        public abstract void WykonajPolecenia(IUrzadzenieFiskalne urzadzenie);
    }
}
