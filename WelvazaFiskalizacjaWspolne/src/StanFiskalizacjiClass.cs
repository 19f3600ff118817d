/*
 * Represents a transaction's fiscalisation state as an enum value plus a free-text description,
 * and offers shared ready-made instances for common states. Equals, GetHashCode and the == and !=
 * operators look only at the enum value. A description can therefore ride along with a state
 * without changing how that state compares. ToString shows both parts.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Klasa reprezentuje stan fiskalizacji transakcji.
    /// </summary>
    [Serializable]
    public class StanFiskalizacjiClass
    {
        /// <summary>
        /// Ready-made states with an empty description, one for each enum member except Pomijany.
        /// These instances are shared, and both properties have public setters, so an assignment
        /// through one of these fields is seen by every caller that uses it.
        /// </summary>
        public static readonly StanFiskalizacjiClass Anulowany = new StanFiskalizacjiClass(StanFiskalizacjiEnum.Anulowany);
        public static readonly StanFiskalizacjiClass Blad = new StanFiskalizacjiClass(StanFiskalizacjiEnum.Blad);
        public static readonly StanFiskalizacjiClass BladKrytyczny = new StanFiskalizacjiClass(StanFiskalizacjiEnum.BladKrytyczny);
        public static readonly StanFiskalizacjiClass BladTransmisji = new StanFiskalizacjiClass(StanFiskalizacjiEnum.BladTransmisji);
        public static readonly StanFiskalizacjiClass BrakPapieru = new StanFiskalizacjiClass(StanFiskalizacjiEnum.BrakPapieru);
        public static readonly StanFiskalizacjiClass Fiskalizowanie = new StanFiskalizacjiClass(StanFiskalizacjiEnum.Fiskalizowanie);
        public static readonly StanFiskalizacjiClass NiewykonanyRaportDobowy = new StanFiskalizacjiClass(StanFiskalizacjiEnum.NiewykonanyRaportDobowy);
        public static readonly StanFiskalizacjiClass Nieznany = new StanFiskalizacjiClass(StanFiskalizacjiEnum.Nieznany);
        public static readonly StanFiskalizacjiClass Oczekuje = new StanFiskalizacjiClass(StanFiskalizacjiEnum.Oczekuje);
        public static readonly StanFiskalizacjiClass UrzadzenieNiedostepne = new StanFiskalizacjiClass(StanFiskalizacjiEnum.UrzadzenieNiedostepne);
        public static readonly StanFiskalizacjiClass Zafiskalizowany = new StanFiskalizacjiClass(StanFiskalizacjiEnum.Zafiskalizowany);
        public static readonly StanFiskalizacjiClass DrukarkaOffline = new StanFiskalizacjiClass(StanFiskalizacjiEnum.DrukarkaOffline);
        public static readonly StanFiskalizacjiClass NiepoprawnyNIP = new StanFiskalizacjiClass(StanFiskalizacjiEnum.NiepoprawnyNIP);
        public static readonly StanFiskalizacjiClass NiepoprawneDaneNabywcy = new StanFiskalizacjiClass(StanFiskalizacjiEnum.NiepoprawneDaneNabywcy);
        private StanFiskalizacjiEnum stanFiskalizacji;
        private string opis;
        public StanFiskalizacjiEnum StanFiskalizacji
        {
            get { return stanFiskalizacji; }
            set { stanFiskalizacji = value; }
        }
        public string Opis
        {
            get { return opis; }
            set { opis = value; }
        }
        /// <summary>
        /// This is the main constructor, and the other three chain into it. A missing description
        /// becomes "" and a missing state becomes Nieznany, so new StanFiskalizacjiClass() gives
        /// Nieznany with an empty description.
        /// </summary>
        public StanFiskalizacjiClass(StanFiskalizacjiEnum stanFiskalizacji, string opis)
        {
            this.stanFiskalizacji = stanFiskalizacji;
            this.opis = opis;
        }
        public StanFiskalizacjiClass(StanFiskalizacjiEnum stanFiskalizacji) : this(stanFiskalizacji, "") { }
        public StanFiskalizacjiClass(string opis) : this(StanFiskalizacjiEnum.Nieznany, opis) { }
        public StanFiskalizacjiClass() : this("") { }
        /// <summary>
        /// Members take numbers by position, with Fiskalizowanie as 0, so inserting or reordering
        /// members changes the number behind existing states.
        /// </summary>
        public enum StanFiskalizacjiEnum
        {
            Fiskalizowanie, 
            Oczekuje,
            Zafiskalizowany,
            Blad,
            BladKrytyczny,
            UrzadzenieNiedostepne,
            Anulowany,
            Nieznany,
            BrakPapieru,
            NiewykonanyRaportDobowy,
            BladTransmisji,
            Pomijany,
            DrukarkaOffline,
            NiepoprawnyNIP,
            NiepoprawneDaneNabywcy
        }

        public override string ToString()
        {
            // For example, Blad with the description "timeout" prints as "Blad (timeout)", and an
            // empty description prints as "Blad ()".
            return string.Format("{0} ({1})", stanFiskalizacji, opis);
        }

        /// <summary>
        /// Opis is ignored, so new StanFiskalizacjiClass(StanFiskalizacjiEnum.Blad, "timeout")
        /// equals StanFiskalizacjiClass.Blad. A null argument, or one of another type, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            StanFiskalizacjiClass other = obj as StanFiskalizacjiClass;
            return other != null && other.stanFiskalizacji == this.stanFiskalizacji;
        }
        public override int GetHashCode()
        {
            // Only the enum value is hashed, which agrees with Equals: states that differ only in
            // description get the same hash code.
            return stanFiskalizacji.GetHashCode();
        }
        public static bool operator==(StanFiskalizacjiClass stan1, StanFiskalizacjiClass stan2)
        {
            // Casting to object compares references without calling this operator again, which
            // avoids endless recursion. Two nulls count as equal, and a null never equals a
            // non-null.
            if ((object)stan1 == null)
                return (object)stan2 == null;
            return stan1.Equals(stan2);
        }

        public static bool operator !=(StanFiskalizacjiClass stan1, StanFiskalizacjiClass stan2)
        {
            return !(stan1 == stan2);
        }
    }
}
