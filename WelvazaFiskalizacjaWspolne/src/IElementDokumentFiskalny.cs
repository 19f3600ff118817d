/*
 * Contract for a fiscal document element that can register or cancel itself on a given driver.
 */
namespace Welvaza.Fiskalizacja.Wspolne
{
    public interface IElementDokumentFiskalny
    {
        void Fiskalizuj(ISterownikFiskalizacji iSterownikFiskalizacji);

        void Storno(ISterownikFiskalizacji iSterownikFiskalizacji);
    }
}
