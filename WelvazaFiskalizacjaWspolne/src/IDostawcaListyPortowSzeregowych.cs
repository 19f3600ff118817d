using System.Collections.Generic;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Source of serial port names offered when a printer connection is configured.
    /// </summary>
    public interface IDostawcaListyPortowSzeregowych
    {
        /// <summary>
        /// Zwraca listę portów szeregowych dostępnych na wybranym PC
        /// </summary>
        ICollection<string> DostepnePortyCOM { get; }
    }
}
