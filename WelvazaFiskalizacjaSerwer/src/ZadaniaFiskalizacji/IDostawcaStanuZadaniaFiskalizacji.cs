using System;
using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    /// <summary>
    /// Zlecający zadanie może zapytać o status. Zwraca informacje o postępie prac.
    /// </summary>
    public interface IDostawcaStanuZadaniaFiskalizacji
    {

        /// <summary>
        /// Unique within the process only. It comes from a shared counter that starts at 0.
        /// </summary>
        int IdZadania { get; }

        /// <summary>
        /// Zwraca bieżący stan wykonania zadania.
        /// </summary>
        StanFiskalizacjiClass StanFiskalizacji { get; set; }

        /// <summary>
        /// Zwraca nazwę urządzenia fiskalnego wykonującego zadanie.
        /// </summary>
        String NazwaUrzadzenia { get; }

        /// <summary>
        /// Zwraca nazwę stanowiska, z którego zadanie zostało zlecone.
        /// </summary>
        String NazwaStanowiska { get; }

        /// <summary>
        /// Zwraca czas zakończenia zadania.
        /// </summary>
        DateTime? CzasZakonczenia { get; }
    }
}
