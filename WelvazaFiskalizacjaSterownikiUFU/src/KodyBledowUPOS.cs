/*
 * Translates the one-byte error codes reported by the fiscal device into Polish descriptions. A
 * static constructor fills a private dictionary once, before the class is first used.
 * ZwrocBladZKodu then only reads that dictionary and returns a fixed fallback text for any byte
 * without an entry. Nothing else writes to the table, so the set of known codes is exactly the
 * keys assigned below.
 */
using System.Collections.Generic;
#pragma warning disable 1591

namespace Welvaza.Fiskalizacja.SterownikiUF.UPOS
{
    public static class KodyBledowUPOS
    {
        /// <summary>
        /// Keyed by the raw error byte. It is private and filled only in the static constructor, so
        /// callers reach the descriptions solely through ZwrocBladZKodu.
        /// </summary>
        private static Dictionary<byte, string> slownikKodowBledowUPOS;

        /// <summary>
        /// The runtime runs this constructor once, before the first access to the class, so
        /// ZwrocBladZKodu always sees the fully filled table. Entries use the indexer rather than
        /// Add, so assigning the same key twice would silently keep the later text instead of
        /// throwing.
        /// </summary>
        static KodyBledowUPOS()
        {
            slownikKodowBledowUPOS = new Dictionary<byte, string>();
            // 0x00 is a real entry meaning no error, so passing a success byte returns this text
            // rather than the unknown-error fallback.
            slownikKodowBledowUPOS[0x00] = "brak błędu (OK)";
            slownikKodowBledowUPOS[0x01] = "błąd statusu";
            // Codes are grouped by their high hex digit, and the messages in each group are of one
            // kind. Here 0x11 to 0x18 are hardware and firmware faults of the device itself.
            slownikKodowBledowUPOS[0x11] = "uszkodzenie CPU";
            slownikKodowBledowUPOS[0x12] = "uszkodzenie CMOS RAM";
            slownikKodowBledowUPOS[0x13] = "błąd pamięci programu";
            slownikKodowBledowUPOS[0x14] = "akumulator rozładowany";
            slownikKodowBledowUPOS[0x15] = "błąd sumy kontrolnej pamięci CMOS RAM";
            slownikKodowBledowUPOS[0x16] = "uszkodzony zegar czasu rzeczywistego";
            slownikKodowBledowUPOS[0x17] = "błąd programu sterującego";
            slownikKodowBledowUPOS[0x18] = "zwora serwisanta załączona";

            // The upper-case 0X prefix is the same hexadecimal literal as 0x21 in C#. This group
            // covers fiscal memory and EEPROM faults. Numbers skipped inside a range, such as
            // 0x23, have no entry and fall back to the unknown-error text.
            slownikKodowBledowUPOS[0X21] = "pamięć fiskalna nieoryginalna, odłączona lub uszkodzona";
            slownikKodowBledowUPOS[0x22] = "bajt w pamięci fiskalnej nie zapisał się";
            slownikKodowBledowUPOS[0x24] = "pamięć fiskalna uszkodzona";
            slownikKodowBledowUPOS[0x25] = "błąd sumy kontrolnej podczas zapisu do pamięci fiskalnej";
            slownikKodowBledowUPOS[0x26] = "pamięć fiskalna zapełniona";
            slownikKodowBledowUPOS[0x27] = "zły adres pamięci fiskalnej";
            slownikKodowBledowUPOS[0x28] = "brak danych producenta w pamięci fiskalnej";
            slownikKodowBledowUPOS[0x29] = "brak danych numeru unikatowego drukarki fiskalnej";
            slownikKodowBledowUPOS[0x2A] = "blok w pamięci fiskalnej nie zapisał się";
            slownikKodowBledowUPOS[0x2B] = "błąd podczas zapisywania do pamięci EEPROM";
            slownikKodowBledowUPOS[0x2C] = "błąd numeru seryjnego pamięci fiskalnej w pamięci EEPROM";

            // 0x31 to 0x37 concern the print mechanism and the slip station; 0x32 is not mapped.
            slownikKodowBledowUPOS[0x31] = "przekroczony czas oczekiwania na odpowiedP podczas odczytu statusu mechanizmu drukującego";
            slownikKodowBledowUPOS[0x33] = "koniec papieru w stacji dokumentów ‘slip’";
            slownikKodowBledowUPOS[0x34] = "drukarka jest w trybie off-line";
            slownikKodowBledowUPOS[0x35] = "ustawiona linia error drukarki";
            slownikKodowBledowUPOS[0x36] = "przekroczony czas oczekiwania na wyjęcie kartki ze stacji SLżP";
            slownikKodowBledowUPOS[0x37] = "przekroczony czas oczekiwania na wsunięcie kartki do stacji SLżP";

            slownikKodowBledowUPOS[0x42] = "brak komunikacji z wyświetlaczem klienta";

            // 0x52 to 0x5C describe rejected commands: wrong order, bad format, unknown command,
            // range errors or checksum mismatch.
            slownikKodowBledowUPOS[0x52] = "ten rozkaz nie może być teraz wykonany, algorytm drukarki fiskalnej nie dopuszcza tego rozkazu, uważając kolejność rozkazów za nieprawidłową";
            slownikKodowBledowUPOS[0x57] = "zły format rozkazu lub parametrów rozkazu";
            slownikKodowBledowUPOS[0x58] = "brak danych sprzętowych";
            slownikKodowBledowUPOS[0x59] = "pamięć fiskalna niesformatowana";
            slownikKodowBledowUPOS[0x5A] = "nieznany rozkaz";
            slownikKodowBledowUPOS[0x5B] = "błąd zakresu";
            slownikKodowBledowUPOS[0x5C] = "rozbieżność pomiędzy danymi a sumą kontrolną podczas inicjacji wykonywanych rozkazów";

            slownikKodowBledowUPOS[0x61] = "wystąpił błąd podczas ustawiania daty i czasu zegara modułu fiskalnego, więc ani czas ani data nie zostały zmienione; powodem błędu mogą być zły format danych lub dane poza dozwolonym zakresem";

            // 0x71 to 0x85 are sale-time errors covering totals, VAT categories, discounts,
            // payment types and invoice amounts.
            slownikKodowBledowUPOS[0x71] = "przepełnienie akumulatora";
            slownikKodowBledowUPOS[0x72] = "wartość transakcji sprzedaży poza dozwolonym zakresem";
            slownikKodowBledowUPOS[0x73] = "nieprawidłowy kod kategorii VAT";
            slownikKodowBledowUPOS[0x74] = "ILOSC x CENA <> WARTOŚĆ TRANSAKCJI";
            slownikKodowBledowUPOS[0x75] = "transakcja sprzedaży zablokowana z powodu niedozwolonej zmiany stawki VAT";
            slownikKodowBledowUPOS[0x76] = "Stawka VAT A nie ma najwyższej wartości";
            slownikKodowBledowUPOS[0x77] = "suma paragonu równa zeru";
            slownikKodowBledowUPOS[0x78] = "suma rabatu do sumy częściowej jest różna od całkowitego rabatu";
            slownikKodowBledowUPOS[0x79] = "kwota rabatu została nieprawidłowo rozdzielona";
            slownikKodowBledowUPOS[0x7a] = "zbyt dużo typów płatności";
            slownikKodowBledowUPOS[0x7b] = "typ płatności nie jest zdefiniowany";
            slownikKodowBledowUPOS[0x7c] = "zła wartość BRUTTO dla faktury";
            slownikKodowBledowUPOS[0x7d] = "zła wartość NETTO dla faktury";
            slownikKodowBledowUPOS[0x7e] = "zła wartość VAT dla faktury";
            slownikKodowBledowUPOS[0x81] = "suma paragonu obliczona przez moduł fiskalny i suma paragonu z aplikacji programowej różnią się od siebie";
            slownikKodowBledowUPOS[0x82] = "błąd formalny w nazwie towaru (paragon) lub towar nie był jeszcze sprzedawany (wydruk listy towarów)";
            slownikKodowBledowUPOS[0x83] = "zbyt dużo linii sprzedaży";
            slownikKodowBledowUPOS[0x84] = "brak papieru w stacji SLIP przed jego wysuwem";
            slownikKodowBledowUPOS[0x85] = "zerowy przelicznik waluty";

            slownikKodowBledowUPOS[0x91] = "komentarz nie jest dozwolony";
            slownikKodowBledowUPOS[0x92] = "niedopuszczalne anulowanie towaru";
            slownikKodowBledowUPOS[0x93] = "aplikacja nie ma dostępu do wyświetlacza";

            //błędy dziennika elektronicznego
            slownikKodowBledowUPOS[0xA0] = "Wymagane zamknięcie doby (dziennik elektroniczny pełny)";
            // 0xA0 to 0xA2 belong to the electronic journal group marked by the comment above.
            slownikKodowBledowUPOS[0xA1] = "Wymagane podłączenie serwera dziennika elektronicznego";
            slownikKodowBledowUPOS[0xA2] = "Pamięć dziennika elektronicznego uszkodzona";

            slownikKodowBledowUPOS[0xa5] = "towar nie był sprzedawany w tej stawce VAT (wydruk listy towarów)";
            slownikKodowBledowUPOS[0xa6] = "pełna baza towarowa";
            slownikKodowBledowUPOS[0xa7] = "uszkodzona baza towarowa";
            slownikKodowBledowUPOS[0xa8] = "Błąd przy weryfikacji dokumentu fiskalnego";
            // 0xb0 and 0xb2 both resolve to the same reserved text, so a caller cannot tell them
            // apart from the returned string alone.
            slownikKodowBledowUPOS[0xb0] = "zarezerwowany";
            slownikKodowBledowUPOS[0xb2] = "zarezerwowany";

            slownikKodowBledowUPOS[0xe1] = "zakończenie predefiniowanego wydruku nie wystąpiło w wielokrotnej linii";
            slownikKodowBledowUPOS[0xe2] = "nie zakończona linia wielokrotna";
            slownikKodowBledowUPOS[0xe3] = "nie przesłano ostatniej linii formatki";
            slownikKodowBledowUPOS[0xe4] = "wystąpił rozkaz zakończenia wydruku predefiniowanego przed ostatnim blokiem";
            slownikKodowBledowUPOS[0xe5] = "wydruk musi rozpocząć się od linii ‘01’";
            slownikKodowBledowUPOS[0xe6] = "zły numer formatki";
            slownikKodowBledowUPOS[0xe7] = "nie otrzymano dosyć linii potrójnego typu";
            slownikKodowBledowUPOS[0xe8] = "brak znacznika końca rozkazu";
            slownikKodowBledowUPOS[0xe9] = "posłana została linia ze złym numerem";
            slownikKodowBledowUPOS[0xea] = "niedopuszczalny numer linii";
            // 0xeb carries the same text as 0xe8, so both codes produce identical messages.
            slownikKodowBledowUPOS[0xeb] = "brak znacznika końca rozkazu";
            slownikKodowBledowUPOS[0xec] = "zbyt dużo wydrukowanych linii na fakturze na stacji dokumentów ‘slip’";
            slownikKodowBledowUPOS[0xed] = "za dużo linii zdefiniowanych w pamięci RAM";
            slownikKodowBledowUPOS[0xee] = "zły podział pól w formatce faktury";
        }

        /// <summary>
        /// The parameter is a byte, so every value from 0 to 255 is a valid argument and null
        /// cannot occur. For example, 0x26 returns "pamięć fiskalna zapełniona", while 0x23 returns
        /// "Nieznany błąd".
        /// </summary>
        public static string ZwrocBladZKodu(byte kodBledu)
        {
            // Checking ContainsKey before reading avoids the KeyNotFoundException that the
            // dictionary indexer throws for a missing key. Any unmapped byte takes the else branch
            // and gets the generic text.
            if (slownikKodowBledowUPOS.ContainsKey(kodBledu))
                return slownikKodowBledowUPOS[kodBledu];
            else
                return "Nieznany błąd";
        }
    }
}
