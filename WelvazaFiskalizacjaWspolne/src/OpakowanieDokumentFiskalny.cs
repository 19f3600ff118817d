/*
 * Returnable packaging item that hands itself to the driver: Fiskalizuj calls SprzedazOpakowania
 * and Storno calls ZwrotOpakowania. The driver reads name, price and quantity from this object.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Opakowanie zwrotne (kaucja): fiskalizacja to jego sprzedaż, storno to jego zwrot.
    /// </summary>
    [Serializable]
    public class OpakowanieDokumentFiskalny : IElementDokumentFiskalny
    {
        private string nazwa;
        private decimal cena;
        private int ilosc;

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        public decimal Cena
        {
            get { return cena; }
            set { cena = value; }
        }

        public int Ilosc
        {
            get { return ilosc; }
            set { ilosc = value; }
        }

        public void Fiskalizuj(ISterownikFiskalizacji iSterownikFiskalizacji)
        {
            iSterownikFiskalizacji.SprzedazOpakowania(this);
        }

        public void Storno(ISterownikFiskalizacji iSterownikFiskalizacji)
        {
            iSterownikFiskalizacji.ZwrotOpakowania(this);
        }

        public override string ToString()
        {
            // For example, name "Skrzynka", quantity 2 and price 1.50 give "Skrzynka 2 x 1.50".
            // The decimal separator follows the current culture.
            return string.Format("{0} {1} x {2}", nazwa, ilosc, cena);
        }
    }
}
