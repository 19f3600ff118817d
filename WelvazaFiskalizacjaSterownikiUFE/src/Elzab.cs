/*
 * Drives an Elzab fiscal printer over a serial port by writing ESC-prefixed byte commands and
 * reading single-byte replies or status bytes. A document is opened with RozpocznijFiskalizacje,
 * which also loads the printer's VAT-rate table once per instance. Items, storno, discounts and
 * packaging are then sent one at a time, while the fields suma and sumaOpakowan keep running
 * totals. ZakonczFiskalizacje sends the subtotal, document number, payment and change lines, extra
 * text, and the close command. When a reply is not ACK, most operations read the status bytes
 * through OdczytajStatus and turn paper, daily-report and cancelled-receipt flags into specific
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;

using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;

namespace Welvaza.Fiskalizacja.SterownikiUF.Elzab
{
    /// <summary>
    /// Per-document state such as totals, the current document and the invoice flag lives in
    /// instance fields, so one instance handles one document at a time, from RozpocznijFiskalizacje
    /// to ZakonczFiskalizacje.
    /// </summary>
    [SterownikFiskalizacji("Elzab Mera")]
    public class Elzab : SterownikFiskalizacjiBase, ISterownikFiskalizacji, IDisposable
    {
        #region Pola prywatne

        private const int CTS_TIMEOUT = 10000;
        private const int CTS_WAIT = 50;

        private const int ILOSC_PROB = 3;

        /// <summary>
        /// ACK and NAK are compared against the single reply byte that most commands return; every
        /// command frame built here starts with ESC.
        /// </summary>
        private const byte ACK = 6;
        private const byte NAK = 21;
        private const byte ESC = 27;
        private const byte EMPTY = 0;

        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Model numbers, as returned by SprawdzCzyMera, that enable printing the buyer's NIP;
        /// model 129 needs a further check in that method.
        /// </summary>
        private readonly List<int> MODELE_MERA = new List<int> { 149, 150, 160, 129, 173, 175 };
        
        static readonly byte[] komendaOtwarciaParagonu = { ESC, 33 };

        static readonly byte[] komendaOtwarciaFaktury = { ESC, 77 };

        static readonly byte[] prefiksKomendyPodsumowaniaParagonu = { ESC, 7 };

        static readonly byte[] komendaZamknieciaParagonu = { ESC, 36 };

        /// <summary>
        /// Item command prefix; the body built by BudujTrescKomendyPozycji follows it, and storno
        /// uses the same body after prefiksStornaPozycji.
        /// </summary>
        static readonly byte[] prefiksKomendyWyslaniaPozycji = { ESC, 6, 32 };
        static readonly byte[] prefixKomendyRabatu = {ESC, 26};
        static readonly byte[] prefixKomendyRabatuOstatniej = {ESC, 24};


        static readonly byte[] prefiksStornaPozycji = { ESC, 6, 45 };

        static readonly byte[] anulowanieParagonu = { ESC, 35 };

        static readonly byte[] komendaSprawdzeniaStatusu = { ESC, (byte)'P' };

        static readonly byte[] komendaRaportuDobowego = { ESC, 37 };

        static readonly byte[] komendaOdczytuStawekVAT = { ESC, 209 };
        /// <summary>
        /// Position i of the seven rate pairs read in OdczytajStawkiVAT gets this symbol byte,
        /// which is then sent with each item; the order is not ascending, so position 4 gets 6 and
        /// position 6 gets 5.
        /// </summary>
        static readonly byte[] symboleStawek = new byte[] { 1, 2, 3, 4, 6, 7, 5 };

        static readonly byte[] komendaWydrukuNumeruParagonu = { ESC, 9, 60 };

        static readonly byte[] komendaSprawdzeniaRodzajuDrukarki = { ESC, 255 };

        static readonly byte[] komendaPrzekazaniaDodatkowejTresci = { ESC, 9 };

        static readonly byte[] komendaSprawdzeniaTypuDrukarki = { ESC, 246 };


        private readonly SerialPort port;

        /// <summary>
        /// Gross total of items after discounts and storno, in currency units; reset when a
        /// document opens and sent as the subtotal when it closes.
        /// </summary>
        private decimal suma;
        /// <summary>
        /// Packaging balance kept apart from suma: sales add to it, returns subtract from it, and
        /// it only enters the change calculation.
        /// </summary>
        private decimal sumaOpakowan;
        /// <summary>
        /// Sequence number for the next packaging command; starts at 1 for each document and is
        /// increased as each command is built.
        /// </summary>
        private int numerOpakowania;

        /// <summary>
        /// Static, so a code page read from the external file by any constructor applies to every
        /// instance; 852 is used otherwise.
        /// </summary>
        private static Encoding kodowanie = Encoding.GetEncoding(852);

        /// <summary>
        /// Set once in the constructor; when false, items are always sent with the price already
        /// recalculated after the discount.
        /// </summary>
        private readonly bool m_czyMera;

        private bool m_czyObslugujeDrukowanieNIPuNabywcy;
        static readonly byte[] prefixKomendyIdNabywcy = { ESC, (byte)'K' };

        private DokumentFiskalny m_dokumentFiskalny;
        private bool m_faktura;

        /// <summary>
        /// Stays null until the first RozpocznijFiskalizacje, so FiskalizujPozycje and Storno must
        /// not run before a document is opened.
        /// </summary>
        Dictionary<AbstrakcyjnaStawkaVAT, byte> slownikStawekVAT;
        private static IEnumerable<int> Opoznienia
        {
            get
            {
                return Narzedzia.Liniowe(1000, 1000);
            }
        }

        /// <summary>
        /// Only the first call reads from the printer; later documents reuse the table, including
        /// the recycling-fee slot chosen from the first document.
        /// </summary>
        private void InicjalizujStawkiVAT(DokumentFiskalny dokument)
        {
            if (slownikStawekVAT == null)
            {
                slownikStawekVAT = OdczytajStawkiVAT(dokument);
            }
        }

        public SerialPort Port
        {
            get
            {
                return port;
            }
        }

        /// <summary>
        /// Takes the first line of a text file under the common application data folder as a code
        /// page number; a missing file leaves the current encoding, and any read or parse failure
        /// is logged and ignored.
        /// </summary>
        private void PobierzZewnetrzneKodowanie()
        {
            string sciezka = "";

            try
            {
                string folderDanych = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                sciezka = Path.Combine(folderDanych, @"InsERT\Subiekt Sprint\DrukarkaFiskalnaKodowanie.txt");
                log.Info("Próba odczytu zewnętrznego kodowania z pliku: " + sciezka);

                FileInfo fileInfo = new FileInfo(sciezka);
                if (!fileInfo.Exists)
                {
                    return;  //brak informacji o kodowaniu, wykorzystujemy wewnętrzne kodowanie
                }

                StreamReader reader = new StreamReader(sciezka);
                string strCodePage = reader.ReadLine();

                reader.Close();

                // A null or non-numeric first line makes int.Parse throw, which the catch below
                // turns into a log entry.
                kodowanie = Encoding.GetEncoding(int.Parse(strCodePage));

                log.Info("Pobrano zewnętrzne ustawienia kodowania");
            }
            catch (Exception ex)
            {
                log.Info("Błąd w ustawieniach kodowania. Ścieżka: " + sciezka, ex);
            }
        }

        #endregion

        #region Konstruktor

        /// <summary>
        /// The encoding is read before the null check, and SprawdzCzyMera talks to the printer, so
        /// constructing an instance already does serial I/O and can throw BladTransmisjiException.
        /// </summary>
        public Elzab(SerialPort port)
        {
            PobierzZewnetrzneKodowanie();

            log.Info("Tworzenie sterownika Elzab");
            
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            this.port = port;
            
            m_czyMera = SprawdzCzyMera();
        }

        #endregion

        /// <summary>
        /// Expects ACK followed by exactly seven pairs of bytes (14 bytes). A null from
        /// OdczytajStawkeVAT leaves its slot out. Because entries are assigned through the indexer,
        /// a rate equal to an earlier key takes the later slot's symbol instead of throwing.
        /// </summary>
        Dictionary<AbstrakcyjnaStawkaVAT, byte> OdczytajStawkiVAT(DokumentFiskalny dokument)
        {
            log.Info("Odczytywanie stawek VAT");
            var slownik = new Dictionary<AbstrakcyjnaStawkaVAT, byte>();
            WyslijNaPort(komendaOdczytuStawekVAT);
            byte odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);

            if (odpowiedz != ACK)
            {
                throw new FiskalizacjaException("Nieudany odczyt stawek VAT");
            }

            // The recycling-fee rate is given as a slot letter, so 'A' is slot 0 and 'C' is slot
            // 2. No document or an empty value gives −1, and no slot is replaced. A letter past
            // 'G' falls outside the seven slots and also replaces nothing.
            var indeksStawkiOplatyRec = dokument != null && dokument.StawkaOplatyRecyklingowej.Length > 0 ? dokument.StawkaOplatyRecyklingowej[0] - 'A' : -1;

            for (int i = 0; i < 7; i++)
            {
                // Both bytes are read even for the slot replaced by the recycling fee, so the
                // following pairs stay aligned in the stream.
                var b1 = Czytaj();
                var b2 = Czytaj();
                var stawka = indeksStawkiOplatyRec == i ? new StawkaOplatyRecyklingowej() : OdczytajStawkeVAT(b1, b2);
                if (stawka != null)
                {
                    slownik[stawka] = symboleStawek[i];
                }
            }

            return slownik;
        }

        /// <summary>
        /// A first byte of 128 marks an unused slot and 64 an exempt rate; otherwise the pair is a
        /// big-endian value in ten-thousandths. Example: b1 = 8 and b2 = 152 give 8*256+152 = 2200,
        /// and 2200/10000 = 0.22.
        /// </summary>
        static AbstrakcyjnaStawkaVAT OdczytajStawkeVAT(byte b1, byte b2)
        {
            if (b1 == 128)
            {
                return null;
            }
            if (b1 == 64)
            {
                return new ZwolnionaStawkaVAT();
            }

            var wartosc = (256 * b1 + b2) / 10000.0m;

            return new ProcentowaStawkaVAT(wartosc);

        }

        public string ZwrocNazweProtokolu()
        {
            return "Elzab";
        }

        /// <summary>
        /// Order matters: the document is stored first so later calls can read it, then the base
        /// hook runs, then the rate table is loaded, and only after that is the open command sent.
        /// </summary>
        public void RozpocznijFiskalizacje(DokumentFiskalny dok, int idParagonu)
        {
            m_dokumentFiskalny = dok;
            WykonajPrzedRozpoczeciemFiskalizacji();
            InicjalizujStawkiVAT(dok);
            log.Info("Rozpoczynanie fiskalizacji");
            
            m_faktura = false;
            // The invoice path is used only when the document is an invoice and also has a PESEL
            // or NIP; otherwise a receipt is opened even for invoices.
            if (dok != null && dok.Faktura && dok.JestPeselLubNip)
            {
                m_faktura = true;
            }

            byte odpowiedz;

            if (!m_faktura)
            {
                WyslijNaPort(komendaOtwarciaParagonu);
            }
            else
            {
                WyslijNaPort(komendaOtwarciaFaktury);
            }

            odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);

            // On NAK the printer is asked for an error code, which is only logged, and then the
            // status is read. Paper problems take priority over a missing daily report, and only
            // after both is the invoice or generic error raised.
            if (odpowiedz == NAK)
            {
                var komenda = new byte[] { ESC, 144 };
                WyslijNaPort(komenda);
                log.DebugFormat("Kod błędu: {0}", (char)Czytaj());
                ElzabStatus status = OdczytajStatus();
                if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
                {
                    throw new BrakPapieruException();
                }
                if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
                {
                    throw new NiewykonanyRaportDobowyException();
                }

                if (m_faktura)
                {
                    throw new ElzabException("Błąd podczas otwierania faktury. Najprawdopodobniej dana drukarka nie ma możliwości wydruku faktur. Należy wyłączyć opcję \"Drukuj faktury na drukarce fiskalnej\"");
                }

                throw new ElzabException("Nieznany błąd podczas rozpoczynania paragonu", status);
            }
            // Invoice header: the number is padded or cut to 20 characters and must be answered
            // with 0. Then ESC 'N' carries six 40-character fields: five buyer lines, blank when
            // simplified, and a PESEL line that is filled only when the document is simplified and
            // has no NIP. Finally ESC 'O' carries the NIP in 13 characters. Replies to the last
            // two commands are only logged.
            if (m_faktura)
            {
                var bajty = new List<byte>();
                string numerFaktury = PrzytnijString(dok.Nr.ToString(), 20);
                bajty.AddRange(kodowanie.GetBytes(numerFaktury));
                WyslijNaPort(bajty.ToArray());
                odpowiedz = Czytaj();
                if (odpowiedz != 0)
                {
                    throw new FiskalizacjaException("Numer faktury zawiera nieprawidłowe znaki.");
                }
                var id = new List<byte>(new byte[] { ESC, (byte)'N' });
                id.AddRange(kodowanie.GetBytes(dok.Uproszczony ? new string(' ', 40) : PrzytnijString(dok.ZwrocLinieNabywcy(0), 40)));
                id.AddRange(kodowanie.GetBytes(dok.Uproszczony ? new string(' ', 40) : PrzytnijString(dok.ZwrocLinieNabywcy(1), 40)));
                id.AddRange(kodowanie.GetBytes(dok.Uproszczony ? new string(' ', 40) : PrzytnijString(dok.ZwrocLinieNabywcy(2), 40)));
                id.AddRange(kodowanie.GetBytes(dok.Uproszczony ? new string(' ', 40) : PrzytnijString(dok.ZwrocLinieNabywcy(3), 40)));
                id.AddRange(kodowanie.GetBytes(dok.Uproszczony ? new string(' ', 40) : PrzytnijString(dok.ZwrocLinieNabywcy(4), 40)));
                id.AddRange(kodowanie.GetBytes(string.IsNullOrEmpty(dok.Nip) && dok.Uproszczony ? PrzytnijString(String.Format("PESEL: {0}", dok.PESEL), 40)  : new string(' ', 40)));
                
                WyslijNaPort(id.ToArray());
                odpowiedz = Czytaj();
                LogujOdpowiedz(odpowiedz);
                var idnip = new List<byte>(new byte[] { ESC, (byte)'O' });
                idnip.AddRange(kodowanie.GetBytes(string.IsNullOrEmpty(dok.Nip) ? new string(' ', 13) : PrzytnijString(dok.Nip, 13)));
                WyslijNaPort(idnip.ToArray());
                odpowiedz = Czytaj();
                LogujOdpowiedz(odpowiedz);
            }
            // Totals are reset only after the opening commands succeed, so a failed open leaves
            // the previous values in place.
            suma = 0.0m;
            sumaOpakowan = 0.0m;
            numerOpakowania = 1;
        }

        /// <summary>
        /// Opens the port on first use and blocks for the port's ReadTimeout. Timeout, I/O and
        /// access errors become BladTransmisjiException with the cause attached, and each byte read
        /// is logged in hex.
        /// </summary>
        private byte Czytaj()
        {
            byte odebranoBajt = 0;
            try
            {
                if (!port.IsOpen)
                    port.Open();
                odebranoBajt = (byte)port.ReadByte();
            }
            catch (TimeoutException e)
            {
                throw new BladTransmisjiException("Błąd przekroczenia czasu transmisji podczas odczytywania odpowiedzi drukarki", e);

            }
            catch (IOException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji podczas odczytywania odpowiedzi drukarki", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji podczas odczytywania odpowiedzi drukarki", e);
            }

            log.DebugFormat("Odczytano: {0:x2}", odebranoBajt);
            return odebranoBajt;
        }

        /// <summary>
        /// Items the base class filters out are skipped. For an invoice, or for a non-Mera printer,
        /// the price is recalculated after the discount, and the item carries a discount flag only
        /// for amount discounts. Whether a separate discount command follows depends on the
        /// recalculated item, but the amount sent comes from the original pozycja.
        /// </summary>
        public void FiskalizujPozycje(TowarDokumentFiskalny pozycja)
        {
            log.Info("Fiskalizowanie pozycji");
            log.Debug(pozycja);

            if (!FiskalizowacPozycje(pozycja, this.slownikStawekVAT.Keys))
            {
                return;
            }

            var prz = pozycja;
            
            bool rabatWCenie = false;
            if ((m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura) || !m_czyMera)
            {
                rabatWCenie = prz.RodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.RabatKwotowy; 
                prz = prz.PrzeliczCenePoRabacie();
            }

            WyslijDanePozycji(prefiksKomendyWyslaniaPozycji, prz, rabatWCenie);

            // Adds the pre-discount gross rounded half away from zero; for example 12.345 adds
            // 12.35.
            suma += decimal.Round(prz.BruttoPrzedRabatem, 2, MidpointRounding.AwayFromZero);

            if (prz.RodzajRabatu != TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu)
            {
                decimal wartoscRabatu = prz.RabatKwotowy;
                // A markup raises the total and any other discount kind lowers it; for example a
                // 2.00 discount on a 12.35 item leaves a net 10.35 for that item.
                suma += (prz.RodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.Narzut ? wartoscRabatu : -wartoscRabatu);
                WyslijRabatNaOstatniaPozycje(prefixKomendyRabatuOstatniej, pozycja);
            }
        }

        /// <summary>
        /// Sends with the discount flag off; used by Storno.
        /// </summary>
        private void WyslijDanePozycji(byte[] prefiks, TowarDokumentFiskalny pozycja)
        {
            this.WyslijDanePozycji(prefiks, pozycja, false);
        }

        /// <summary>
        /// Instead of a single ACK, the full status is read after every item, and the flags are
        /// checked in a fixed order: paper, daily report, then cancelled receipt.
        /// </summary>
        private void WyslijDanePozycji(byte[] prefiks, TowarDokumentFiskalny pozycja, bool zRabatem)
        {
            var komenda = new List<byte>(prefiks);
            komenda.AddRange(BudujTrescKomendyPozycji(pozycja, zRabatem));

            WyslijNaPort(komenda.ToArray());

            ElzabStatus status = OdczytajStatus();
            if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
            {
                throw new BrakPapieruException("Brak papieru podczas fiskalizowania pozycji");
            }
            if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
            {
                throw new NiewykonanyRaportDobowyException("Niewykonany raport dobowy podczas fiskalizowania pozycji");
            }

            if (status.FlagaUstawiona(ElzabFlagiEnum.UniewaznienieParagonu))
            {
                throw new ElzabException(
                    String.Format("Błąd podczas fiskalizowania pozycji - sprawdź stawkę PTU towaru i upewnij się, że nie jest zablokowany - {0}", pozycja),
                    status);
            }
        }

        private void WyslijDaneRabatu(byte[] prefix, TowarDokumentFiskalny pozycja)
        {
            this.WyslijDaneRabatu(prefix, pozycja, false);
        }

        /// <summary>
        /// Builds the body with BudujTrescKomendyRabatu and checks the status flags in the same
        /// order as for items.
        /// </summary>
        private void WyslijDaneRabatu(byte[] prefix, TowarDokumentFiskalny pozycja, bool anulujRabat)
        {
            var komenda = new List<byte>(prefix);
            komenda.AddRange(BudujTrescKomendyRabatu(pozycja, anulujRabat));

            WyslijNaPort(komenda.ToArray());

            ElzabStatus status = OdczytajStatus();
            if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
            {
                throw new BrakPapieruException("Brak papieru podczas fiskalizowania pozycji");
            }
            if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
            {
                throw new NiewykonanyRaportDobowyException("Niewykonany raport dobowy podczas fiskalizowania pozycji");
            }

            if (status.FlagaUstawiona(ElzabFlagiEnum.UniewaznienieParagonu))
            {
                throw new ElzabException(
                    String.Format("Błąd podczas fiskalizowania pozycji - sprawdź stawkę PTU towaru i upewnij się, że nie jest zablokowany - {0}", pozycja),
                    status);
            }
        }

        /// <summary>
        /// Sign byte first (space for a markup, '-' otherwise), then the amount in grosze as a
        /// 4-byte integer in the machine's byte order. The conversion truncates, so 2.499 becomes
        /// 249, and a negative amount throws OverflowException.
        /// </summary>
        private void WyslijRabatNaOstatniaPozycje(byte[] prefix, TowarDokumentFiskalny pozycja)
        {
            var komenda = new List<byte>(prefix);
            var kwota = (UInt32)(pozycja.RabatKwotowy * 100.0m);
            komenda.Add(pozycja.RodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.Narzut ? (byte)' ': (byte)'-');
            komenda.AddRange(BitConverter.GetBytes(kwota));

            WyslijNaPort(komenda.ToArray());

            ElzabStatus status = OdczytajStatus();
            if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
            {
                throw new BrakPapieruException("Brak papieru podczas fiskalizowania pozycji");
            }

            if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
            {
                throw new NiewykonanyRaportDobowyException("Niewykonany raport dobowy podczas fiskalizowania pozycji");
            }

            if (status.FlagaUstawiona(ElzabFlagiEnum.UniewaznienieParagonu))
            {
                throw new ElzabException(
                    String.Format("Błąd podczas fiskalizowania pozycji - sprawdź stawkę PTU towaru i upewnij się, że nie jest zablokowany - {0}", pozycja),
                    status);
            }
        }

        /// <summary>
        /// Storno always uses the price after discount, sends no separate discount command, and
        /// subtracts the rounded pre-discount gross from suma.
        /// </summary>
        public void Storno(TowarDokumentFiskalny pozycja)
        {
            log.Info("Storno pozycji");
            log.Debug(pozycja);

            if (!StornowacPozycje(pozycja, this.slownikStawekVAT.Keys))
            {
                return;
            }
            var prz = pozycja.PrzeliczCenePoRabacie();
            WyslijDanePozycji(prefiksStornaPozycji, prz);

            suma -= decimal.Round(prz.BruttoPrzedRabatem, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Layout: 28-character name, discount flag '1' or '0', quantity (4 bytes plus a
        /// decimal-place count), 4-character unit, 4-byte price in grosze, ESC separator, rate
        /// symbol, and 4-byte gross value. The price is truncated while the value is rounded half
        /// away from zero. The fixed widths count characters, which match bytes for a single-byte
        /// code page such as 852.
        /// </summary>
        private List<byte> BudujTrescKomendyPozycji(TowarDokumentFiskalny pozycja, bool zRabatem)
        {
            var tresc = new List<byte>();

            tresc.AddRange(BudujNazwe(pozycja.Nazwa));
            tresc.Add(zRabatem ? (byte)'1' : (byte)'0');
            tresc.AddRange(OkreslIlosc(pozycja.Ilosc));
            tresc.AddRange(OkreslJednostkeMiary(pozycja.JednostkaMiary));

            var cena = (UInt32)(pozycja.Cena * 100.0m);
            tresc.AddRange(BitConverter.GetBytes(cena));

            tresc.Add(ESC);

            tresc.Add(ZwrocStawkeVAT(pozycja));

            var wartosc = (UInt32)(decimal.Round(pozycja.BruttoPrzedRabatem * 100.0m, MidpointRounding.AwayFromZero));
            tresc.AddRange(BitConverter.GetBytes(wartosc));

            return tresc;
        }

        /// <summary>
        /// Layout: cancel flag ('-' or space), 'N' for a markup or 'R' for a discount, 40-character
        /// name, rate symbol, 4-byte amount in grosze (truncated), and 22 reserved spaces.
        /// </summary>
        private List<byte> BudujTrescKomendyRabatu(TowarDokumentFiskalny pozycja, bool anulowanie)
        {
            var tresc = new List<byte>();

            var wartoscRabatu = (UInt32)(pozycja.RabatKwotowy * 100.0m);
            var zarezerwowane = new string(' ', 22);
            tresc.Add(anulowanie ? (byte)'-': (byte)' ');
            tresc.Add(pozycja.RodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.Narzut ? (byte)'N': (byte)'R');

            tresc.AddRange(BudujNazwe(pozycja.Nazwa, 40));
            tresc.Add(ZwrocStawkeVAT(pozycja));
            tresc.AddRange(BitConverter.GetBytes(wartoscRabatu));
            tresc.AddRange(kodowanie.GetBytes(zarezerwowane));

            return tresc;
        }

        /// <summary>
        /// Items may only use rates that the printer reported in OdczytajStawkiVAT; any other rate
        /// throws FiskalizacjaException.
        /// </summary>
        private byte ZwrocStawkeVAT(TowarDokumentFiskalny pozycja)
        {
            var stawka = pozycja.StawkaVAT;
            if (slownikStawekVAT.ContainsKey(stawka))
            {
                return slownikStawekVAT[stawka];
            }

            throw new FiskalizacjaException($"Niepoprawna stawka VAT {stawka} dla pozycji");
        }

        IEnumerable<byte> OkreslJednostkeMiary(string jednostka)
        {
            jednostka = PrzytnijString(jednostka, 4);
            return kodowanie.GetBytes(jednostka);
        }

        static IEnumerable<byte> BudujNazwe(string nazwa)
        {
            return BudujNazwe(nazwa, 28);
        }

        static IEnumerable<byte> BudujNazwe(string nazwa, int dlugosc)
        {
            nazwa = PrzytnijString(nazwa, dlugosc);
            return kodowanie.GetBytes(nazwa);
        }

        /// <summary>
        /// Produces exactly dlugosc characters: null becomes empty, longer text is cut, and shorter
        /// text is right-padded with spaces. Example: ("kg", 4) gives "kg  ", and ("kilogram", 4)
        /// gives "kilo".
        /// </summary>
        static string PrzytnijString(string napis, int dlugosc)
        {
            if (napis == null)
                napis = "";
            napis = napis.Substring(0, Math.Min(dlugosc, napis.Length));
            napis += new string(' ', dlugosc - napis.Length);
            return napis;
        }

        /// <summary>
        /// Encodes the quantity as an integer mantissa followed by a byte with the number of
        /// decimal places. The digit budget of 6 minus the integer digits limits how many times it
        /// is multiplied by 10. Example: 2.5 has ceil(log10 2.5) = 1 integer digit, becomes 25
        /// after one step, and yields 25 with count 1. Example: 0.125 gives ceil(-0.9) = 0 integer
        /// digits and yields 125 with count 3. Digits past the budget are rounded away.
        /// </summary>
        static IEnumerable<byte> OkreslIlosc(decimal ilosc)
        {
            int cyfry = (int)Math.Ceiling(Math.Log10((double)ilosc));
            int pozostaloCyfr = 6 - cyfry;
            decimal skalowana = ilosc;
            int i = 0;
            while (i < pozostaloCyfr && skalowana != Math.Round(skalowana, MidpointRounding.AwayFromZero))
            {
                skalowana *= 10;
                i++;
            }
            return new List<byte>(BitConverter.GetBytes((int)Math.Round(skalowana, MidpointRounding.AwayFromZero))) { (byte)i };
        }

        /// <summary>
        /// Sends the continue-document command; the reply is logged but not checked.
        /// SprawdzCzyMoznaFiskalizowac calls it when printing was stopped for lack of paper.
        /// </summary>
        public void DokonczDokument()
        {
            log.Info("Dokańczanie rozpoczętego dokumentu");
            var komenda = new byte[] { ESC, (byte)'*' };
            WyslijNaPort(komenda);
            var odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);
        }

        /// <summary>
        /// If the status already shows a cancelled receipt, nothing is sent. Otherwise any reply
        /// other than ACK leads to a second status read to pick the exception.
        /// </summary>
        public void AnulujFiskalizacje()
        {
            log.Info("Anulowanie fiskalizacji");
            
            ElzabStatus status = OdczytajStatus();
            if (status.FlagaUstawiona(ElzabFlagiEnum.UniewaznienieParagonu))
            {
                log.Warn("Unieważniania paragonu - anulowanie ignorowane");
                return;
            }

            WyslijNaPort(anulowanieParagonu);

            byte odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);

            if (odpowiedz != ACK)
            {
                status = OdczytajStatus();
                if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
                {
                    throw new BrakPapieruException("Brak papieru podczas anulowania dokumentu");
                }
                if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
                {
                    throw new NiewykonanyRaportDobowyException("Błąd niewykonania raportu dobowego podczas anulowania dokumentu");
                }

                throw new ElzabException("Nieznany błąd podczas anulowania paragonu", status);
            }
        }

        private void LogujOdpowiedz(byte odpowiedz)
        {
            if (odpowiedz == ACK)
                log.Debug("ACK");
            else if (odpowiedz == NAK)
                log.Debug("NAK");
            else
                log.DebugFormat("{0:x2}", odpowiedz);
        }

        /// <summary>
        /// The hex dump is built only when debug logging is on. The port is opened on first use,
        /// and write failures are mapped to BladTransmisjiException the same way reads are.
        /// </summary>
        private void WyslijNaPort(byte[] komenda)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Wysyłanie: {0}", ZamienBajtyNaHex(komenda));
            }
            try
            {
                if (!port.IsOpen)
                    port.Open();
                port.Write(komenda, 0, komenda.Length);
            }
            catch (TimeoutException e)
            {
                throw new BladTransmisjiException("Błąd przekroczenia czasu transmisji podczas wysyłania komendy", e);
            }
            catch (IOException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji podczas wysyłania komendy", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new BladTransmisjiException("Błąd komunikacji podczas wysyłania komendy", e);
            }
        }

        /// <summary>
        /// Uppercase hex with no separators; for example the bytes 0x1B, 0x21 give "1B21".
        /// </summary>
        private static string ZamienBajtyNaHex(byte[] komenda)
        {
            var sb = new StringBuilder();
            foreach (var bajt in komenda)
            {
                sb.AppendFormat("{0:X2}", bajt);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends one ESC command per code in ElzabStatus.KomendyOdczytuStatusu and reads exactly
        /// one byte after each, so the reply array keeps the same order as the codes when passed to
        /// ElzabStatus.
        /// </summary>
        public ElzabStatus OdczytajStatus()
        {
            var komendy = ElzabStatus.KomendyOdczytuStatusu;
            var odpowiedzi = new byte[komendy.Length];

            var komenda = new byte[] { ESC, 0 };

            for (int i = 0; i < komendy.Length; i++)
            {
                komenda[1] = komendy[i];
                WyslijNaPort(komenda);
                odpowiedzi[i] = Czytaj();
            }

            var status = new ElzabStatus(odpowiedzi);

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Odczytany status: {0}", status);
            }

            return status;
        }

        /// <summary>
        /// The report can take longer than a normal reply, so the read timeout is set to -1 (wait
        /// without limit). The finally block restores the old value even when an exception is
        /// thrown. Only NAK is treated as a failure; any other reply is accepted.
        /// </summary>
        public void WykonajRaportDobowy()
        {
            log.Info("Wykonywanie raportu dobowego");
            WyslijNaPort(komendaRaportuDobowego);

            byte odpowiedz;

            var timeout = port.ReadTimeout;
            try
            {
                port.ReadTimeout = -1;
                odpowiedz = Czytaj();
                LogujOdpowiedz(odpowiedz);
                if (odpowiedz == NAK)
                {
                    ElzabStatus status = OdczytajStatus();
                    if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
                    {
                        throw new BrakPapieruException("Brak papieru podczas wykonywania raportu dobowego");
                    }
                    else
                    {
                        throw new ElzabException("Nieznany błąd podczas wykonywania raportu dobowego", status);
                    }
                }
            }
            finally
            {
                port.ReadTimeout = timeout;
            }
        }
        
        /// <summary>
        /// The sequence number is used up when the command is built, so a refused sale still
        /// advances it. sumaOpakowan changes only after an ACK, by the unit price times quantity
        /// rounded to two places.
        /// </summary>
        public void SprzedazOpakowania(OpakowanieDokumentFiskalny opakowanie)
        {
            List<byte> komenda = BudujKomendeObslugiOpakowania(opakowanie,'S');

            WyslijNaPort(komenda.ToArray());

            var odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);

            if (odpowiedz != ACK)
            {
                ElzabStatus status = OdczytajStatus();
                if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
                {
                    throw new BrakPapieruException("Brak papieru podczas sprzedazy opakowania");
                }
                if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
                {
                    throw new NiewykonanyRaportDobowyException("Blad niewykonanego raportu dobowego podczas sprzedazy opakowania");
                }
                throw new ElzabException(String.Format("Nieznany błąd podczas sprzedazy opakowania {0}", opakowanie), status);
            }

            sumaOpakowan += decimal.Round(opakowanie.Cena * opakowanie.Ilosc, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Layout: ESC, 23, 32 and the operation letter ('S' sale, 'Z' return), a 2-byte sequence
        /// number, a 2-byte quantity and a 4-byte unit price in grosze (truncated), all in machine
        /// byte order.
        /// </summary>
        private List<byte> BudujKomendeObslugiOpakowania(OpakowanieDokumentFiskalny opakowanie, char operacja)
        {
            var komenda = new List<byte>();
            //prefix
            komenda.AddRange(new byte[] { ESC, 23, 32, (byte)operacja });
            
            //numer opakowania
            komenda.AddRange(BitConverter.GetBytes((short)numerOpakowania++));

            //ilość
            komenda.AddRange(BitConverter.GetBytes((short)opakowanie.Ilosc));

            //cena jednostkowa
            komenda.AddRange(BitConverter.GetBytes((Int32)(opakowanie.Cena * 100.0m)));

            return komenda;
        }

        /// <summary>
        /// Same command as a sale but with 'Z'; after an ACK the rounded value is subtracted from
        /// sumaOpakowan.
        /// </summary>
        public void ZwrotOpakowania(OpakowanieDokumentFiskalny opakowanie)
        {
            List<byte> komenda = BudujKomendeObslugiOpakowania(opakowanie, 'Z');

            WyslijNaPort(komenda.ToArray());

            var odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);

            if (odpowiedz != ACK)
            {
                ElzabStatus status = OdczytajStatus();
                if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
                {
                    throw new BrakPapieruException("Brak papieru podczas zwrotu opakowania");
                }
                if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
                {
                    throw new NiewykonanyRaportDobowyException("Blad niewykonanego raportu dobowego podczas zwrotu opakowania");
                }

                throw new ElzabException("Nieznany błąd podczas zwrotu opakowania", status);
            }

            sumaOpakowan -= decimal.Round(opakowanie.Cena * opakowanie.Ilosc, 2, MidpointRounding.AwayFromZero);
        }

        public void ProgramujNaglowek(IEnumerable<string> linieNaglowka)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// A reply other than ACK leads to a status read: paper problems are reported before a
        /// missing daily report, and anything else becomes ElzabException.
        /// </summary>
        private void WyslijKomendeZamknieciaParagonu()
        {
            WyslijNaPort(komendaZamknieciaParagonu);
            byte odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);

            if (odpowiedz != ACK)
            {
                ElzabStatus status = OdczytajStatus();
                if (status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica))
                {
                    throw new BrakPapieruException("Brak papieru podczas zamykania paragonu");
                }
                if (status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy))
                {
                    throw new NiewykonanyRaportDobowyException("Błąd niewykonanego raportu dobowego podczas zamykania paragonu");
                }
                throw new ElzabException("Nieznany błąd podczas zamykania paragonu", status);
            }
        }

        /// <summary>
        /// Sends only suma, not packaging or fees, in grosze truncated (45.67 becomes 4567); no
        /// reply is read.
        /// </summary>
        private void WyslijKomendePodsumowaniaParagonu()
        {
            log.Debug("Podsumowywanie paragonu");
            var sumaParagonu = (UInt32)(this.suma * 100.0m);

            var komenda = new List<byte>(prefiksKomendyPodsumowaniaParagonu);
            komenda.AddRange(BitConverter.GetBytes(sumaParagonu));
            WyslijNaPort(komenda.ToArray());
        }

        /// <summary>
        /// Only a NIP-type identifier is sent, padded or cut to 42 characters. A non-zero reply is
        /// logged as a warning and does not stop the close.
        /// </summary>
        private void WyslijKomendeIdNabywcy(NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            if (nrIdNabywcy != null && nrIdNabywcy.TypNumeruIdentNabywcy == TypNumeruIdNabywcy.NIP)
            {
                var komenda = new List<byte>(prefixKomendyIdNabywcy);
                komenda.AddRange(kodowanie.GetBytes(PrzytnijString(nrIdNabywcy.NumerIdentNabywcy, 42)));

                WyslijNaPort(komenda.ToArray());

                var odp = Czytaj();
                if (odp != 0)
                {
                    log.Warn("Odpowiedź różna od 0. W danych wystąpił  znak o kodzie niższym od spacji.");
                }
            }
        }

        /// <summary>
        /// Closes the port only if it is open; close failures are logged, not thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (port.IsOpen)
                    port.Close();
            }
            catch (Exception ex)
            {
                log.Warn("Błąd podczas zamykania portu", ex);
            }
        }

        /// <summary>
        /// Number padded or cut to 32 characters and ended with a line feed; no reply is read.
        /// </summary>
        private void WyslijKomendeWydrukuNumeruParagonu(string numerParagonu)
        {
            var komenda = new List<byte>(komendaWydrukuNumeruParagonu);
            komenda.AddRange(kodowanie.GetBytes(PrzytnijString(numerParagonu, 32)));
            komenda.Add(0xA);
            
            WyslijNaPort(komenda.ToArray());
        }

        /// <summary>
        /// A working link must answer with ACK and then a second byte equal to 44. Any exception,
        /// including a read timeout, gives false.
        /// </summary>
        public bool TestujPolaczenie()
        {
            try
            {
                WyslijNaPort(komendaSprawdzeniaRodzajuDrukarki);
                
                var ack = Czytaj();
                var id = Czytaj();

                return (ack == ACK && id == 44);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void OtworzSzuflade()
        {
            var komenda = new byte[] { ESC, (byte)'W' };
            WyslijNaPort(komenda);
            var odpowiedz = Czytaj();
            LogujOdpowiedz(odpowiedz);
            if (odpowiedz != ACK)
            {
                throw new FiskalizacjaException("Błąd podczas otwierania szuflady");
            }
        }

        /// <summary>
        /// Fiscalization is allowed only when none of the seven blocking flags is set. If printing
        /// was stopped for lack of paper, the document is continued first. The one-second pause
        /// runs before reporting success, and any exception is logged and reported as not possible.
        /// </summary>
        public WynikPrzywracaniaPoBledzie SprawdzCzyMoznaFiskalizowac()
        {
            try
            {
                var status = OdczytajStatus();
                if (!status.FlagaUstawiona(ElzabFlagiEnum.ZworaSerwisowaWPozycjiSerwisowej) &&
                    !status.FlagaUstawiona(ElzabFlagiEnum.BrakKomunikacjiZKontroleremDrukarki0x94) &&
                    !status.FlagaUstawiona(ElzabFlagiEnum.AwariaDrukarki) &&
                    !status.FlagaUstawiona(ElzabFlagiEnum.ModulWTrybieTylkoDoOdczytu) &&
                    !status.FlagaUstawiona(ElzabFlagiEnum.BrakWyswietlaczaKlienta) &&
                    !status.FlagaUstawiona(ElzabFlagiEnum.NiewykonanyRaportDobowy) &&
                    !status.FlagaUstawiona(ElzabFlagiEnum.BrakPapieruLubPodniesionaGlowica)
                )
                {
                    if (status.FlagaUstawiona(ElzabFlagiEnum.WydrukZatrzymanyZPowoduBrakuPapieru))
                    {
                        DokonczDokument();
                    }

                    Thread.Sleep(1000);

                    return WynikPrzywracaniaPoBledzie.MoznaFiskalizowac;
                }
                else
                {
                    return WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac;
                }
            }
            catch (Exception e)
            {
                log.Warn("Błąd podczas sprawdzania statusu", e);
                return WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac;
            }
        }

        /// <summary>
        /// Order on the wire: subtotal, document number, payment and change, buyer NIP, invoice
        /// payment details, fee lines, extra text, close. The number is printed only for a positive
        /// idParagonu, preferring the document's own number over the id.
        /// </summary>
        public void ZakonczFiskalizacje(int idParagonu, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy)
        {
            log.Info("Kończenie fiskalizacji");

            WyslijKomendePodsumowaniaParagonu();
            
            if (idParagonu > 0)
            {
                if (m_dokumentFiskalny != null && !string.IsNullOrEmpty(m_dokumentFiskalny.Nr))
                {
                    WyslijKomendeWydrukuNumeruParagonu(m_dokumentFiskalny.Nr);
                }
                else
                {
                    WyslijKomendeWydrukuNumeruParagonu(idParagonu.ToString());
                }
            }

            // Change is the payment minus items, packaging and fees; for example 100 - 45.67 -
            // 1.00 - 0 = 53.33.
            decimal reszta = wplaconaKwota - this.suma - this.sumaOpakowan - SumaWplaconychOplat();
            
            // Payment and change lines go only on receipts with a non-zero payment, and the NIP
            // only on receipts when SprawdzCzyMera enabled it.
            if (!m_faktura && wplaconaKwota != 0)
            {
                WyslijKomendeWydrukuWplatyIReszty(wplaconaKwota, reszta);
            }

            if (!m_faktura && m_czyObslugujeDrukowanieNIPuNabywcy)
            {
                WyslijKomendeIdNabywcy(nrIdNabywcy);
            }

            WyslijFormyPlatnosciFS();

            // The first argument, wplaconaKwota - reszta, equals items plus packaging plus fees
            // (46.67 in the example above).
            WyslijDodatkoweOplaty(wplaconaKwota - reszta, reszta);
            WyslijDodatkowaTresc();

            log.Debug("Zamykanie paragonu");
            this.WyslijKomendeZamknieciaParagonu();
        }

        /// <summary>
        /// Runs when fees were sent or the document is an invoice. Each line is built as
        /// "text;type" so that WyslijDodatkowaTresc can split it: type 48 is used for fee, total
        /// and payment lines, and 49 for change. suma + reszta equals the amount paid.
        /// </summary>
        private void WyslijDodatkoweOplaty(decimal suma, decimal reszta)
        {
            if (WyslaneOplatyDodatkowe.Any() || (m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura))
            {
                log.Info("Wartość opłat dodatkowych");

                if (WyslaneOplatyDodatkowe.Any())
                {
                    foreach (var oplataDod in WyslaneOplatyDodatkowe)
                    {
                        WyslijDodatkowaTresc(String.Format("{0} {1:0.00};48", oplataDod.Key, oplataDod.Value));
                    }
                    WyslijDodatkowaTresc(String.Format("Razem PLN {0:0.00};48", suma));
                }

                log.Info("Wartość kwoty wysłanej oraz reszty");

                WyslijDodatkowaTresc(String.Format("PLN {0:0.00};48", suma + reszta)); 
                WyslijDodatkowaTresc(String.Format("PLN {0:0.00};49", reszta)); 
            }
        }

        /// <summary>
        /// Sends the document's first two extra lines; empty ones are skipped by the overload.
        /// </summary>
        private void WyslijDodatkowaTresc()
        {
            if (m_dokumentFiskalny != null)
            {
                log.Info("Dodatkowa tresc paragonu");
                var linia1 = m_dokumentFiskalny.ZwrocLinieDodatkowa(0);
                var linia2 = m_dokumentFiskalny.ZwrocLinieDodatkowa(1);
                WyslijDodatkowaTresc(linia1);
                WyslijDodatkowaTresc(linia2);
            }
        }

        /// <summary>
        /// The type comes after the last ';' and the text is everything before it. Text with no ';'
        /// or an unparsable type gets type 0 and is not sent. A type outside 48..63 gets width 0
        /// and is sent with empty text. Example: "a;b;49" sends text "a;b" padded to 31 characters
        /// with type 49.
        /// </summary>
        private void WyslijDodatkowaTresc(string linia)
        {
            if (!string.IsNullOrEmpty(linia))
            {
                var komenda = new List<byte>(komendaPrzekazaniaDodatkowejTresci);

                var rozdzielone = linia.Split(';');

                string tresc = ZwrocLinie(rozdzielone);
                byte typ = ZwrocTypKomunikatu(rozdzielone);

                komenda.Add(typ);
                komenda.AddRange(kodowanie.GetBytes(PrzytnijString(tresc, DlugoscDodatkowejLinii(typ))));

                komenda.Add(0x0A);

                if (typ != 0)
                    WyslijNaPort(komenda.ToArray());
            }
        }

        /// <summary>
        /// Invoice-only lines: the payment-method breakdown and the due date, each cut to 22
        /// characters and sent as type 50.
        /// </summary>
        private void WyslijFormyPlatnosciFS()
        {
            if (m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura)
            {
                if (!string.IsNullOrEmpty(m_dokumentFiskalny.RozbicieFormPlatnosci))
                {
                    var format = "{0};{1}";
                    var tresc = PrzytnijString(m_dokumentFiskalny.RozbicieFormPlatnosci, 22);

                    var typ = "50";

                    WyslijDodatkowaTresc(string.Format(format, tresc, typ));
                }

                if (!string.IsNullOrEmpty(m_dokumentFiskalny.TerminPlatnosci))
                {
                    var format = "{0};{1}";
                    var tresc = PrzytnijString(String.Format("Termin:{0}", m_dokumentFiskalny.TerminPlatnosci), 22);
                    
                    var typ = "50";

                    WyslijDodatkowaTresc(string.Format(format, tresc, typ));
                }

            }
        }

        /// <summary>
        /// Maximum text width for each additional-line type from 48 to 63; any other type gives 0,
        /// which makes PrzytnijString return an empty string.
        /// </summary>
        private int DlugoscDodatkowejLinii(byte typ)
        {
            int dlugosc = 0; //Pomijam typ podstawowy , gdyż nie będzie drukowany

            switch (typ)
            {
                case 48:
                    {
                        dlugosc = 28;
                        break;
                    }
                case 49:
                    {
                        dlugosc = 31;
                        break;
                    }
                case 50:
                    {
                        dlugosc = 22;
                        break;
                    }
                case 51:
                    {
                        dlugosc = 27;
                        break;
                    }
                case 52:
                    {
                        dlugosc = 30;
                        break;
                    }
                case 53:
                    {
                        dlugosc = 26;
                        break;
                    }
                case 54:
                    {
                        dlugosc = 26;
                        break;
                    }
                case 55:
                    {
                        dlugosc = 30;
                        break;
                    }
                case 56:
                    {
                        dlugosc = 31;
                        break;
                    }
                case 57:
                    {
                        dlugosc = 25;
                        break;
                    }
                case 58:
                    {
                        dlugosc = 30;
                        break;
                    }
                case 59:
                    {
                        dlugosc = 26;
                        break;
                    }
                case 60:
                    {
                        dlugosc = 32;
                        break;
                    }
                case 61:
                    {
                        dlugosc = 24;
                        break;
                    }
                case 62:
                    {
                        dlugosc = 31;
                        break;
                    }
                case 63:
                    {
                        dlugosc = 22;
                        break;
                    }
            }

            return dlugosc;
        }

        /// <summary>
        /// Joins every piece except the last with ';', restoring semicolons that belonged to the
        /// text, so ["a","b","49"] gives "a;b".
        /// </summary>
        private string ZwrocLinie(string[] rozdzielone)
        {
            if (rozdzielone.Length == 1)
            {
                return rozdzielone[0];
            }else
            {

                var tresc = new StringBuilder();
                for (int i = 0; i < rozdzielone.Length - 2; i++)
                {
                    tresc.Append(rozdzielone[i]);
                    tresc.Append(';');
                }
                tresc.Append(rozdzielone[rozdzielone.Length - 2]);

                return tresc.ToString();
            }
        }
        /// <summary>
        /// byte.TryParse sets typ to 0 on failure, so a bad or out-of-range type ends up as 0.
        /// </summary>
        private byte ZwrocTypKomunikatu(string[] rozdzielone)
        {
            if (rozdzielone.Length == 1)
            {
                return 0;
            }else
            {
                string tekstTypu = rozdzielone[rozdzielone.Length - 1];

                byte typ = 0;
                byte.TryParse(tekstTypu, out typ);

                return typ;
            }
        }

        /// <summary>
        /// Runs only when no fees were sent, because WyslijDodatkoweOplaty prints the amounts in
        /// that case. The payment line is skipped for invoices, and change is printed only when
        /// positive.
        /// </summary>
        private void WyslijKomendeWydrukuWplatyIReszty(decimal wplaconaKwota, decimal reszta)
        {
            log.Info("Drukowanie informacji o wplacie i reszcie");
            
            if (!WyslaneOplatyDodatkowe.Any())
            {
                if (m_dokumentFiskalny == null || !m_dokumentFiskalny.Faktura)
                {
                    WyslijKomendeWydrukuWplaty(wplaconaKwota);
                }

                if (reszta > 0)
                {
                    WyslijKomendeWydrukuReszty(reszta);
                }
            }
        }

        private void WyslijKomendeWydrukuReszty(decimal reszta)
        {
            var komenda = PrzygotujKomendeWydrukuResztyLubWplaty(0x82, reszta);
            WyslijNaPort(komenda);
        }

        private void WyslijKomendeWydrukuWplaty(decimal wplaconaKwota)
        {
            var komenda = PrzygotujKomendeWydrukuResztyLubWplaty(0x81, wplaconaKwota);
            WyslijNaPort(komenda);
        }

        /// <summary>
        /// Layout: ESC, the prefix byte, 1, 13 reserved spaces, and the amount in grosze as 4
        /// bytes, truncated, so 53.33 becomes 5333.
        /// </summary>
        private static byte[] PrzygotujKomendeWydrukuResztyLubWplaty(byte prefix, decimal wartosc)
        {
            var komenda = new List<byte>(new byte[] { ESC, prefix, 1 });

            string zarezerwowane = new string(' ', 13);
            komenda.AddRange(kodowanie.GetBytes(zarezerwowane));
            var kwota = (UInt32)(wartosc * 100.0m);
            komenda.AddRange(BitConverter.GetBytes(kwota));

            return komenda.ToArray();
        }

        /// <summary>
        /// A NAK means not Mera and leaves NIP printing off. Otherwise the second byte is the model
        /// number, checked against MODELE_MERA, and a third byte is always read to keep the stream
        /// aligned. For model 129 NIP printing also needs the third byte to be at least 3. Any
        /// first reply other than NAK returns true.
        /// </summary>
        private bool SprawdzCzyMera()
        {
            WyslijNaPort(komendaSprawdzeniaTypuDrukarki);

            var odpowiedz = Czytaj();
            if (odpowiedz == NAK)
            {
                return false;
            }

            odpowiedz = Czytaj();

            var numerModelu = Convert.ToInt32(odpowiedz);

            m_czyObslugujeDrukowanieNIPuNabywcy = MODELE_MERA.Contains(numerModelu);

            odpowiedz = Czytaj();

            if (numerModelu == 129)
            {
                m_czyObslugujeDrukowanieNIPuNabywcy = Convert.ToInt32(odpowiedz) >= 3;
            }
         
            return true;
        }
    }
}
