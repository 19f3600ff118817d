/*
 * Paused device. The worker thread waits on the resume flag while this state remembers which state
 * to return to. A plain resume restores that state unconditionally. Recovery after an error first
 * reopens the port, then cancels any open document, then asks the driver whether fiscalizing is
 * possible.
 */
using System;
using Welvaza.Fiskalizacja.Wspolne;
using System.Reflection;

using log4net;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    class WstrzymaneStanUrzadzeniaFiskalnego : AbstrakcyjnyStanUrzadzeniaFiskalnego
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The state that both Wznow and a successful WznowPoBledzie put back.
        /// </summary>
        private readonly IStanUrzadzeniaFiskalnego stanPoprzedni;

        public WstrzymaneStanUrzadzeniaFiskalnego(IStanUrzadzeniaFiskalnego stanPoprzedni)
            : base(stanPoprzedni.Urzadzenie)
        {
            this.stanPoprzedni = stanPoprzedni;
        }

        public override void Wznow()
        {
            // The state is restored before the worker is released, so when the worker continues it
            // sees the previous state.
            urzadzenie.Stan = stanPoprzedni;
            urzadzenie.Wznow();
        }

        /// <summary>
        /// Further operator-attention errors while paused are ignored.
        /// </summary>
        public override void BladObslugowy()
        {
        }

        public override WynikPrzywracaniaPoBledzie WznowPoBledzie()
        {
            try
            {
                if (!urzadzenie.SterownikFiskalizacji.Port.IsOpen)
                {
                    urzadzenie.SterownikFiskalizacji.Port.Open();
                }
            }
            catch (Exception e)
            {
                log.Warn("Nie udało się otworzyć portu przy wznowieniu", e);
                // If the port cannot be opened, recovery ends at once and the device stays paused.
                return WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac;
            }

            try
            {
                // Any document left open is cancelled; a failure here is tolerated because the
                // check below decides the outcome.
                urzadzenie.SterownikFiskalizacji.AnulujFiskalizacje();
            }
            catch (Exception e)
            {
                log.Warn("Nieudana próba anulowania dokumentu", e);
            }

            log.Debug("Sprawdzanie możliwości dalszej fiskalizacji");
            WynikPrzywracaniaPoBledzie wynik = urzadzenie.SterownikFiskalizacji.SprawdzCzyMoznaFiskalizowac();
            // Any result that contains the MoznaFiskalizowac bit counts as success. Pending
            // jobs are dropped, and the state is restored before the worker is woken.
            if ((wynik & WynikPrzywracaniaPoBledzie.MoznaFiskalizowac) == WynikPrzywracaniaPoBledzie.MoznaFiskalizowac)
            {
                log.Debug("Można fiskalizować");
                urzadzenie.WyczyscKolejkeZadan();
                urzadzenie.Stan = stanPoprzedni;
                urzadzenie.Wznow();
            }
            return wynik;
        }

        public override void WykonajRaportDobowy()
        {
            urzadzenie.SterownikFiskalizacji.WykonajRaportDobowy();
        }
    }
}
