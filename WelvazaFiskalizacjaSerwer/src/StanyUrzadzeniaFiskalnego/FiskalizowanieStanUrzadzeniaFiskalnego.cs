/*
 * Common behaviour while a receipt is open on the printer. Selling an item, voiding, selling and
 * returning containers, and finishing or cancelling are all passed straight to the driver, and
 * each item applies itself to the driver. Subclasses add a state change after each of these calls,
 * so the change happens only if the driver call does not throw.
 */
using System;
using System.Reflection;

using log4net;
using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.Serwer.StanyUrzadzeniaFiskalnego
{
    public abstract class FiskalizowanieStanUrzadzeniaFiskalnego : AbstrakcyjnyStanUrzadzeniaFiskalnego
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public FiskalizowanieStanUrzadzeniaFiskalnego(IStanUrzadzeniaFiskalnego poprzedniStan) : base(poprzedniStan.Urzadzenie)
        {
        }

        public override void FiskalizujPozycje(IElementDokumentFiskalny pozycja)
        {
            // Double dispatch: the item itself decides which driver call sells it.
            pozycja.Fiskalizuj(urzadzenie.SterownikFiskalizacji);
        }

        public override void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            urzadzenie.SterownikFiskalizacji.ZakonczFiskalizacje(idParagonu, wplaconaKwota, nrIdNabywcy);
        }

        public override void AnulujFiskalizacje()
        {
            urzadzenie.SterownikFiskalizacji.AnulujFiskalizacje();
        }

        public override void StornoPozycji(IElementDokumentFiskalny pozycja)
        {
            pozycja.Storno(urzadzenie.SterownikFiskalizacji);
        }

        public override void SprzedajOpakowanie(OpakowanieDokumentFiskalny opakowanie)
        {
            urzadzenie.SterownikFiskalizacji.SprzedazOpakowania(opakowanie);
        }

        public override void ZwrocOpakowanie(OpakowanieDokumentFiskalny opakowanie)
        {
            urzadzenie.SterownikFiskalizacji.ZwrotOpakowania(opakowanie);
        }

        public override void BladBezobslugowy()
        {
            // Best-effort cancel of the open document; a failure is only logged, so the
            // fatal-state check below still runs.
            try
            {
                urzadzenie.SterownikFiskalizacji.AnulujFiskalizacje();
            }
            catch (Exception ex)
            {
                log.Warn("Błąd podczas anulowania fiskalizacji dokumentu", ex);
            }
            base.BladBezobslugowy();            
        }
    }
}
