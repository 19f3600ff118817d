/*
 * Device working through queued offline jobs without a reservation. It can open a receipt, and it
 * goes back to free once the worker finds the queue empty.
 */
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    class TrybOfflineStanUrzadzeniaFiskalnego : AbstrakcyjnyStanUrzadzeniaFiskalnego
    {
        public TrybOfflineStanUrzadzeniaFiskalnego(IStanUrzadzeniaFiskalnego poprzedniStan): base(poprzedniStan.Urzadzenie)
        {
        }

        public override void RozpocznijFiskalizacje(DokumentFiskalny dokument, int idParagonu)
        {
            // The driver opens the receipt before the state switches, so a failed start leaves the
            // device in offline mode.
            urzadzenie.SterownikFiskalizacji.RozpocznijFiskalizacje(dokument, idParagonu);
            var stanFiskalizowania = new FiskalizowanieOfflineStanUrzadzeniaFiskalnego(this);
            urzadzenie.Stan = stanFiskalizowania;
        }

        public override void PustaKolejkaZadan()
        {
            urzadzenie.Stan = new WolnyStanUrzadzeniaFiskalnego(urzadzenie);
        }

        public override void BladObslugowy()
        {
            urzadzenie.Stan = new WstrzymaneStanUrzadzeniaFiskalnego(this);
            urzadzenie.Wstrzymaj();
        }
    }
}
