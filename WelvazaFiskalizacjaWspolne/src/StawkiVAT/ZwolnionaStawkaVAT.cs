/*
 * Represents a VAT-exempt rate that carries no data. Every instance equals every other, all
 * instances share one hash code taken from the type, and each prints a fixed label.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.StawkiVAT
{
    /// <summary>
    /// Klasa reprezentuje stawkę podatku VAT zwolnioną z podatku
    /// </summary>
    [Serializable]
    public class ZwolnionaStawkaVAT : AbstrakcyjnaStawkaVAT
    {
        /// <summary>
        /// The is test also accepts instances of derived classes.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is ZwolnionaStawkaVAT);
        }

        public override string ToString()
        {
            return "Zwolniona stawka VAT";
        }

        public override int GetHashCode()
        {
            return typeof(ZwolnionaStawkaVAT).GetHashCode();
        }
    }
}
