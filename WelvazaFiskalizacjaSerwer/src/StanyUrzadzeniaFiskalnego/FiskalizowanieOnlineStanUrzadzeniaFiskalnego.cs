/*
 * Handles a receipt opened by a client that holds a reservation. The class keeps the reservation
 * state it came from and hands the device back to that same object after finishing, cancelling or
 * an error, so the client's token stays valid.
 */
using System;
using Welvaza.Fiskalizacja.Wspolne;
using System.Reflection;

using log4net;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    public class FiskalizowanieOnlineStanUrzadzeniaFiskalnego : FiskalizowanieStanUrzadzeniaFiskalnego
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The same instance is reinstalled, so it keeps its token; creating a new reserved state
        /// would take a fresh token instead.
        /// </summary>
        private readonly ZarezerwowaneStanUrzadzeniaFiskalnego stanRezerwacji;

        public FiskalizowanieOnlineStanUrzadzeniaFiskalnego(ZarezerwowaneStanUrzadzeniaFiskalnego stanPoprzedni) : base(stanPoprzedni)
        {
            this.stanRezerwacji = stanPoprzedni;
        }

        public override void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            base.ZakonczFiskalizacje(idParagonu, wplaconaKwota, nrIdNabywcy);
            urzadzenie.Stan = stanRezerwacji;
        }

        public override void AnulujFiskalizacje()
        {
            base.AnulujFiskalizacje();
            urzadzenie.Stan = stanRezerwacji;
        }

        public override void PrzejmijRezerwacje()
        {
            // Taking over the reservation abandons the open receipt, and the device falls back to
            // the reserved state.
            AnulujFiskalizacje();
        }

        public override void BladBezobslugowy()
        {
            urzadzenie.Stan = stanRezerwacji;
            base.BladBezobslugowy();
        }

        public override void BladObslugowy()
        {
            try
            {
                urzadzenie.SterownikFiskalizacji.AnulujFiskalizacje();
            }
            catch (Exception e)
            {
                log.Warn("Błąd podczas anulowania fiskalizacji", e);
            }
            urzadzenie.Wstrzymaj();
            // Resuming restores the reservation, not this receipt, because the document was
            // cancelled above.
            urzadzenie.Stan = new WstrzymaneStanUrzadzeniaFiskalnego(stanRezerwacji);
        }
    }
}
