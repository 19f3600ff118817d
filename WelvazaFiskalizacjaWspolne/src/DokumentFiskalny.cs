using System;
using System.Collections.Generic;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Dane dokumentu fiskalnego (paragonu lub faktury) przekazywane sterownikowi przy rozpoczęciu
    /// fiskalizacji. Przechodzi przez .NET Remoting, dlatego jest [Serializable].
    /// </summary>
    [Serializable]
    public class DokumentFiskalny
    {
        private bool faktura;
        private bool uproszczony;
        private string nr;
        private string nip;
        private string pesel;
        private List<string> daneNabywcy = new List<string>();
        private List<string> linieDodatkowe = new List<string>();
        private string rozbicieFormPlatnosci;
        private string terminPlatnosci;
        private NumerIdentNabywcyFiskalizacja nrIdentNabywcy;
        private string stawkaOplatyRecyklingowej = "";

        /// <summary>
        /// Dokument jest fakturą, a nie paragonem.
        /// </summary>
        public bool Faktura
        {
            get { return faktura; }
            set { faktura = value; }
        }

        /// <summary>
        /// Faktura uproszczona: bez danych nabywcy, tylko z jego identyfikatorem.
        /// </summary>
        public bool Uproszczony
        {
            get { return uproszczony; }
            set { uproszczony = value; }
        }

        /// <summary>
        /// Numer dokumentu w systemie sprzedaży.
        /// </summary>
        public string Nr
        {
            get { return nr; }
            set { nr = value; }
        }

        public string Nip
        {
            get { return nip; }
            set { nip = value; }
        }

        public string PESEL
        {
            get { return pesel; }
            set { pesel = value; }
        }

        public bool JestPeselLubNip
        {
            get { return !string.IsNullOrEmpty(nip) || !string.IsNullOrEmpty(pesel); }
        }

        /// <summary>
        /// Identyfikator nabywcy drukowany na fakturze: NIP, a gdy go brak - PESEL.
        /// </summary>
        public string IdentyfikatorDlaFSu
        {
            get { return !string.IsNullOrEmpty(nip) ? nip : pesel; }
        }

        /// <summary>
        /// Linie z nazwą i adresem nabywcy.
        /// </summary>
        public List<string> DaneNabywcy
        {
            get { return daneNabywcy; }
            set { daneNabywcy = value; }
        }

        /// <summary>
        /// Linie drukowane pod dokumentem.
        /// </summary>
        public List<string> LinieDodatkowe
        {
            get { return linieDodatkowe; }
            set { linieDodatkowe = value; }
        }

        public string RozbicieFormPlatnosci
        {
            get { return rozbicieFormPlatnosci; }
            set { rozbicieFormPlatnosci = value; }
        }

        public string TerminPlatnosci
        {
            get { return terminPlatnosci; }
            set { terminPlatnosci = value; }
        }

        public NumerIdentNabywcyFiskalizacja NrIdentNabywcy
        {
            get { return nrIdentNabywcy; }
            set { nrIdentNabywcy = value; }
        }

        /// <summary>
        /// Litera stawki (A-G) drukarki zarezerwowanej dla opłaty recyklingowej; pusty, gdy jej brak.
        /// </summary>
        public string StawkaOplatyRecyklingowej
        {
            get { return stawkaOplatyRecyklingowej ?? ""; }
            set { stawkaOplatyRecyklingowej = value; }
        }

        /// <summary>
        /// Zwraca linię danych nabywcy o podanym numerze lub pusty tekst, gdy jej nie ma.
        /// </summary>
        public string ZwrocLinieNabywcy(int i)
        {
            return ZwrocLinie(daneNabywcy, i);
        }

        /// <summary>
        /// Zwraca linię dodatkową o podanym numerze lub pusty tekst, gdy jej nie ma.
        /// </summary>
        public string ZwrocLinieDodatkowa(int i)
        {
            return ZwrocLinie(linieDodatkowe, i);
        }

        private static string ZwrocLinie(List<string> linie, int i)
        {
            return linie != null && i >= 0 && i < linie.Count && linie[i] != null ? linie[i] : "";
        }
    }
}
