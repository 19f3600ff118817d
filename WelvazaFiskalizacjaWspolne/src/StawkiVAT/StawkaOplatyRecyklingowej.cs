using System;

namespace Welvaza.Fiskalizacja.Wspolne.StawkiVAT
{
    /// <summary>
    /// Klasa reprezentuje stawkę opłaty recyklingowej
    /// </summary>
    [Serializable]
    public class StawkaOplatyRecyklingowej : AbstrakcyjnaStawkaVAT
    {
        private bool m_obslugujOplate;
        private bool m_fiskalizujWTechnicznymZerze;

        /// <summary>
        /// With no arguments, both fee handling and technical-zero fiscalization are off.
        /// </summary>
        public StawkaOplatyRecyklingowej() : this(false, false) { }
        public StawkaOplatyRecyklingowej(bool obslugujOplate, bool fiskalizujWTechnicznymZerze)
        {
            m_obslugujOplate = obslugujOplate;
            m_fiskalizujWTechnicznymZerze = fiskalizujWTechnicznymZerze;
        }

        /// <summary>
        /// Any two instances are equal whatever their flags, so the flags never distinguish rates
        /// in comparisons or hashed collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is StawkaOplatyRecyklingowej);
        }

        public override string ToString()
        {
            return "Stawka opłaty recyklingowej";
        }

        /// <summary>
        /// Hashing the type matches Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return typeof(StawkaOplatyRecyklingowej).GetHashCode();
        }

        /// <summary>
        /// Wartość mówiąca czy urządzenie obsługuje opłatę recyklingową
        /// </summary>
        public bool ObslugujOplate { get => m_obslugujOplate; }

        /// <summary>
        /// Wartość mówiąca czy urządzenie fiskalizuje opłaty recyklingowe w transakcjach w technicznym zerze
        /// </summary>
        public bool FiskalizujWTechnicznymZerze { get => m_fiskalizujWTechnicznymZerze; }
    }
}
