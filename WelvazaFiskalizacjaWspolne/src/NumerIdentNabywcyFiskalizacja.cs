/*
 * Serializable pair of a buyer number type and a number value. The plain accessors do no
 * validation, so any combination, including a null number, can be stored.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Numer identyfikacyjny nabywcy (np. NIP) drukowany na paragonie przy jego zakończeniu.
    /// </summary>
    [Serializable]
    public class NumerIdentNabywcyFiskalizacja
    {
        private TypNumeruIdNabywcy typNumeruIdentNabywcy;
        private string numerIdentNabywcy;

        /// <summary>
        /// Leaves the type at the enum's default value and the number null, for callers that fill
        /// the properties later.
        /// </summary>
        public NumerIdentNabywcyFiskalizacja() {}

        public NumerIdentNabywcyFiskalizacja(TypNumeruIdNabywcy typNumeruIdentNabywcy, string numerIdentNabywcy)
        {
            this.typNumeruIdentNabywcy = typNumeruIdentNabywcy;
            this.numerIdentNabywcy = numerIdentNabywcy;
        }

        public TypNumeruIdNabywcy TypNumeruIdentNabywcy
        {
            get { return typNumeruIdentNabywcy; }
            set { typNumeruIdentNabywcy = value; }
        }

        public string NumerIdentNabywcy
        {
            get { return numerIdentNabywcy; }
            set { numerIdentNabywcy = value; }
        }
    }
}
