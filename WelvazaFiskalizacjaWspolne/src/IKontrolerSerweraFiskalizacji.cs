using Welvaza.Fiskalizacja.Serwer.Ustawienia;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Controls the lifetime and settings of the fiscalisation server and exposes the driver names
    /// and serial ports it can use.
    /// </summary>
    public interface IKontrolerSerweraFiskalizacji: IDostawcaNazwSterownikow, IDostawcaListyPortowSzeregowych
    {
        /// <summary>
        /// Uruchamia serwer fiskalizacji
        /// </summary>
        /// <param name="ustawienia">ustawienia serwera fiskalizacji</param>
        void UruchomSerwer(UstawieniaSerweraFiskalizacji ustawienia);

        /// <summary>
        /// Zwraca ustawienia serwera fiskalizacji załadowane ze źródła (zwykle plik)
        /// </summary>
        /// <returns>ustawienia serwera fiskalizacji</returns>
        UstawieniaSerweraFiskalizacji PobierzUstawienia();

        /// <summary>
        /// Returns the same settings as PobierzUstawienia, but as XML text.
        /// </summary>
        string PobierzUstawieniaXML();

        /// <summary>
        /// Zatrzymuje serwer fiskalizacji
        /// </summary>
        void ZatrzymajSerwer();

        /// <summary>
        /// Zmienia ustawienia serwera fiskalizacji
        /// </summary>
        void ZmienUstawienia(UstawieniaSerweraFiskalizacji ustawienia);
    }
}
