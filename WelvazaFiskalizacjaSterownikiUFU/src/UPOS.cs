/*
 * Drives a fiscal printer over a serial port by sending byte commands framed with escape codes and
 * reading either a single ACK byte or a reply of fixed length. A sale runs RozpocznijFiskalizacje
 * first, then any number of FiskalizujPozycje, Storno and packaging calls, then
 * ZakonczFiskalizacje. The start call loads the VAT slot map once and resets the running total
 * suma and the packaging list, and the later calls rely on both. Before most commands the extended
 * status is polled and paper-end flags become BrakPapieruException. A reply other than ACK goes to
 * ZglosBlad, which rereads the status and always throws.
 */
namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS {
	#region Using directives

	using System;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Threading;

	using Welvaza.Fiskalizacja.Wspolne;
	using Welvaza.Fiskalizacja.Wspolne.StawkiVAT;
	using Welvaza.Fiskalizacja.Wspolne.Wyjatki;

	using log4net;


	#endregion

	/// <summary>
	/// Per-sale state lives in instance fields. suma and the packaging list are reset by
	/// RozpocznijFiskalizacje, so two sales must not interleave on one instance.
	/// </summary>
	[SterownikFiskalizacji("UPOS FP-T260FVA")]
	public class UPOS : SterownikFiskalizacjiBase, ISterownikFiskalizacji, IDisposable {
		/// <summary>
		/// The port is stored as given. Wyslij and CzytajJedenBajt open it on demand, and Dispose
		/// closes it.
		/// </summary>
		private readonly SerialPort port;

		/// <summary>
		/// ACK is the only byte OdpowiedzOK accepts as success. CzytajWieleBajtow also drops it
		/// when it arrives before the first byte of a reply.
		/// </summary>
		private const Byte ACK = 0x06;
		private const Byte NAK = 0x15;
		/// <summary>
		/// ESC starts every command sent by this class.
		/// </summary>
		private const Byte ESC = 0x1b;
		private const Byte LF = 0x0a;
		private const Byte GS = 0x1d;
		private const Byte NUL = 0x00;
		/// <summary>
		/// Multi-field commands begin with ESC MFB and end with ESC MFE. ESC MFB1 and ESC MFB2 sit
		/// between their fields.
		/// </summary>
		private const Byte MFB = 0x80;
		private const Byte MFE = 0x83;
		private const Byte MFB1 = 0x81;
		private const Byte MFB2 = 0x82;
		/// <summary>
		/// SOH is dropped by CzytajWieleBajtow when it arrives before the first byte of a reply.
		/// </summary>
		private const Byte SOH = 0x01;

		/// <summary>
		/// TestujPolaczenie sends this command and reads an 8-byte reply.
		/// </summary>
		private static readonly byte[] komendaAutoTest = new byte[] {
			ESC, MFB, (byte) 'L', (byte) 'A', ESC, MFE,
		};

		/// <summary>
		/// Sent only by AnulujFiskalizacje, and only when the status shows an open or summed
		/// receipt.
		/// </summary>
		private static readonly byte[] komendaAnulowaniaFiskalizacji = new byte[] {
			ESC, MFB, (byte) 'T', ESC, MFB1, (byte) 'c', ESC, MFE,
		};

		private static readonly byte[] komendaRozpoczeciaFiskalizacji = new byte[] {
			ESC, MFB, (byte) 'C', ESC, MFE,
		};

		private static readonly byte[] komendaZakonczeniaFiskalizacji = new byte[] {
			ESC, MFB, (byte) 'E', ESC, MFE,
		};

		private static readonly byte[] komendaOtwarciaSzuflady = new byte[] {
			ESC, MFB, (byte) 'X', LF, 0x1e, ESC, MFE,
		};

		private static readonly byte[] komendaOdczytuStatusu = new byte[] {
			ESC, (byte) '+', (byte) '\t',
		};

		/// <summary>
		/// The reply is read as 33 bytes: a 5-byte header checked by
		/// OdpowiedzNaPytanieOStawkiVATPoprawna, then 28 characters of rate text.
		/// </summary>
		private static readonly byte[] komendaOdczytuStawekVAT = new byte[] {
			ESC, MFB, (byte) 'L', (byte) 'N', ESC, MFE,
		};

		/// <summary>
		/// Set false when a sale starts and true once the printer accepts the total.
		/// SprawdzCzyMoznaFiskalizowac reports it, so it stays true even if a later trailer step
		/// throws.
		/// </summary>
		private bool ostatniaFiskalizacjaPoprawna;

		/// <summary>
		/// Code page 852 encodes every string and number sent, and decodes replies for the debug
		/// log. It uses one byte per character, so character limits equal byte limits.
		/// </summary>
		private static readonly Encoding kodowanie = Encoding.GetEncoding(852);

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Maps each VAT rate to a printer slot letter from A to G. It stays null until the first
		/// RozpocznijFiskalizacje and is never reloaded afterwards. FiskalizujPozycje and Storno
		/// dereference it.
		/// </summary>
		private Dictionary<AbstrakcyjnaStawkaVAT, char> slownikStawekVAT;

		/// <summary>
		/// The current document may be null. When it is non-null and Faktura is set, the sale runs
		/// as an invoice instead of a receipt.
		/// </summary>
		private DokumentFiskalny m_dokumentFiskalny;

		/// <summary>
		/// Packaging sales and returns are only queued here. They reach the printer in
		/// ZakonczZOpakowaniami when the sale ends.
		/// </summary>
		private List<OperacjaNaOpakowaniu> operacjeNaOpakowaniu;

		/// <summary>
		/// Running total of item values, plus markups and minus discounts, as sent by the driver.
		/// WyslijSume passes it to the printer, and ZakonczFiskalizacje refuses to close a sale
		/// when it is zero.
		/// </summary>
		private decimal suma;

		/// <summary>
		/// The map is read only when it is still null. The recycling-fee slot letter is therefore
		/// taken from the first document ever passed in.
		/// </summary>
		private void InicjalizujStawkiVAT(DokumentFiskalny dokument) {
			if ( slownikStawekVAT == null )
                slownikStawekVAT = OdczytajStawkiVAT(dokument);
		}

		/// <summary>
		/// The constructor only stores the port and does nothing over the wire.
		/// </summary>
		public UPOS(SerialPort port) {
			this.port = port;
		}

		/// <summary>
		/// Sends the rate query and cuts the text part of the reply into seven 4-character fields,
		/// one per slot. A slot goes into the map only when its field parses to a rate or matches
		/// the recycling-fee letter.
		/// </summary>
		private Dictionary<AbstrakcyjnaStawkaVAT, char> OdczytajStawkiVAT(DokumentFiskalny dokument) {
			var mapowanieStawekNaKody = new Dictionary<AbstrakcyjnaStawkaVAT, char>();

			Wyslij(komendaOdczytuStawekVAT);

			// CzytajWieleBajtow waits until it has 33 bytes, not counting any SOH or ACK bytes it
			// drops at the start.
			var odpowiedz = CzytajWieleBajtow(33);
			log.DebugFormat("{0} ({1})", kodowanie.GetString(odpowiedz), ZamienNaString(odpowiedz));

			if ( !OdpowiedzNaPytanieOStawkiVATPoprawna(odpowiedz) )
                throw new FiskalizacjaException("Odpowiedź urządzenia nie jest zgodna z protokołem");

			// Skips the 5 header bytes. The remaining 28 characters are seven slots of 4
			// characters each.
			var tekst = kodowanie.GetString(odpowiedz, 5, 28);
			// No document or an empty rate setting gives '\0', which never equals a slot letter, so
			// no slot is mapped to the recycling fee.
			char stawkaOplatyRecyklingowej = dokument != null && dokument.StawkaOplatyRecyklingowej.Length > 0 ? dokument.StawkaOplatyRecyklingowej[0] : '\0';

			// Slot letters drive the loop, so the offsets follow from the letters: A is at 0, B at
			// 4, up to G at 24.
			for ( char i = 'A'; i <= 'G'; i++ ) { //ID stawek w drukarce
				int indeksStawki = i - 'A';
				// For slot 'C' the index is 2, so the substring covers characters 8 to 11.
				var wartoscStawki = tekst.Substring(indeksStawki * 4, 4);
				// A matching recycling-fee letter takes priority over whatever text the slot
				// holds.
				AbstrakcyjnaStawkaVAT abstrakcyjnaStawka = stawkaOplatyRecyklingowej == i ? new StawkaOplatyRecyklingowej() : ZwrocAbstrakcyjnaStawkeVAT(wartoscStawki);
                if ( abstrakcyjnaStawka != null ) {
					log.DebugFormat("Stawka {0} = {1}", i, abstrakcyjnaStawka);
					// Null rates are left out. If two slots give keys that compare equal, the
					// later letter overwrites the earlier one.
					mapowanieStawekNaKody[abstrakcyjnaStawka] = i;
				}
			}

			return mapowanieStawekNaKody;
		}

		/// <summary>
		/// Only the first five bytes are checked. The array always has 33 elements, so these
		/// indexes stay in range.
		/// </summary>
		private static bool OdpowiedzNaPytanieOStawkiVATPoprawna(byte[] odpowiedz) {
			return odpowiedz[0] == ESC && odpowiedz[1] == 'r' && odpowiedz[2] == 0x00 && odpowiedz[3] == 0x1d && odpowiedz[4] == '7';
		}

		/// <summary>
		/// Turns one 4-character slot field into a rate. "====" means exempt, "????" means not
		/// mapped, and anything else that is not a decimal number also gives null.
		/// </summary>
		private static AbstrakcyjnaStawkaVAT ZwrocAbstrakcyjnaStawkeVAT(string stawka) {
            if ( stawka == "====" )
                return new ZwolnionaStawkaVAT();

            if ( stawka == "????" )
                return null;

            decimal wielkoscStawki;
            if ( decimal.TryParse(stawka, out wielkoscStawki) ) {
				// The field holds hundredths of a percent. For example, "2300" parses to 2300, and
				// 2300 / 10000 gives a rate of 0.23.
				return new ProcentowaStawkaVAT(wielkoscStawki / 10000.0m);
			}

            return null;
		}

		public SerialPort Port {
			get {
				return port;
			}
		}

		/// <summary>
		/// When the base check FiskalizowacPozycje returns false, the item is skipped without
		/// error. RozpocznijFiskalizacje must run first, otherwise the map is null.
		/// </summary>
		public void FiskalizujPozycje(TowarDokumentFiskalny pozycja) {
            if ( !FiskalizowacPozycje(pozycja, slownikStawekVAT.Keys) )
                return;

            if ( !slownikStawekVAT.ContainsKey(pozycja.StawkaVAT) )
                throw new FiskalizacjaException(String.Format("Niepoprawna stawka VAT ({0})", pozycja.StawkaVAT));

			TowarDokumentFiskalny pozycjaDoSprzedazy = pozycja;

            // On an invoice, the price is recalculated after discount, and the discount fields
            // below are read from the recalculated item.
            if ( m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura ) {
				pozycjaDoSprzedazy = pozycjaDoSprzedazy.PrzeliczCenePoRabacie();
			}

			// Rounding is away from zero: price to 2 places, quantity to 3, value to 2. For
			// example, 1.235 × 2.0005 becomes 1.24 × 2.001 = 2.48124, which rounds to 2.48.
			decimal cenaZaProdukt = Math.Round(pozycjaDoSprzedazy.Cena, 2, MidpointRounding.AwayFromZero);
			decimal ilosc = Math.Round(pozycjaDoSprzedazy.Ilosc, 3, MidpointRounding.AwayFromZero);
			decimal wartosc = Math.Round(cenaZaProdukt * ilosc, 2, MidpointRounding.AwayFromZero);

			var typRabatu = pozycjaDoSprzedazy.RodzajRabatu;
			var kwotaRabatu = pozycjaDoSprzedazy.RabatKwotowy;

			byte[] komendaFiskalizacjiPozycji = BudujKomendeFiskalizacjiPozycji(cenaZaProdukt, ilosc, wartosc, pozycjaDoSprzedazy.Nazwa, pozycjaDoSprzedazy.JednostkaMiary, pozycjaDoSprzedazy.StawkaVAT);
			Wyslij(komendaFiskalizacjiPozycji);

		    // ZglosBlad always throws, so suma below is only changed after the printer has
		    // acknowledged.
		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		        ZglosBlad(String.Format("Błąd podczas fiskalizowania pozycji - sprawdź stawkę PTU towaru i upewnij się, że nie jest zablokowany - {0}", pozycja));
		    }

		    suma += wartosc;

		    if ( typRabatu != TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu ) {
		        var komendaRabatu = BudujKomendeRabatu(typRabatu, kwotaRabatu, pozycjaDoSprzedazy.Nazwa, pozycjaDoSprzedazy.StawkaVAT);
		        Wyslij(komendaRabatu);
		        if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		            ZglosBlad(String.Format("Błąd podczas udzielania rabatu na pozycję - {0}", pozycja));
		        }

		        // A markup adds its amount and any other discount type subtracts it. For example,
		        // a value of 10.00 with a 1.50 discount adds 8.50 to suma.
		        suma += typRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.Narzut ? kwotaRabatu : -kwotaRabatu;
		    }
		}


		/// <summary>
		/// Paper-end on the original is tested before paper-end on the copy. When neither flag is
		/// set, a generic error is thrown.
		/// </summary>
		private void ZglosBlad() {
			var statusRozszerzony = OdczytajStatusRozszerzony();

			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException("Brak papieru oryginału");
			}

			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii) ) {
				throw new BrakPapieruException("Brak papieru kopii");
			}
			throw new FiskalizacjaException("Nieznany błąd");
		}

		/// <summary>
		/// Same checks as the overload without arguments, but the given message is used when no
		/// paper-end flag is set.
		/// </summary>
		private void ZglosBlad(String przewidywanyKomunikat) {
			var statusRozszerzony = OdczytajStatusRozszerzony();

			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException("Brak papieru oryginału");
			}

			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii) ) {
				throw new BrakPapieruException("Brak papieru kopii");
			}

			throw new FiskalizacjaException(przewidywanyKomunikat);
		}

		/// <summary>
		/// Sends ESC '+' 12 and reads a 12-byte reply. After the 4-byte prefix check, bytes 4 to 11
		/// become the status. While the busy flag is set it sleeps 100 ms and asks again, so
		/// callers only see a status with busy cleared.
		/// </summary>
		private UPOSFPT260FVAStatusRozszerzony OdczytajStatusRozszerzony() {
			var komenda = new byte[] { ESC, (byte) '+', 12 };

			bool uzyskanoStatusRozszerzony = false;
			UPOSFPT260FVAStatusRozszerzony statusRozszerzony = null;

			while ( !uzyskanoStatusRozszerzony ) {
				Wyslij(komenda);
				var odpowiedz = CzytajWieleBajtow(12);           //!!!!!!!!! LONG STATUS !!!!!!
				log.DebugFormat("Status: {0} ({1})", kodowanie.GetString(odpowiedz), ZamienNaString(odpowiedz));

				if ( DlugiStatusOK(odpowiedz) ) {
					var statusRozszerzonyOdpowiedz = new byte[8];
					// Bytes 4 to 11 are copied into a new array, so the status object does not
					// share the read buffer.
					Array.Copy(odpowiedz, 4, statusRozszerzonyOdpowiedz, 0, 8);

					statusRozszerzony = new UPOSFPT260FVAStatusRozszerzony(statusRozszerzonyOdpowiedz);
					if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie) ) {
						Thread.Sleep(100);
					} else {
						uzyskanoStatusRozszerzony = true;
					}
				} else {
					// A wrong prefix stops the polling loop at once instead of retrying.
					throw new FiskalizacjaException("Nieprawidłowa odpowiedź na zapytanie o status rozszerzony");
				}
			}
			return statusRozszerzony;
		}

		/// <summary>
		/// A valid long status reply starts with these four bytes.
		/// </summary>
		private bool DlugiStatusOK(byte[] odpowiedz) {
			return JestPrefiksem(new byte[] { ESC, (byte) 'r', 0x00, 0x08 }, odpowiedz);
		}

		/// <summary>
		/// Indexes tablica by the length of the prefix, so tablica must be at least that long. Both
		/// callers pass replies of fixed length.
		/// </summary>
		private static bool JestPrefiksem(byte[] prefix, byte[] tablica) {
			for ( int i = 0; i < prefix.Length; i++ )
                if ( tablica[i] != prefix[i] )
                    return false;

            return true;
		}

		/// <summary>
		/// Passing true puts 'a' into the command. Storno builds the same frame with 'c' and a
		/// negated value.
		/// </summary>
		private byte[] BudujKomendeFiskalizacjiPozycji(decimal cena, decimal ilosc, decimal wartosc, string nazwaPozycji, string jednostkaMiary, AbstrakcyjnaStawkaVAT stawkaVAT) {
		    return BudujKomendeFiskalizacji(cena, ilosc, wartosc, nazwaPozycji, jednostkaMiary, stawkaVAT, true);
		}

		private static bool OdpowiedzOK(byte odpowiedz) {
			return odpowiedz == ACK;
		}

		/// <summary>
		/// Frame layout: ESC MFB 'D', name, NUL, comment, ESC MFB1, 'a' or 'c', value, ESC MFB2,
		/// slot letter, ESC MFE.
		/// </summary>
		private byte[] BudujKomendeFiskalizacji(decimal cena, decimal ilosc, decimal wartosc, string nazwaPozycji, string jednostkaMiary, AbstrakcyjnaStawkaVAT stawkaVAT, bool czyFiskalizacja) {
		    var buforKomendy = new List<byte>(new byte[] {
		        ESC, MFB, (byte) 'D',
		    });

		    var nazwa = BudujNazwePozycji(nazwaPozycji);

		    buforKomendy.AddRange(nazwa);
		    buforKomendy.Add(NUL);

		    var komentarz = BudujKomentarz(cena, ilosc, jednostkaMiary);
		    buforKomendy.AddRange(komentarz);

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFB1,
		    });

		    if ( czyFiskalizacja )
                buforKomendy.Add((byte) 'a');
		    else
                buforKomendy.Add((byte) 'c');


		    // ToString("0.00") follows the current thread culture, so the decimal separator sent
		    // depends on it.
		    byte[] wartoscTekstowo = kodowanie.GetBytes(wartosc.ToString("0.00"));
		    buforKomendy.AddRange(wartoscTekstowo);

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFB2,
		    });

		    // The indexer throws if the rate has no slot. Both public callers check ContainsKey
		    // before this point.
		    buforKomendy.Add((byte) slownikStawekVAT[stawkaVAT]);

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFE,
		    });

		    return buforKomendy.ToArray();
		}

		private byte[] BudujKomendeRabatu(TowarDokumentFiskalny.RodzajRabatuEnum rodzajRabatu, decimal kwotaRabatu, string nazwaPozycji, AbstrakcyjnaStawkaVAT stawkaVAT) {
		    return BudujKomendeRabatu(rodzajRabatu, kwotaRabatu, nazwaPozycji, stawkaVAT, false);
		}

		/// <summary>
		/// Frame layout: ESC MFB 'd', name, NUL, then 'c' to cancel or 'a' to apply, ESC MFB1, 'U'
		/// for a markup or 'A' otherwise, amount, ESC MFB2, slot letter, ESC MFE.
		/// </summary>
		private byte[] BudujKomendeRabatu(TowarDokumentFiskalny.RodzajRabatuEnum rodzajRabatu, decimal kwotaRabatu, string nazwaPozycji, AbstrakcyjnaStawkaVAT stawkaVAT, bool anulowanie) {
		    var buforKomendy = new List<byte>(new byte[] {
		        ESC, MFB, (byte) 'd',
		    });

		    var nazwa = BudujNazwePozycji(nazwaPozycji);

		    buforKomendy.AddRange(nazwa);
		    buforKomendy.Add(NUL);

		    if ( anulowanie )
                buforKomendy.Add((byte) 'c');
            else
                buforKomendy.Add((byte) 'a');

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFB1,
		    });

		    buforKomendy.Add(rodzajRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.Narzut ? (byte) 'U' : (byte) 'A');
		    byte[] kwotaRabatuTekstowo = kodowanie.GetBytes(kwotaRabatu.ToString("0.00"));
		    buforKomendy.AddRange(kwotaRabatuTekstowo);

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFB2,
		    });

		    buforKomendy.Add((byte) slownikStawekVAT[stawkaVAT]);

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFE,
		    });

		    return buforKomendy.ToArray();
		}

		/// <summary>
		/// Builds the line "quantity unit * price" in lower case. For example, 2.5, "KG" and 3.2
		/// give "2.500 kg * 3.20" under a culture that uses a dot.
		/// </summary>
		private static byte[] BudujKomentarz(decimal cena, decimal ilosc, string jednostkaMiary) {
			var komentarz = new StringBuilder();

			komentarz.AppendFormat("{0:0.000} {1}", ilosc, jednostkaMiary);
			komentarz.Append(" * ");
			komentarz.AppendFormat("{0:0.00}", cena);

			var komentarzString = komentarz.ToString();
			return kodowanie.GetBytes(komentarzString.ToLower());
		}

		/// <summary>
		/// The name is cut before it is upper-cased and encoded. Because code page 852 uses one
		/// byte per character, 40 characters give 40 bytes.
		/// </summary>
		private static byte[] BudujNazwePozycji(string nazwa) {
			nazwa = nazwa.Substring(0, Math.Min(nazwa.Length, 40));    //trochę lipne, ale nie wiem jak to inaczej zrobić, skoro sterownik FP250FVA nie przyjmuje więcej niż 40 znaków
			nazwa = nazwa.ToUpper();

			return kodowanie.GetBytes(nazwa);
		}

        public string ZwrocNazweProtokolu() {
            return "Upos";
        }


        /// <summary>
        /// Order matters: the base hook runs, the document is stored, the rate map is loaded, and
        /// then the status is checked. suma and the packaging list are only reset after the printer
        /// has accepted the start command.
        /// </summary>
        public void RozpocznijFiskalizacje(DokumentFiskalny dok, int idParagonu) {
            WykonajPrzedRozpoczeciemFiskalizacji();
            m_dokumentFiskalny = dok;

		    ostatniaFiskalizacjaPoprawna = false;

		    InicjalizujStawkiVAT(dok);

		    var statusRozszerzony = OdczytajStatusRozszerzony();
		    if ( !statusRozszerzony.CzyMoznaFiskalizowac ) {

		        if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartyParagon)
		             || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.ParagonPodsumowany) ) {

		            // An open or summed receipt is cancelled here, but the method still throws
		            // below, so the caller has to start again.
		            AnulujFiskalizacje();
		        }

		        if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu)
		             || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii) ) {
		            throw new BrakPapieruException("Nie można rozpocząć fiskalizacji z powodu braku papieru");
		        } else {
		            throw new FiskalizacjaException("Nie można teraz rozpocząć fiskalizacji. Spróbuj ponownie później.");
		        }
		    }

		    // An invoice starts with the document number. A receipt starts with the fixed start
		    // command.
		    if ( m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura ) {
		        //sprzedaz faktursowa
		        RozpocznijFakture(m_dokumentFiskalny.Nr);
		    } else {
		        //paragon
		        Wyslij(komendaRozpoczeciaFiskalizacji);

		        if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		            ZglosBlad("Bład podczas rozpoczynania paragonu");
		        }
		    }
		    suma = 0.0M;
		    operacjeNaOpakowaniu = new List<OperacjaNaOpakowaniu>();
		}

		/// <summary>
		/// Payment arrives as one amount that covers both the sale and the extra fees from
		/// SumaWplaconychOplat. The fees are taken off first and the result is clamped at zero. For
		/// example, 50 paid with 5 in fees leaves 45 for the fiscal part.
		/// </summary>
		public void ZakonczFiskalizacje(int numerTransakcji, decimal wplaconaKwota, NumerIdentNabywcyFiskalizacja nrIdNabywcy) {
		    decimal sumaDodatkowychOplat = SumaWplaconychOplat();
		    wplaconaKwota -= sumaDodatkowychOplat; // zakladamy, ze zaplacona kwota proporcjonalnie pokrywa oplaty
            if ( wplaconaKwota < 0m )
                wplaconaKwota = 0m;

		    // When there are only fees and no fiscal items, the open printer receipt is cancelled
		    // and just the non-fiscal fee summary is printed.
		    if ( suma == 0 && sumaDodatkowychOplat > 0 ) {
		        AnulujFiskalizacje();
                WydrukujPodsumowanieDodatkowychOplat(wplaconaKwota + sumaDodatkowychOplat, suma + sumaDodatkowychOplat);
                CzyscWyswietlacz();
		        return;
		    }

		    // suma can also be zero when items and their cancellations net out, and that case is
		    // rejected the same way.
		    if ( suma == 0.0M ) {
		        throw new FiskalizacjaException("Nie można zakończyć paragonu - brak pozycji sprzedaży");
		    }

		    // The total must be accepted before the transaction number, footer lines, buyer data
		    // and closing command are sent.
		    WyslijSume();
		    ostatniaFiskalizacjaPoprawna = true;

		    // -1 means no transaction number is printed. A non-empty document number takes
		    // priority over the numeric one.
		    if ( numerTransakcji != -1 ) {
                if ( m_dokumentFiskalny != null && !String.IsNullOrEmpty(m_dokumentFiskalny.Nr) )
                    WyslijInformacjeONumerzeTransakcji(m_dokumentFiskalny.Nr);
                else
                    WyslijInformacjeONumerzeTransakcji(numerTransakcji);
            }

		    if ( m_dokumentFiskalny != null ) {
		        string liniaDodatkowa0 = m_dokumentFiskalny.ZwrocLinieDodatkowa(0);
		        string liniaDodatkowa1 = m_dokumentFiskalny.ZwrocLinieDodatkowa(1);
		        //informacje dodatkowe
		        if ( !String.IsNullOrEmpty(liniaDodatkowa0) ) {
		            WyslijInformacjeDodatkowe('h', kodowanie.GetBytes(liniaDodatkowa0));
		        }

		        if ( !String.IsNullOrEmpty(liniaDodatkowa1) ) {
		            WyslijInformacjeDodatkowe('h', kodowanie.GetBytes(liniaDodatkowa1));
		        }

                // A simplified invoice sends two blank lines plus the identifier when there is no
                // NIP, and blanks in place of a missing NIP. A full invoice sends the document's
                // buyer lines and NIP.
                if ( m_dokumentFiskalny.Faktura ) {
                    //sprzedaz faktursowa
                    var daneNabywcy = new List<string>();
                    string nipFaktury = String.Empty;
                    if ( m_dokumentFiskalny.Uproszczony ) {
                        daneNabywcy.AddRange(new[] {
		                    "     ",
                            "     ",
                            String.IsNullOrEmpty(m_dokumentFiskalny.Nip) ? m_dokumentFiskalny.IdentyfikatorDlaFSu : "     "
                        });

                        nipFaktury = String.IsNullOrEmpty(m_dokumentFiskalny.Nip) ? "          " : m_dokumentFiskalny.Nip;
                    } else {
                        daneNabywcy.AddRange(m_dokumentFiskalny.DaneNabywcy);
                        nipFaktury = m_dokumentFiskalny.Nip;
                    }

	                ZakonczFakture(daneNabywcy, nipFaktury);
	            }
		    }

		    if ( ParagonZawieraOpakowaniaZwrotne() ) {
		        ZakonczZOpakowaniami(wplaconaKwota);
            } else {
		        Zakoncz(wplaconaKwota);
            }

		    // The fees are added back, so the summary shows gross amounts. In the example above it
		    // shows 45 + 5 = 50 as paid.
		    WydrukujPodsumowanieDodatkowychOplat(wplaconaKwota + sumaDodatkowychOplat, suma + sumaDodatkowychOplat);
		    CzyscWyswietlacz();
		}

		/// <summary>
		/// The paid amount and change are sent only on receipts and only when the amount is not
		/// zero.
		/// </summary>
		private void Zakoncz(decimal wplaconaKwota) {
            if ( m_dokumentFiskalny == null || !m_dokumentFiskalny.Faktura ) {
			    if ( wplaconaKwota != 0 ) {
					WyslijInformacjeOWplaconejKwocie(wplaconaKwota);
				}
			}

			Zakoncz();
		}

		private bool ParagonZawieraOpakowaniaZwrotne() {
			return operacjeNaOpakowaniu.Count != 0;
		}

		/// <summary>
		/// Sends each queued packaging operation and keeps a net sum: sales add to it and returns
		/// subtract from it. A paid amount of zero closes with suma plus that net sum. For example,
		/// 20.00 with deposits of 1.00 sold and 0.50 returned closes with 20.50.
		/// </summary>
		private void ZakonczZOpakowaniami(decimal wplaconaKwota) {
			var sumaOpakowan = 0.0M;
			foreach ( var opakowanieWSprzedazy in operacjeNaOpakowaniu ) {
				var ilosc = opakowanieWSprzedazy.Opakowanie.Ilosc;
				decimal cenaZaOpakowanie = Math.Round(opakowanieWSprzedazy.Opakowanie.Cena, 2, MidpointRounding.AwayFromZero);
				decimal wartoscOpakowan = Math.Round(cenaZaOpakowanie * ilosc, 2, MidpointRounding.AwayFromZero);
				if ( opakowanieWSprzedazy.TypOperacjiNaOpakowaniu == TypOperacjiNaOpakowaniu.Sprzedaz ) {
					WyslijSprzedazOpakowania(opakowanieWSprzedazy.Opakowanie);
					sumaOpakowan += wartoscOpakowan;
				} else if ( opakowanieWSprzedazy.TypOperacjiNaOpakowaniu == TypOperacjiNaOpakowaniu.Zwrot ) {
					WyslijZwrotOpakowania(opakowanieWSprzedazy.Opakowanie);
					sumaOpakowan -= wartoscOpakowan;
				}
			}

			decimal kwotaDoZaplaty;
			if ( wplaconaKwota == 0.0M ) {
				kwotaDoZaplaty = suma + sumaOpakowan;
			}  else {
				kwotaDoZaplaty = wplaconaKwota;
			}
			ZakonczWysylanieOpakowan(kwotaDoZaplaty);
		}

		/// <summary>
		/// The paper-end check runs before sending. The error text is chosen by type: 'h' for
		/// footer lines, 'R' for the transaction number, and anything else for payment data.
		/// </summary>
		private void WyslijInformacjeDodatkowe(Char typInformacji, byte[] parametry) {
		    var statusRozszerzony = OdczytajStatusRozszerzony();
		    if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
		         || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
		        throw new BrakPapieruException();
		    }

		    var komenda = BudujKomendeInformacjiDodatkowych(typInformacji, parametry);
		    Wyslij(komenda);

		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		        string komunikatBledu = String.Empty;
		        if ( typInformacji == 'h' ) {
		            komunikatBledu = "Wystąpił błąd podczas drukowania linii stopki - prawdopodobnie przekroczono limit 10 zmian linii dodatkowych, więcej w pomocy";
		        } else if ( typInformacji == 'R' ) {
		            komunikatBledu = "Wystąpił błąd podczas przesyłania numeru systemowego transakcji, najprawdopodobniej jest on za długi (maksymalnie 24 znaki)";
		        } else {
		            komunikatBledu = "Wystąpił błąd podczas przesyłania dodatkowych informacji (wpłata / reszta)";
		        }
		        ZglosBlad(komunikatBledu);
		    }
		}

		/// <summary>
		/// Frame layout: ESC MFB 'R', type character, parameter bytes, ESC MFE.
		/// </summary>
		private byte[] BudujKomendeInformacjiDodatkowych(Char typInformacji, byte[] parametry) {
			var poczatek = new byte[] {
				ESC, MFB, (byte)'R', (byte)typInformacji
			};

			var koniec = new byte[] {
				ESC, MFE
			};

			var komenda = new List<byte>(poczatek);
			komenda.AddRange(parametry);
			komenda.AddRange(koniec);

			return komenda.ToArray();
		}

		private void WyslijInformacjeONumerzeTransakcji(string numerTransakcji) {
		    byte[] dane = kodowanie.GetBytes(numerTransakcji);
            WyslijInformacjeDodatkowe('R', dane);
        }

		private void WyslijInformacjeONumerzeTransakcji(int numerTransakcji) {
            WyslijInformacjeONumerzeTransakcji(numerTransakcji.ToString());
		}

		/// <summary>
		/// Change is worked out against suma only, and the 'B' record is sent only when it is
		/// positive. For example, 50.00 paid against 45.30 sends 4.70.
		/// </summary>
		private void WyslijInformacjeOWplaconejKwocie(decimal wplaconaKwota) {
			var dane = kodowanie.GetBytes(wplaconaKwota.ToString("0.00"));
			decimal reszta = wplaconaKwota - suma;
			var daneReszty = kodowanie.GetBytes(reszta.ToString("0.00"));
			WyslijInformacjeDodatkowe('A', dane);
			if ( reszta > 0.0M ) {
				WyslijInformacjeDodatkowe('B', daneReszty);
			}
		}

		private void ZakonczZOpakowaniami() {
			var sumaOpakowan = 0.0M;
			foreach ( var opakowanieWSprzedazy in operacjeNaOpakowaniu ) {
				var ilosc = opakowanieWSprzedazy.Opakowanie.Ilosc;
				decimal cenaZaOpakowanie = Math.Round(opakowanieWSprzedazy.Opakowanie.Cena, 2, MidpointRounding.AwayFromZero);
				decimal wartoscOpakowan = Math.Round(cenaZaOpakowanie * ilosc, 2, MidpointRounding.AwayFromZero);
				if ( opakowanieWSprzedazy.TypOperacjiNaOpakowaniu == TypOperacjiNaOpakowaniu.Sprzedaz ) {
					WyslijSprzedazOpakowania(opakowanieWSprzedazy.Opakowanie);
					sumaOpakowan += wartoscOpakowan;
				} else if ( opakowanieWSprzedazy.TypOperacjiNaOpakowaniu == TypOperacjiNaOpakowaniu.Zwrot ) {
					WyslijZwrotOpakowania(opakowanieWSprzedazy.Opakowanie);
					sumaOpakowan -= wartoscOpakowan;
				}
			}
			ZakonczWysylanieOpakowan(sumaOpakowan);
		}

		/// <summary>
		/// Sends the closing packaging command with the final amount. A paper-end flag throws
		/// before anything is sent.
		/// </summary>
		private void ZakonczWysylanieOpakowan(decimal kwotaNaParagonie) {
			var statusRozszerzony = OdczytajStatusRozszerzony();
			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
				 || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException();
			}

			var komenda = BudujKomendeZakonczeniaZOpakowaniami(kwotaNaParagonie);
			Wyslij(komenda);
			if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
				ZglosBlad("Wystąpił błąd podczas kończenia obrotu opakowaniami");
			}
		}

		/// <summary>
		/// Frame layout: ESC MFB 'e', amount as "0.00" text, ESC MFE.
		/// </summary>
		private byte[] BudujKomendeZakonczeniaZOpakowaniami(decimal kwotaNaParagonie) {
			var komenda = new List<byte>(new byte[] {
				ESC, MFB, (byte) 'e',
			});

			komenda.AddRange(kodowanie.GetBytes(kwotaNaParagonie.ToString("0.00")));
			var koniec = new byte[] {
				ESC, MFE,
			};
			komenda.AddRange(koniec);
			return komenda.ToArray();
		}

		/// <summary>
		/// Same pattern as WyslijSprzedazOpakowania, using the return variant of the packaging
		/// frame.
		/// </summary>
		private void WyslijZwrotOpakowania(OpakowanieDokumentFiskalny opakowanieDokumentFiskalny) {
			var statusRozszerzony = OdczytajStatusRozszerzony();
			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
				 || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException();
			}

			var komenda = BudujKomendeZwrotuOpakowania(opakowanieDokumentFiskalny);
			Wyslij(komenda);

		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
				ZglosBlad(String
                    .Format("Wystąpił błąd podczas zwrotu opakowania {0}, w cenie {1} i ilości {2}.", opakowanieDokumentFiskalny.Nazwa, opakowanieDokumentFiskalny.Cena, opakowanieDokumentFiskalny.Ilosc));
			}
		}

		private void WyslijSprzedazOpakowania(OpakowanieDokumentFiskalny opakowanie) {
			var statusRozszerzony = OdczytajStatusRozszerzony();
			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
				 || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException();
			}

			var komenda = BudujKomendeSprzedazyOpakowania(opakowanie);
			Wyslij(komenda);

		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		        ZglosBlad(String.Format("Wystąpił błąd podczas sprzedaży opakowania {0}, w cenie {1} i ilości {2}.", opakowanie.Nazwa, opakowanie.Cena, opakowanie.Ilosc));
		    }
		}

		/// <summary>
		/// The value is rounded the same way as item values: price to 2 places, then quantity ×
		/// price to 2 places.
		/// </summary>
		private byte[] BudujKomendeSprzedazyOpakowania(OpakowanieDokumentFiskalny opakowanie) {
		    decimal cena = Math.Round(opakowanie.Cena, 2, MidpointRounding.AwayFromZero);
		    decimal wartosc = Math.Round(opakowanie.Ilosc * cena, 2, MidpointRounding.AwayFromZero);
		    return BudujKomendeOpakowania(opakowanie.Ilosc, cena, wartosc, true);
		}

		/// <summary>
		/// Sends the fixed closing command once the paper flags are clear.
		/// </summary>
		private void Zakoncz() {
		    var statusRozszerzony = OdczytajStatusRozszerzony();
		    if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
		         || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
		        throw new BrakPapieruException();
		    }

		    Wyslij(komendaZakonczeniaFiskalizacji);

		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		        ZglosBlad("Wystąpił błąd podczas zamykania transakcji");
		    }
		}

		/// <summary>
		/// Sends the running total as the receipt summary. A refusal goes to the generic ZglosBlad.
		/// </summary>
		private void WyslijSume() {
			var statusRozszerzony = OdczytajStatusRozszerzony();
			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
				 || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException();
			}

			var buforKomendy = BudujKomendePodsumowania();

		    Wyslij(buforKomendy);

		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		        ZglosBlad();
		    }
		}

		/// <summary>
		/// Frame layout: ESC MFB 'T' ESC MFB1 'a', total, ESC MFE. The cancel command shares the
		/// first part but uses 'c' and carries no amount.
		/// </summary>
		private byte[] BudujKomendePodsumowania() {
			var buforKomendy = new List<byte>();

		    buforKomendy.AddRange(new byte[] {
		        ESC, MFB, (byte) 'T',
		        ESC, MFB1, (byte) 'a',
		    });

			byte[] sumaTekstowo = kodowanie.GetBytes(suma.ToString("0.00"));
			buforKomendy.AddRange(sumaTekstowo);

			buforKomendy.AddRange(new byte[] {
				ESC, MFE
			});

			return buforKomendy.ToArray();
		}

		/// <summary>
		/// The cancel command is sent only when a receipt is open or summed. suma is reset in every
		/// case, but the packaging list is left as it is.
		/// </summary>
		public void AnulujFiskalizacje() {
			var statusRozszerzony = OdczytajStatusRozszerzony();

			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.PrzetwarzanieRozkazuLubProceduraStartowaWTrakcie) ) {
				throw new FiskalizacjaException("Nie można wykonać polecenia - urządzenie jest zajęte");
			}

			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.OtwartyParagon)
			     || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.ParagonPodsumowany) ) {
				Wyslij(komendaAnulowaniaFiskalizacji);

				var odpowiedz = CzytajJedenBajt();
				log.DebugFormat("odpowiedz po anulowaniu {0:x2}", odpowiedz);

				if ( !OdpowiedzOK(odpowiedz) ) { 
					ZglosBlad();
				}
			}

			suma = 0.0M;
		}

		/// <summary>
		/// Mirrors FiskalizujPozycje using the same rounding and the same invoice recalculation,
		/// but sends a negated value and cancels the discount.
		/// </summary>
		public void Storno(TowarDokumentFiskalny pozycja) {
            if ( !StornowacPozycje(pozycja, slownikStawekVAT.Keys) )
                return;

			if ( !slownikStawekVAT.ContainsKey(pozycja.StawkaVAT) ) {
				throw new FiskalizacjaException(String.Format("Nieprawidłowa stawka VAT {0}", pozycja.StawkaVAT));
			}

			TowarDokumentFiskalny pozycjaDoSprzedazy = pozycja;
			if ( m_dokumentFiskalny != null && m_dokumentFiskalny.Faktura ) {
			    pozycjaDoSprzedazy = pozycjaDoSprzedazy.PrzeliczCenePoRabacie();
			}

			decimal cenaZaProdukt = Math.Round(pozycjaDoSprzedazy.Cena, 2, MidpointRounding.AwayFromZero);
			decimal ilosc = Math.Round(pozycjaDoSprzedazy.Ilosc, 3, MidpointRounding.AwayFromZero);
			decimal wartosc = Math.Round(cenaZaProdukt * ilosc, 2, MidpointRounding.AwayFromZero);

			var typRabatu = pozycjaDoSprzedazy.RodzajRabatu;
			var kwotaRabatu = pozycjaDoSprzedazy.RabatKwotowy;

			byte[] komendaStorna = BudujKomendeStorna(cenaZaProdukt, ilosc, wartosc, pozycjaDoSprzedazy.Nazwa, pozycjaDoSprzedazy.JednostkaMiary, pozycjaDoSprzedazy.StawkaVAT);

			Wyslij(komendaStorna);
			if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
				ZglosBlad();
			}
			// The item value is removed only after the printer has acknowledged.
			suma -= wartosc;

			if ( typRabatu != TowarDokumentFiskalny.RodzajRabatuEnum.BrakRabatu ) {
			    var komendaRabatu = BudujKomendeRabatu(typRabatu, kwotaRabatu, pozycjaDoSprzedazy.Nazwa, pozycjaDoSprzedazy.StawkaVAT, true);
			    Wyslij(komendaRabatu);

			    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
			        ZglosBlad(string.Format("Błąd podczas anulowania rabatu na pozycję - {0}", pozycja));
			    }
			    // Reverses the change made in FiskalizujPozycje: a markup is subtracted and a
			    // discount is added back.
			    suma -= typRabatu == TowarDokumentFiskalny.RodzajRabatuEnum.Narzut ? kwotaRabatu : -kwotaRabatu;
			}
		}

		private byte[] BudujKomendeStorna(decimal cena, decimal ilosc, decimal wartosc, string nazwaPozycji, string jednostkaMiary, AbstrakcyjnaStawkaVAT stawkaVAT) {
            return BudujKomendeFiskalizacji(cena, ilosc, -wartosc, nazwaPozycji, jednostkaMiary, stawkaVAT, false);
		}

		/// <summary>
		/// The operation is only queued. RozpocznijFiskalizacje must run first because it creates
		/// the list.
		/// </summary>
		public void SprzedazOpakowania(OpakowanieDokumentFiskalny opakowanie) {
			operacjeNaOpakowaniu.Add(new OperacjaNaOpakowaniu(TypOperacjiNaOpakowaniu.Sprzedaz, opakowanie));
		}

		public void ZwrotOpakowania(OpakowanieDokumentFiskalny opakowanie) {
			operacjeNaOpakowaniu.Add(new OperacjaNaOpakowaniu(TypOperacjiNaOpakowaniu.Zwrot, opakowanie));
		}

		private byte[] BudujKomendeZwrotuOpakowania(OpakowanieDokumentFiskalny opakowanie) {
		    decimal cena = Math.Round(opakowanie.Cena, 2, MidpointRounding.AwayFromZero);
		    decimal wartosc = Math.Round(opakowanie.Ilosc * cena, 2, MidpointRounding.AwayFromZero);
		    return BudujKomendeOpakowania(opakowanie.Ilosc, cena, wartosc, false);
		}

		/// <summary>
		/// Frame layout: ESC MFB 'r', 'a' to sell or 'c' to return, ESC MFB1, "quantity * price",
		/// ESC MFB2, value, ESC MFE. The quantity is a whole number.
		/// </summary>
		private byte[] BudujKomendeOpakowania(int ilosc, decimal cena, decimal wartosc, bool czySprzedaz) {
			var komenda = new List<byte>(new byte[] {
				ESC, MFB, (byte) 'r',
			});

			if ( czySprzedaz ) {
				komenda.Add((byte) 'a');
			} else {
				komenda.Add((byte) 'c');
			}

		    komenda.AddRange(new byte[] {
		        ESC, MFB1,
		    });

		    komenda.AddRange(kodowanie.GetBytes(String.Format("{0} * {1:0.00}", ilosc, cena)));

		    komenda.AddRange(new byte[] {
		        ESC, MFB2,
		    });

		    komenda.AddRange(kodowanie.GetBytes(wartosc.ToString("0.00")));

		    komenda.AddRange(new byte[] {
		    	ESC, MFE
		    });

            return komenda.ToArray();
        }

        /// <summary>
        /// The read timeout is set to infinite while waiting for the daily report reply. The
        /// finally block restores it even when the read or ZglosBlad throws.
        /// </summary>
        public void WykonajRaportDobowy() {
            var komenda = new byte[] {
                ESC, MFB, (byte) 'B', ESC, MFE,
            };
            Wyslij(komenda);

            var oldReadTimeout = port.ReadTimeout;
            try {
                port.ReadTimeout = -1;
                if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
                    ZglosBlad();
                }
            } finally {
                port.ReadTimeout = oldReadTimeout;
            }
        }

        public void ProgramujNaglowek(IEnumerable<string> linieNaglowka) {
			throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Only the first four of the 8 reply bytes are compared. CzytajJedenBajt turns a read
        /// failure into an exception rather than a false result.
        /// </summary>
        public bool TestujPolaczenie() {
            Wyslij(komendaAutoTest);
            var odpowiedz = CzytajWieleBajtow(8);

            return odpowiedz[0] == ESC && odpowiedz[1] == 'r' && odpowiedz[2] == 0x00 && odpowiedz[3] == 0x05;
        }


        /// <summary>
        /// Opens the port on demand. Timeout, IO and access errors all become
        /// BladTransmisjiException, so callers see one exception type.
        /// </summary>
        private byte CzytajJedenBajt() {
            try {
                if ( !port.IsOpen )
                    port.Open();
                return (byte) port.ReadByte();
            } catch ( TimeoutException ex ) {
                throw new BladTransmisjiException("Błąd transmisji podczas odczytu", ex);
            } catch ( System.IO.IOException ex ) {
                throw new BladTransmisjiException("Błąd transmisji podczas odczytu", ex);
            } catch ( UnauthorizedAccessException ex ) {
                throw new BladTransmisjiException("Błąd transmisji podczas odczytu", ex);
            }
        }

        /// <summary>
        /// Blocks until the requested number of bytes has been collected. SOH and ACK bytes are
        /// dropped only before the first kept byte; later they count as data.
        /// </summary>
        private byte[] CzytajWieleBajtow(int dlugoscOdpowiedzi) {
			var buforOdczytu = new List<byte>();

			int przeczytano = 0;
			while ( przeczytano < dlugoscOdpowiedzi ) {
			    var odczytanyBajt = CzytajJedenBajt();

				if ( odczytanyBajt == SOH && buforOdczytu.Count == 0 )
                    continue;

                if ( odczytanyBajt == ACK && buforOdczytu.Count == 0 )
                    continue;

				buforOdczytu.Add(odczytanyBajt);
				++przeczytano;
			}
			return buforOdczytu.ToArray();
		}

		/// <summary>
		/// Every command is logged as code page 852 text and as hex before it is written.
		/// </summary>
		private void Wyslij(byte[] komenda) {
			if ( !port.IsOpen )
				port.Open();

			log.DebugFormat("{0} ({1})", kodowanie.GetString(komenda), ZamienNaString(komenda));

			port.Write(komenda, 0, komenda.Length);
		}

		/// <summary>
		/// Each byte becomes two lower-case hex digits with no separator, so { 0x1b, 0x80 } gives
		/// "1b80".
		/// </summary>
		private static string ZamienNaString(byte[] dane) {
			var builder = new StringBuilder();
			foreach ( var bajt in dane ) {
				builder.AppendFormat("{0:x2}", bajt);
			}
			return builder.ToString();
		}

		/// <summary>
		/// The reply byte is read but its value is not checked.
		/// </summary>
		public void OtworzSzuflade() {
			var statusRozszerzony = OdczytajStatusRozszerzony();
			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
				|| statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				throw new BrakPapieruException();
			}

			Wyslij(komendaOtwarciaSzuflady);
			try {
				CzytajJedenBajt();
			} catch ( TimeoutException ex ) {
				log.ErrorFormat("Nie udało się otworzyć szuflady", ex);
			}
		}

		/// <summary>
		/// The result is a flag combination. OstatniaFiskalizacjaPoprawna is added only when the
		/// printer can take a sale now.
		/// </summary>
		public WynikPrzywracaniaPoBledzie SprawdzCzyMoznaFiskalizowac() {
		    var statusRozszerzony = OdczytajStatusRozszerzony();

		    if ( statusRozszerzony.CzyMoznaFiskalizowac ) {
		        if ( ostatniaFiskalizacjaPoprawna ) {
		            return WynikPrzywracaniaPoBledzie.MoznaFiskalizowac | WynikPrzywracaniaPoBledzie.OstatniaFiskalizacjaPoprawna;
		        }
		        return WynikPrzywracaniaPoBledzie.MoznaFiskalizowac;
		    }

		    return WynikPrzywracaniaPoBledzie.NieMoznaFiskalizowac;
		}

		private bool OdpowiedzNaPytanieOStatusOK(byte[] odpowiedz) {
			return odpowiedz[0] == ESC && odpowiedz[1] == 'r' && odpowiedz[2] == 0x00 && odpowiedz[3] == 0x02;//komenda krótkiego statusu
		}

	    /// <summary>
	    /// Only closes the port if it is open. The SerialPort object itself is not disposed here.
	    /// </summary>
	    public void Dispose() {
	        if ( port != null ) {
	            if ( port.IsOpen )
	                port.Close();
	        }
	    }

		/// <summary>
		/// Unlike the other senders, paper-end only logs a warning and returns, so
		/// ZakonczFiskalizacje is not failed after the receipt has closed.
		/// </summary>
		private void CzyscWyswietlacz() {
			var statusRozszerzony = OdczytajStatusRozszerzony();
			if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
			     || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
				log.Warn("Nie można wyczyścić wyświetlacza z powodu braku papieru");
				return;
			}

			CzyscLinieWyswietlacza(0);
			CzyscLinieWyswietlacza(1);
		}

		/// <summary>
		/// The line number becomes one ASCII digit: 0 gives '0' and 1 gives '1'.
		/// </summary>
		private void CzyscLinieWyswietlacza(int nrLinii) {
		    var poczatek = new byte[] {
		        ESC, MFB, (byte) 'G', ESC, MFB1,
		    };

		    var koniec = new byte[] {
		        ESC, MFE,
		    };

		    var komenda = new List<byte>(poczatek);
		    komenda.Add((byte) ('0' + nrLinii));
		    komenda.AddRange(koniec);

		    Wyslij(komenda.ToArray());

		    if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
		        ZglosBlad();
		    }
		}

        /// <summary>
        /// Sends the invoice start command with the document number.
        /// </summary>
        public void RozpocznijFakture(string nrFaktury) {
            var komenda = BudujKomendeRozpoczeciaFaktury(nrFaktury);
            Wyslij(komenda);

            if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
                ZglosBlad("Błąd podczas rozpoczynania faktury - sprawdź czy numer faktury nie jest za długi (maksymalnie 20 znaków).");
            }
        }

        /// <summary>
        /// Frame layout: ESC MFB 'C', number, ESC MFE. The receipt start command is the same frame
        /// without a number.
        /// </summary>
        public byte[] BudujKomendeRozpoczeciaFaktury(string nrFaktury) {
            var buforKomendy = new List<byte>();
            buforKomendy.AddRange(new byte[] {
                ESC, MFB, (byte) 'C',
            });
            byte[] numer = kodowanie.GetBytes(nrFaktury);
            buforKomendy.AddRange(numer);

            buforKomendy.AddRange(new byte[] {
                ESC, MFE
            });

            return buforKomendy.ToArray();
        }

        /// <summary>
        /// The order is buyer name lines, then NIP, then payment forms.
        /// </summary>
        public void ZakonczFakture(List<string> nazwaKlienta, string nipKlienta) {
            WyslijNazweKlienta(nazwaKlienta);
            WyslijNipKlienta(nipKlienta);

            WyslijFormyPlatnosciFS();
        }

        /// <summary>
        /// The NIP is cut or padded to exactly 13 characters, so an empty NIP is sent as 13 spaces.
        /// </summary>
        private void WyslijNipKlienta(string nipKlienta) {
            var poczatek = new byte[] {
                ESC, MFB, (byte) 'j',
            };

            var koniec = new byte[] {
                ESC, MFE,
            };

            var buforKomendy = new List<byte>(poczatek);
            buforKomendy.AddRange(kodowanie.GetBytes(PrzytnijString(nipKlienta, 13)));
            buforKomendy.AddRange(koniec);

            Wyslij(buforKomendy.ToArray());

            if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
                ZglosBlad("Błąd podczas wysyłania numeru NIP nabywcy, sprawdź długość NIPu (maksymalnie 13 znaków)");
            }
        }

        /// <summary>
        /// Each line is cut or padded to 40 characters and ends with LF, all inside a single ESC
        /// MFB 'i' frame.
        /// </summary>
        private void WyslijNazweKlienta(List<string> nazwaKlienta) {
            var nazwa = nazwaKlienta.ToArray();

            var poczatek = new byte[] {
                ESC, MFB, (byte) 'i',
            };

            var koniec = new byte[] {
                ESC, MFE,
            };

            var buforKomendy = new List<byte>(poczatek);

            foreach ( var linia in nazwa ) {
                buforKomendy.AddRange(kodowanie.GetBytes(PrzytnijString(linia, 40)));
                buforKomendy.Add(LF);
            }

            buforKomendy.AddRange(koniec);

            Wyslij(buforKomendy.ToArray());

            if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
                ZglosBlad("Błąd podczas wysyłania danych teleadresowych nabywcy");
            }
        }

        /// <summary>
        /// The payment split line, and the due-date line when one is present, are each cut or
        /// padded to 24 characters and sent as type 'a' records.
        /// </summary>
        private void WyslijFormyPlatnosciFS() {
            var rozbicieFormPlatnosci = PrzytnijString(m_dokumentFiskalny.RozbicieFormPlatnosci, 24);
            WyslijInformacjeDodatkowe('a', kodowanie.GetBytes(rozbicieFormPlatnosci));

            if ( !String.IsNullOrEmpty(m_dokumentFiskalny.TerminPlatnosci) ) {
                var linia = PrzytnijString(String.Format("Termin:{0}", m_dokumentFiskalny.TerminPlatnosci), 24);
                WyslijInformacjeDodatkowe('a', kodowanie.GetBytes(linia));
            }
        }

        /// <summary>
        /// A null becomes empty, and the result always has exactly the given length. For example,
        /// "ABC" with 5 gives "ABC  ", and "ABCDEFG" with 5 gives "ABCDE".
        /// </summary>
        private static String PrzytnijString(String napis, int dlugosc) {
            if ( napis == null )
                napis = "";
            napis = napis.Substring(0, Math.Min(dlugosc, napis.Length));
            napis += new String(' ', dlugosc - napis.Length);
            return napis;
        }

        private byte[] BudujKomendeLiniiWydrukuNiefiskalnego(String parametry) {
            return BudujKomendeLiniiWydrukuNiefiskalnego(parametry, false);
        }

        /// <summary>
        /// When zakonczenie is true the 'Z' is left out, so "N" produces ESC MFB 'N' ESC MFE.
        /// </summary>
        private byte[] BudujKomendeLiniiWydrukuNiefiskalnego(String parametry, bool zakonczenie) {
            var poczatek = zakonczenie ? new byte[] {
                ESC, MFB,
            } : new byte[] {
                ESC, MFB, (byte) 'Z',
            };

            var koniec = new byte[] {
                ESC, MFE,
            };

            var komenda = new List<byte>(poczatek);

            komenda.AddRange(kodowanie.GetBytes(parametry));
            komenda.AddRange(koniec);

            return komenda.ToArray();
        }

        private void WyslijLinieWydrukuNiefiskalnego(String parametry) {
            WyslijLinieWydrukuNiefiskalnego(parametry, false);
        }

        private void WyslijLinieWydrukuNiefiskalnego(String parametry, bool zakonczenie) {
            var statusRozszerzony = OdczytajStatusRozszerzony();
            if ( statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruKopii)
                || statusRozszerzony.CzyFlagaUstawiona(UPOSFPT260FVAStatusRozszerzony.UPOSFPT260FVAFlagaStatusuRozszerzonego.KoniecPapieruParagonu) ) {
                throw new BrakPapieruException();
            }

            Wyslij(BudujKomendeLiniiWydrukuNiefiskalnego(parametry, zakonczenie));
            if ( !OdpowiedzOK(CzytajJedenBajt()) ) {
                ZglosBlad("Wystąpił błąd podczas drukowania formatki niefiskalnej");
            }
        }

        private void ZakonczWydrukNiefiskalny() {
            WyslijLinieWydrukuNiefiskalnego("N", true);
        }

        /// <summary>
        /// Prints only when the base class has recorded extra fees. The finally block sends the
        /// closing command even when a line fails. The "Zapłacono" line appears only when the paid
        /// amount differs from the total due.
        /// </summary>
        private void WydrukujPodsumowanieDodatkowychOplat(decimal zaplacono, decimal razemDoZaplaty) {
			if ( WyslaneOplatyDodatkowe.Any() ) {
				try {
					WyslijLinieWydrukuNiefiskalnego("4101");
					WyslijLinieWydrukuNiefiskalnego(String.Format("4110{0}", "Dodatkowe opłaty"));
					foreach ( var opłata in WyslaneOplatyDodatkowe ) {
						WyslijLinieWydrukuNiefiskalnego(String.Format("4110{0} PLN {1:0.00}", opłata.Key, opłata.Value));
					}
					WyslijLinieWydrukuNiefiskalnego("41--");
					WyslijLinieWydrukuNiefiskalnego(String.Format("4110Razem do zapłaty PLN {0:0.00}", razemDoZaplaty));
                    if (zaplacono != razemDoZaplaty) {
						WyslijLinieWydrukuNiefiskalnego(String.Format("4111Zapłacono PLN {0:0.00}", zaplacono));
					}
				} finally {
					ZakonczWydrukNiefiskalny();
				}
			}
		}

		/// <summary>
		/// Immutable pair of an operation type and its packaging item, queued until the sale ends.
		/// </summary>
		private class OperacjaNaOpakowaniu {
			private readonly TypOperacjiNaOpakowaniu typOperacji;
			private readonly OpakowanieDokumentFiskalny opakowanie;

			public TypOperacjiNaOpakowaniu TypOperacjiNaOpakowaniu {
				get {
					return typOperacji;
				}
			}

			public OpakowanieDokumentFiskalny Opakowanie {
				get {
					return opakowanie;
				}
			}

			public OperacjaNaOpakowaniu(TypOperacjiNaOpakowaniu typOperacji, OpakowanieDokumentFiskalny opakowanie) {
				this.typOperacji = typOperacji;
				this.opakowanie = opakowanie;
			}
		}

		private enum TypOperacjiNaOpakowaniu {
			Sprzedaz = 0,
			Zwrot = 1,
		}
	}
}
