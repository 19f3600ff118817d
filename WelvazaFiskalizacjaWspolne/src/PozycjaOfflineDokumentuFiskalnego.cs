/*
 * Holds one element of an offline fiscal job together with whether it is to be sold or voided;
 * both values are plain fields read and written through the properties below.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Jedna pozycja zadania fiskalizacji offline: element dokumentu i to, czy go sprzedać, czy
    /// stornować.
    /// </summary>
    [Serializable]
    public class PozycjaOfflineDokumentuFiskalnego
    {
        public enum RodzajPozycjiEnum
        {
            Normalna,
            Stornowana
        }

        private IElementDokumentFiskalny element;
        private RodzajPozycjiEnum rodzajPozycji;

        /// <summary>
        /// Leaves Element null and RodzajPozycji at Normalna, the enum's first value, until the
        /// setters fill them in.
        /// </summary>
        public PozycjaOfflineDokumentuFiskalnego() {}

        public PozycjaOfflineDokumentuFiskalnego(IElementDokumentFiskalny element, RodzajPozycjiEnum rodzajPozycji)
        {
            this.element = element;
            this.rodzajPozycji = rodzajPozycji;
        }

        public IElementDokumentFiskalny Element
        {
            get { return element; }
            set { element = value; }
        }

        public RodzajPozycjiEnum RodzajPozycji
        {
            get { return rodzajPozycji; }
            set { rodzajPozycji = value; }
        }
    }
}
