using System.Collections.Generic;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Source of the driver name dictionary; its values are class names that the driver factory can
    /// load by type name.
    /// </summary>
    public interface IDostawcaNazwSterownikow
    {
        /// <summary>
        /// Udostępnia słownik nazw sterowników fiskalnych.
        /// </summary>
        /// <value>Kluczem jest nazwa producenta i typu drukarki, wartością klucza nazwa klasy sterownika.</value>
        IDictionary<string, string> SlownikNazwSterownikow { get; }
    }
}
