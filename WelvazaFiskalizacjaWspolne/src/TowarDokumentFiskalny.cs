using System;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Pozycja towarowa dokumentu fiskalnego: cena brutto za jednostkę, ilość, stawka VAT oraz
    /// opcjonalny rabat lub narzut kwotowy na całą pozycję.
    /// </summary>
    [Serializable]
    public class TowarDokumentFiskalny : IElementDokumentFiskalny
    {
        public enum RodzajRabatuEnum
        {
            BrakRabatu,
            RabatKwotowy,
            Narzut
        }

        private string nazwa;
        private decimal cena;
        private decimal ilosc;
        private string jednostkaMiary;
        private AbstrakcyjnaStawkaVAT stawkaVAT;
        private RodzajRabatuEnum rodzajRabatu;
        private decimal rabatKwotowy;

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        /// <summary>
        /// Cena brutto za jednostkę przed rabatem.
        /// </summary>
        public decimal Cena
        {
            get { return cena; }
            set { cena = value; }
        }

        public decimal Ilosc
        {
            get { return ilosc; }
            set { ilosc = value; }
        }

        public string JednostkaMiary
        {
            get { return jednostkaMiary; }
            set { jednostkaMiary = value; }
        }

        public AbstrakcyjnaStawkaVAT StawkaVAT
        {
            get { return stawkaVAT; }
            set { stawkaVAT = value; }
        }

        public RodzajRabatuEnum RodzajRabatu
        {
            get { return rodzajRabatu; }
            set { rodzajRabatu = value; }
        }

        /// <summary>
        /// Kwota rabatu albo narzutu na całą pozycję (zawsze dodatnia); jego rodzaj mówi RodzajRabatu.
        /// </summary>
        public decimal RabatKwotowy
        {
            get { return rabatKwotowy; }
            set { rabatKwotowy = value; }
        }

        /// <summary>
        /// Wartość brutto pozycji przed rabatem lub narzutem: cena razy ilość.
        /// </summary>
        public decimal BruttoPrzedRabatem
        {
            get { return cena * ilosc; }
        }

        /// <summary>
        /// Zwraca kopię pozycji, w której rabat lub narzut wliczono w cenę jednostkową (zaokrągloną do
        /// groszy), bez osobnego rabatu. Sterowniki używają jej na fakturach.
        /// </summary>
        public TowarDokumentFiskalny PrzeliczCenePoRabacie()
        {
            TowarDokumentFiskalny wynik = (TowarDokumentFiskalny)MemberwiseClone();
            if (rodzajRabatu != RodzajRabatuEnum.BrakRabatu && ilosc != 0)
            {
                decimal bruttoPoRabacie = BruttoPrzedRabatem + (rodzajRabatu == RodzajRabatuEnum.Narzut ? rabatKwotowy : -rabatKwotowy);
                wynik.cena = decimal.Round(bruttoPoRabacie / ilosc, 2, MidpointRounding.AwayFromZero);
            }
            wynik.rodzajRabatu = RodzajRabatuEnum.BrakRabatu;
            wynik.rabatKwotowy = 0;
            return wynik;
        }

        public void Fiskalizuj(ISterownikFiskalizacji iSterownikFiskalizacji)
        {
            iSterownikFiskalizacji.FiskalizujPozycje(this);
        }

        public void Storno(ISterownikFiskalizacji iSterownikFiskalizacji)
        {
            iSterownikFiskalizacji.Storno(this);
        }

        public override string ToString()
        {
            return string.Format("{0} {1} x {2} {3} {4}", nazwa, ilosc, cena, rodzajRabatu, rabatKwotowy);
        }
    }
}
