/*
 * Builds exceptions for the thermal device driver on top of the shared FiskalizacjaException.
 * Besides the usual message and inner-exception constructors, it offers one that takes a numeric
 * error code. A private lookup switch turns that code into a fixed Polish description before the
 * text is passed on as the message. Codes the switch does not list still produce an exception,
 * with a generic message that carries the number, so the code constructor does not reject any
 * integer. The type holds no state of its own, and the message string is all it carries.
 */
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;
using System;
using System.Runtime.Serialization;

namespace Welvaza.Fiskalizacja.SterownikiUF.Thermal
{
    /// <summary>
    /// Marked serializable together with the protected (SerializationInfo, StreamingContext)
    /// constructor below, so the exception can be rebuilt after being serialized. No fields are
    /// added here, so nothing beyond the base data has to be saved or restored.
    /// </summary>
    [Serializable]
    public class ThermalException : FiskalizacjaException
    {
        /// <summary>
        /// These four constructors only forward to the base class, keeping the standard exception
        /// constructor set available to callers that already have their own text or inner
        /// exception.
        /// </summary>
        public ThermalException() : base() { }
        public ThermalException(String message) : base(message) { }
        public ThermalException(String message, Exception innerException) : base(message, innerException) { }
        protected ThermalException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Chains to the string constructor, so the numeric code itself is not kept in any field
        /// and only the translated text survives in Message. For example, new ThermalException(8)
        /// ends up with the message about non-zero totalizers, and a caller that needs the number
        /// back must keep it separately.
        /// </summary>
        public ThermalException(int kodBledu) : this(ZwrocKomunikatDlaBledu(kodBledu)) { }

