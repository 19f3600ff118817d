/*
 * Immutable percentage VAT rate stored as a fraction, with value equality and a percent-formatted
 * text form. Equals and GetHashCode both use only the rate, so equal rates match as dictionary
 * keys.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne.StawkiVAT
{
    [Serializable]
    public class ProcentowaStawkaVAT:AbstrakcyjnaStawkaVAT
    {
        private readonly decimal wartoscStawki;

        /// <summary>
        /// Zwraca procentową stawkę opodatkowania w postaci wartości bazowej, np. dla VAT 23%
        /// zwrócone zostanie 0.23.
        /// </summary>
        public decimal WartoscStawki
        {
            get
            {
                return wartoscStawki;
            }
        }

        public ProcentowaStawkaVAT(decimal wartoscStawki)
        {
            this.wartoscStawki = wartoscStawki;
        }


        public override bool Equals(object obj)
        {
            // Decimal comparison ignores scale, so 0.23 and 0.230 are equal.
            return (obj is ProcentowaStawkaVAT) && ((ProcentowaStawkaVAT)obj).wartoscStawki == this.wartoscStawki;
        }

        public override int GetHashCode()
        {
            return this.wartoscStawki.GetHashCode();
        }

        public override string ToString()
        {
            // The "0%" format multiplies by 100, e.g. 0.23 prints as "Stawka VAT 23%".
            return string.Format("Stawka VAT {0:0%}", this.wartoscStawki);
        }
    }
}
