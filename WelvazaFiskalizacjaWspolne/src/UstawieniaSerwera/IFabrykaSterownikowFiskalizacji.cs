namespace Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera
{
    /// <summary>
    /// Definiuje interfejs dla obiektu fabryki sterowników fiskalnych.
    /// </summary>
    /// <remarks>
    /// Dzięki temu fabryce, klient nie musi być bezpośrednio zależny
    /// od klasy produktu.
    /// </remarks>
    public interface IFabrykaSterownikowFiskalizacji
    {
        /// <summary>
        /// Pobiera sterownik fiskalny.
        /// </summary>
        /// <returns>obiekt sterownika fiskalnego</returns>
        ISterownikFiskalizacji ZwrocSterownikFiskalizacji(System.IO.Ports.SerialPort port);
    }
}
