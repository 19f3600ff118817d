/*
 * Carries errors from the Elzab printer driver as a FiskalizacjaException, optionally with the
 * ElzabStatus read at the time of the error. An integer error code is turned into message text by
 * the private static lookup, and that text is then passed to the message constructor. The status
 * is set only by the message-plus-status constructor. ToString appends the status below a
 * separator line.
 */
using Welvaza.Fiskalizacja.Wspolne.Wyjatki;

namespace Welvaza.Fiskalizacja.SterownikiUF.Elzab
{
    public class ElzabException : FiskalizacjaException
    {
        /// <summary>
        /// Holds null unless the message-plus-status constructor was used, and is never changed
        /// after construction.
        /// </summary>
        private readonly ElzabStatus status;

        public ElzabStatus Status
        {
            get { return status; }
        }

        public ElzabException()
        {
        }

        public ElzabException(string message) : base(message)
        {
        }

        public ElzabException(string message, System.Exception innerException): base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that only forwards to the base, so status stays null.
        /// </summary>
        protected ElzabException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        
        /// <summary>
        /// The message must be computed statically because it has to exist before the chained
        /// constructor runs. Status stays null with this constructor.
        /// </summary>
        public ElzabException(int kodBledu) : this(ZwrocKomunikatDlaBledu(kodBledu))
        {
        }

        /// <summary>
        /// Chains to the message constructor first, then stores the status, so Message and Status
        /// are both available to callers.
        /// </summary>
        public ElzabException(string message, ElzabStatus status):this(message)
        {
            this.status = status;
        }

        #region komunikaty błędów
        /// <summary>
        /// Looks up the message for a printer error code with a switch over the listed codes. Any
        /// code without a case, for example 56, 0 or a negative value, keeps the initial default
        /// text, so the result is never null.
        /// </summary>
        private static string ZwrocKomunikatDlaBledu(int kod)
        {
            string komunikat = "Nieznany błąd";
            switch (kod)
            {
                case 49:
                    komunikat = "odebranie znaku różnego od Esc w momencie oczekiwania na sekwencję Esc,XXH lub sekwencja\r\nEsc,XXH 'nieznana' w paragonie lub niewłaściwa w danym momencie";
                    break;
                case 50:
                    komunikat = "nieprawidłowa wartość rabatu (mniejsza od 1 lub większa od 99)";
                    break;
                case 51:
                    komunikat = "nieprawidłowa kolejność sekwencji 'paragonowych' lub powtórzenie paragonowych sekwencji\r\n                jednokrotnych";
                    break;
                case 52:
                    komunikat = "przekroczona maksymalna długość paragonu";
                    break;
                case 53:
                    komunikat = "przekroczona maksymalna liczba linii drukowanych za pomocą sekwencji Esc,09H";
                    break;
                case 54:
                    komunikat = "przekroczony maksymalny czas wystawiania paragonu";
                    break;
                case 55:
                    komunikat = "niezgodność sumy do zapłaty przesłanej z komputera z wyliczoną przez drukarkę";
                    break;
                case 65:
                    komunikat = "znak niedrukowalny w nazwie paragonu (o kodzie mniejszym od 20H)";
                    break;
                case 66:
                    komunikat = "mniej niż 5 znaków znaczących w nazwie towaru ";
                    break;
                case 67:
                    komunikat = "nastąpiło zablokowanie towaru (zmiana stawki na mniejszą a następnie próba powrotu na\r\n                większą)";
                    break;
                case 68:
                    komunikat = "brak miejsca na zapis towaru w bazie sum";
                    break;
                case 69:
                    komunikat = "brak miejsca na zapis towaru w bazie nazw";
                    break;
                case 70:
                    komunikat = "przekroczona maksymalna ilość towaru (6 cyfr znaczących)";
                    break;
                case 71:
                    komunikat = "przekroczona maksymalna cena towaru (większa od 9999999,99)";
                    break;
                case 72:
                    komunikat = "sekwencja Esc,ST nie wystąpiła w oczekiwanym miejscu";
                    break;
                case 73:
                    komunikat = "stawka podatku w sekwencji Esc,ST nie w zakresie od A do G lub użyta stawka nie zdefiniowana";
                    break;
                case 74:
                    komunikat = "ujemne saldo z towaru dla którego realizowana jest pozycja korekcyjna";
                    break;
                case 75:
                    komunikat = "wartość pozycji (iloczyn ilości towaru i ceny) niezgodna z przesłaną z komputera lub przekracza\r\n                maksymalną wartość";
                    break;
                case 82:
                    komunikat = "zerowa wartość pozycji";
                    break;
                case 83:
                    komunikat = "Przekroczona maksymalna kwota na paragon (9999999,99 zł)";
                    break;
                case 84:
                    komunikat = "zerowa wartość sumy paragonu";
                    break;
                case 85:
                    komunikat = "Kwota z narzutem przekracza maksymalną";
                    break;
                case 87:
                    komunikat = "Rabat / narzut nie po pozycji sprzedaży";
                    break;
                case 88:
                    komunikat = "Timeout odbierania danych z komputera";
                    break;
                case 89:
                    komunikat = "Błędne dane w płatności walutowej";
                    break;
            }
            return komunikat;
        }
#endregion

        /// <summary>
        /// Adds the status after the base text and a dashed separator. String.Format turns a null
        /// status into an empty string, so an exception built without a status ends with "Status =
        /// ".
        /// </summary>
        public override string ToString()
        {
            var result = base.ToString();
            return string.Format("{0}\n------------\nStatus = {1}", result, status);
        }
    }
}
