namespace Fiskalizacja.SterownikiUF.Posnet
{ 
    /// <summary>
    /// Status dotycząca stanu fiskalnego drukarki.
    /// </summary>
    public class PosnetStatusSCOMM
    {
        /// <summary>
        /// true- drukarka jest w trybie fiskalnym.
        /// </summary>
        private bool trybFiskalny;
        /// <summary>
        /// true - totaliery są zerowe.
        /// </summary>
        private bool totalizeryZerowe;
        /// <summary>
        /// typ rozpoczętej transakcji
        /// 0 - brak transakcji
        /// 1 - transakcja sprzedaży
        /// 2 - transakcja zwrotu
        /// </summary>
        private int typRozpoczetejTransakcji;
        /// <summary>
        /// true - nagłówek fiskalny zaprogramowany.
        /// </summary>
        private bool naglowekZaprogramowany;
        /// <summary>
        /// numer unikatowy.
        /// </summary>
        private string numerUnikatowy = string.Empty;

        /// <summary>
        /// konstruktor wstawiający wartości.
        /// </summary>
        /// <param name="trFisk">tru jeśli drukarka jest w trybie fiskalnym.</param>
        /// <param name="totalZerowe">true jeśli totaliery są zerowe</param>
        /// <param name="typTrans">typ rozpoczętej transakcji. 0- brak transakcji, 1- transakcja sprzedaży, 2- transakcja zwrotu.</param>
        /// <param name="naglZapr">true jeśli nagłówek fiskalny jest zaprogramowany.</param>
        /// <param name="numerUn">Numer unikatowy drukarki.</param>
        public PosnetStatusSCOMM(bool trFisk, bool totalZerowe, int typTrans, bool naglZapr, string numerUn)
        {
            // Values are stored exactly as given; nothing here checks them against each other,
            // such as an open transaction together with zero totalizers.
            this.trybFiskalny = trFisk;
            this.totalizeryZerowe = totalZerowe;
            // Expected to be 0, 1 or 2 as in the field comment, but any int is accepted and kept
            // unchanged.
            this.typRozpoczetejTransakcji = typTrans;
            this.naglowekZaprogramowany = naglZapr;
            // Replaces the empty-string default of the field; if null is passed, NumerUnikatowy
            // returns null.
            this.numerUnikatowy = numerUn;
        }
        /// <summary>
        /// true- drukarka jest w trybie fiskalnym.
        /// </summary>
        public bool TrybFiskalny
        {
            get
            {
                return trybFiskalny;
            }
            set
            {
                this.trybFiskalny = value;
            }

        }
        /// <summary>
        /// true - totaliery są zerowe.
        /// </summary>
        public bool TotalizeryZerowe
        {
            get
            {
                return totalizeryZerowe;
            }
            set
            {
                this.totalizeryZerowe = value;
            }

        }
        /// <summary>
        /// typ rozpoczętej transakcji
        /// 0 - brak transakcji
        /// 1 - transakcja sprzedaży
        /// 2 - transakcja zwrotu
        /// </summary>
        public int TypRozpoczetejTransakcji
        {
            get
            {
                return typRozpoczetejTransakcji;
            }
            set
            {
                // No range check: values other than 0, 1 or 2 are stored and returned unchanged,
                // so callers reading this must handle unknown transaction types themselves.
                this.typRozpoczetejTransakcji = value;
            }

        }
        /// <summary>
        /// true - nagłówek fiskalny zaprogramowany.
        /// </summary>
        public bool NaglowekZaprogramowany
        {
            get
            {
                return naglowekZaprogramowany;
            }
            set
            {
                this.naglowekZaprogramowany = value;
            }

        }
        /// <summary>
        /// numer unikatowy.
        /// </summary>
        public string NumerUnikatowy
        {
            get
            {
                return numerUnikatowy;
            }
            set
            {
                // Accepts null or any text without validation, so the empty-string default of the
                // field no longer holds after this setter runs.
                this.numerUnikatowy = value;
            }

        }
    }
}
