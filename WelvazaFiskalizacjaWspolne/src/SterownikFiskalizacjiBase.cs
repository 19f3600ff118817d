using System;
using System.Collections.Generic;
using System.Linq;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Wspólna część sterowników: pozycje opłaty recyklingowej, dla których urządzenie nie ma
    /// stawki, nie trafiają na paragon fiskalny. Sterownik zbiera je w WyslaneOplatyDodatkowe
    /// (nazwa opłaty -> kwota), drukuje po paragonie jako listę niefiskalną i odejmuje ich sumę od
    /// kwoty wpłaconej.
    /// </summary>
    public abstract class SterownikFiskalizacjiBase
    {
        private readonly Dictionary<string, decimal> wyslaneOplatyDodatkowe = new Dictionary<string, decimal>();

        /// <summary>
        /// Opłaty dodatkowe bieżącego dokumentu, wysłane poza paragonem fiskalnym.
        /// </summary>
        protected IDictionary<string, decimal> WyslaneOplatyDodatkowe
        {
            get { return wyslaneOplatyDodatkowe; }
        }

        /// <summary>
        /// Czyści opłaty dodatkowe poprzedniego dokumentu.
        /// </summary>
        protected void WykonajPrzedRozpoczeciemFiskalizacji()
        {
            wyslaneOplatyDodatkowe.Clear();
        }

        /// <summary>
        /// Suma opłat dodatkowych bieżącego dokumentu.
        /// </summary>
        protected decimal SumaWplaconychOplat()
        {
            return wyslaneOplatyDodatkowe.Values.Sum();
        }

        /// <summary>
        /// False, gdy pozycja jest opłatą recyklingową, a urządzenie nie ma stawki opłaty: wtedy
        /// opłata trafia do WyslaneOplatyDodatkowe zamiast na paragon.
        /// </summary>
        protected bool FiskalizowacPozycje(TowarDokumentFiskalny pozycja, IEnumerable<AbstrakcyjnaStawkaVAT> stawkiUrzadzenia)
        {
            return !JestOplataPozaParagonem(pozycja, stawkiUrzadzenia, 1);
        }

        /// <summary>
        /// Jak FiskalizowacPozycje, ale storno opłaty spoza paragonu zmniejsza WyslaneOplatyDodatkowe.
        /// </summary>
        protected bool StornowacPozycje(TowarDokumentFiskalny pozycja, IEnumerable<AbstrakcyjnaStawkaVAT> stawkiUrzadzenia)
        {
            return !JestOplataPozaParagonem(pozycja, stawkiUrzadzenia, -1);
        }

        private bool JestOplataPozaParagonem(TowarDokumentFiskalny pozycja, IEnumerable<AbstrakcyjnaStawkaVAT> stawkiUrzadzenia, int znak)
        {
            if (!(pozycja.StawkaVAT is StawkaOplatyRecyklingowej) || stawkiUrzadzenia.Contains(pozycja.StawkaVAT))
                return false;
            decimal kwota = decimal.Round(pozycja.PrzeliczCenePoRabacie().BruttoPrzedRabatem, 2, MidpointRounding.AwayFromZero);
            decimal dotychczas;
            wyslaneOplatyDodatkowe.TryGetValue(pozycja.Nazwa ?? "", out dotychczas);
            wyslaneOplatyDodatkowe[pozycja.Nazwa ?? ""] = dotychczas + znak * kwota;
            if (wyslaneOplatyDodatkowe[pozycja.Nazwa ?? ""] == 0)
                wyslaneOplatyDodatkowe.Remove(pozycja.Nazwa ?? "");
            return true;
        }
    }
}
