/*
 * Handles a receipt that is open while queued offline jobs run. The base class drives the printer,
 * and this class returns the device to offline mode afterwards, not to a reservation.
 */
using System;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using System.Reflection;
using log4net;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    public class FiskalizowanieOfflineStanUrzadzeniaFiskalnego : FiskalizowanieStanUrzadzeniaFiskalnego
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public FiskalizowanieOfflineStanUrzadzeniaFiskalnego(IStanUrzadzeniaFiskalnego poprzedniStan)
            : base(poprzedniStan)
        {
        }

        public override void AnulujFiskalizacje()
        {
            // The driver call runs first; if it throws, the device stays in this
            // fiscalizing-offline state.
            base.AnulujFiskalizacje();
            urzadzenie.Stan = new TrybOfflineStanUrzadzeniaFiskalnego(this);
        }

        public override void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota,
                                                 NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            base.ZakonczFiskalizacje(idParagonu, wplaconaKwota, nrIdNabywcy);
            urzadzenie.Stan = new TrybOfflineStanUrzadzeniaFiskalnego(this);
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
            // A cancellation failure is only logged, so the pause and the state switch still
            // happen; resuming later restores offline mode, not this document state.
            urzadzenie.Wstrzymaj();
            urzadzenie.Stan = new WstrzymaneStanUrzadzeniaFiskalnego(new TrybOfflineStanUrzadzeniaFiskalnego(this));
        }

        public override void BladBezobslugowy()
        {
            // Offline mode is where the device falls back to when the printer is still usable
            // after the error.
            urzadzenie.Stan = new TrybOfflineStanUrzadzeniaFiskalnego(this);
            base.BladBezobslugowy();
        }
    }
}
