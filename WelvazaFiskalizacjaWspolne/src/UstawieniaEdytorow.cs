using Welvaza.Fiskalizacja.Wspolne;

namespace Welvaza.Fiskalizacja.KomponentyGraficzne
{
    /// <summary>
    /// Źródła list dla edytorów właściwości (portów szeregowych i nazw sterowników), ustawiane
    /// przez aplikację, która pokazuje edytor.
    /// </summary>
    public static class UstawieniaEdytorow
    {
        private static IDostawcaListyPortowSzeregowych dostawcaListyPortowSzeregowych;
        private static IDostawcaNazwSterownikow dostawcaNazwSterownikow;

        public static IDostawcaListyPortowSzeregowych DostawcaListyPortowSzeregowych
        {
            get { return dostawcaListyPortowSzeregowych; }
            set { dostawcaListyPortowSzeregowych = value; }
        }

        public static IDostawcaNazwSterownikow DostawcaNazwSterownikow
        {
            get { return dostawcaNazwSterownikow; }
            set { dostawcaNazwSterownikow = value; }
        }
    }
}