        /// <summary>
        /// Static and dependent only on its argument, which is what allows it to be called inside
        /// the constructor initializer, before any instance or base state exists.
        /// </summary>
        private static string ZwrocKomunikatDlaBledu(int numerBledu)
        {
            // The listed codes are not contiguous. Values such as 10, 14, 15, 24 or 52 to 81 have
            // no case of their own and fall through to default, as do zero, every negative number
            // and everything above 255.
            switch (numerBledu)
            {
                case 1: return "Nie zainicjalizowany zegar RTC";
                case 2: return "Błąd bajtu kontrolnego";
                case 3: return "Zła ilość parametrów";
                case 4: return "Błąd danych";
                case 5: return "Błąd wykonania (zapisu) do zegara RTC lub błąd odczytu zegara RTC";
                case 6: return "Błąd odczytu totalizerów, błąd operacji z pamięcią fiskalną";
                // Some messages are built from several literals joined with +, and a few of them,
                // such as 9, 12, 20, 26 and 91, pack more than one description into one string,
                // separated by a hyphen.
                case 7: return "Data wcześniejsza od daty ostatniego zapisu w pamięci fiskalnej" +
                                    "(wykonanie raportu dobowego lub programowanie stawek PTU niemożliwe !)";
                case 8: return "Błąd operacji - niezerowe totalizery !";
                case 9: return "Błąd operacji I/O (np. nie usunięta zwora serwisowa)" +
                                "-Błąd operacji I/O (nie przesłana baza towarowa z aplikacji)";
                case 11: return "Błąd programowania stawek PTU (zła liczba stawek, lub niepoprawne" +
                                "wartości stawek).";
                // The case label here sits on its own line only because the message is long; its
                // behaviour is the same as the one-line cases, returning a single constant string.
                case 12:
                    return "Błędny nagłówek, zbyt długi lub pusty (zawiera np. same spacje)." +
                        "-Brak nagłówka przy programowaniu stawek PTU";
                case 13: return "Próba fiskalizacji urządzenia w trybie fiskalnym";
                case 16: return "Błędna nazwa (pusta lub za długa)";
                case 17: return "Błędne oznaczenie ilości (puste lub za długie)";
                case 18: return "Błędne oznaczenie stawki PTU (lub brak), próba sprzedaży" +
                                "w stawce nieaktywnej lub próba sprzedaży towaru zablokowanego";
                case 19: return "Błąd wartości CENA (syntaktyka, zakres, brak lub zakończenie " +
                                "transakcji zrabatem/ narzutem przekraczającym sprzedaż minimalną/ " +
                                "maksymalną)";
                case 20:
                    return "Błąd wartości BRUTTO lub RABAT (syntaktyka, zakres lub brak)," +
                        "-Błąd niespełnienia warunku ilość x cena = brutto" +
                        "-Przy rabacie kwotowym uwzględnienie rabatu nie może prowadzić do ujemnego" +
                        "wyniku, niespełnienie powyższego daje błąd #20100";
                case 21: return "Sekwencja odebrana przez drukarkę przy wyłączonym trybie transakcji,";
                case 22:
                    return "Błąd operacji STORNO (np. próba wykonania jej w trybie 'blokowym' OFFLINE," +
                        "lub w wyniku wykonania tej operacji suma w danej grupie podatkowej" +
                        "wychodzi ujemna) lub błąd operacji z rabatem np. wartość towaru po" +
                        "uwzględnieniu rabatu wychodzi ujemna. Występuje również przy storno" +
                        "opakowania";
                case 23: return "zakończenie transakcji bez sprzedaży";
                case 25:
                    return "Błędny kod terminala/ kasjera (zła długość lub format) lub błędna treść" +
                        "dodatkowych linii";
                case 26:
                    return "Błąd kwoty 'WPŁATA' (syntaktyka; jeżeli różnica WPŁATA-TOTAL <0 to napisy" +
                        "'gotówka', 'reszta' nie będą drukowane !), 'PRZYJĘCIE' przesłana w" +
                        "LBTRXEND nie jest zgodna z sumą wartości otrzymanych w sekwencjach" +
                        "LBDSPDEP-Błąd pola kwota_PLN w obsłudze form płatności";
                case 27: return "Błędna suma całkowita TOTAL lub błędna kwota RABAT";
                case 28: return "Przepełnienie totalizera (max. 99 999 999,99 dla jednej grupy" +
                                "podatkowej)";
                case 29:
                    return "Żądanie zakończenia (pozytywnego !) trybu transakcji, w momencie kiedy" +
                        "nie został on jeszcze włączony";
                case 30: return "Błąd kwoty WPŁATA (syntaktyka)";
                case 31: return "Nadmiar dodawania (przekroczenie zakresu gotówki w kasie)";
                case 32: return "Wartość po odjęciu staje się ujemna (przyjmuje się wówczas stan zerowy" +
                                "kasy !)";
                case 33: return "Błąd napisu <zmiana> lub <kasjer> lub <numer> lub <kaucja> (np. za długi" +
                                "lub zawierający błędne znaki)";
                case 34: return "Błąd jednej z kwot lub pozostałych napisów";
                case 35: return "Zerowy stan totalizerów";
                case 36: return "Już istnieje zapis o tej dacie";
                case 37: return "Operacja przerwana z klawiatury (przed rozpoczęciem drukowania)";
                case 38: return "Błąd nazwy";
                case 39: return "Błąd oznaczenia PTU";
                case 40: return "Brak nagłówka w pamięci RAM-" +
                                "Ten błąd pojawia się także w przypadku wystąpienia błędu blokującego tryb" +
                                "fiskalny";
                case 41: return "Błąd napisu <numer_kasy> (za długi lub zawierający błędne znaki)";
                case 42: return "Błąd napisu <numer_kasjera>";
                case 43: return "Błąd napisu <numer_par>";
                case 44: return "Błąd napisu <kontrahent>";
                case 45: return "Błąd napisu <terminal>";
                case 46: return "Błąd napisu <nazwa_karty>";
                case 47: return "Błąd napisu <numer_karty>";
                case 48: return "Błąd napisu <data_m>101";
                case 49: return "Błąd napisu <data_r>";
                case 50: return "Błąd napisu <kod_autoryz>";
                case 51: return "Błąd wartości <kwota>";
                case 82:
                    return "Przekroczona liczba programowania kodów autoryzacyjnych " +
                        "przez RS-Niedozwolony rozkaz w bieżącym stanie urządzenia";
                case 83: return "Zła wartość kaucji przesłanej w $z";
                case 84: return "Przekroczona liczba wysłanych napisów na wyświetlacz";
                case 90: return "Operacja tylko z kaucjami - nie można wysłać towarów";
                case 91:
                    return "Była wysłana forma płatności - nie można wysłać towarów" +
                        "-Błąd w zakończeniu transakcji związany z formami płatności";
                case 92: return "Przepełnienie bazy towarowej";
                case 93: return "Błąd anulowania formy płatności";
                case 94: return "Przekroczenie maksymalnej kwoty sprzedaży";
                case 95: return "Próba ponownego rozpoczęcia transakcji (drukarka w trybie transakcji)";
                case 96: return "Przekroczony limit czasu na wydruk paragonu (20 minut)";
                case 97: return "Blokada sprzedaży z powodu słabego akumulatora";
                case 98: return "Blokada sprzedaży z powodu założonej zwory serwisowej";
                case 141: return "Błąd stawki PTU";
                case 255: return "Nierozpoznana komenda";
                // Fallback for any code without a case. It embeds the number in the text, so 10
                // gives "Nieznany błąd: 10" and -3 gives "Nieznany błąd: -3", and the caller can
                // still see which value was passed even though no description exists for it.
                default:
                    return $"Nieznany błąd: {numerBledu}";               
            }        
        }
    }
}
