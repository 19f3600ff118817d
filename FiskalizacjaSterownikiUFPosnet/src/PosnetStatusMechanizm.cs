/*
 * Holds a printer mechanism status code that arrives as an integer and exposes it as a
 * StatusMechanizmuEnum value, an error flag and a Polish description for display. The constructor
 * stores the cast code, and both derived properties read that same single field on every access,
 * so nothing is cached. Assigning StatusMechanizmu later therefore changes BladMechanizmu and
 * StatusMechanizmuOpis at once.
 */
namespace Fiskalizacja.SterownikiUF.Posnet
{ 
    /// <summary>
    /// Status mechanizmu.
    /// </summary>
    public class PosnetStatusMechanizm
    {
        /// <summary>
        /// Status mechanizmu.
        /// </summary>
        private StatusMechanizmuEnum status;

        /// <summary>
        /// konstruktor wstawiający wartości dla poszczególnych pól.
        /// </summary>
        /// <param name="statusInt">status mechanizmu drukarki</param>
        public PosnetStatusMechanizm(int statusInt)
        {
            // The cast performs no range check, so a number without a named enum member is stored
            // unchanged rather than rejected.
            this.status = (StatusMechanizmuEnum)statusInt;
        }

        /// <summary>
        /// Status mechanizmu.
        /// </summary>
        public StatusMechanizmuEnum StatusMechanizmu
        {
            get
            {
                return status;
            }
            // Any value, named or not, may be assigned here; the derived properties pick it up on
            // their next read.
            set
            {
                this.status = value;
            }
        }
        /// <summary>
        /// true jeśli mechanizm jest w stanie błędu.
        /// </summary>
        public bool BladMechanizmu
        {
            get
            {
                // Any value other than BrakBledu, known or not, counts as an error. For example 0
                // gives false and 5 gives true.
                if (this.status != StatusMechanizmuEnum.BrakBledu) return true;
                return false;
            }
        }

        /// <summary>
        /// Opis mechanizmu.
        /// </summary>
        public string StatusMechanizmuOpis
        {
            get
            {
                string opis = string.Empty;
                // Only the listed error states produce text. BrakBledu and codes without a named
                // member fall through with opis still empty. An unlisted code therefore gives
                // BladMechanizmu true alongside an empty description.
                switch (this.status)
                {
                    case StatusMechanizmuEnum.PodniesionaDzwignia:
                        opis = "Dźwignia mechanizmu podającego jest podniesiona.";
                        break;
                    case StatusMechanizmuEnum.BrakDostepuDoMechanizmu:
                        opis = "Brak dostępu do mechanizmu.";
                        break;
                    case StatusMechanizmuEnum.PodniesionaPokrywa:
                        opis = "Pokrywa mechanizmu jest podniesiona.";
                        break;
                    case StatusMechanizmuEnum.BrakPapieruKopia:
                        opis = "Koniec papieru kopii.";
                        break;
                    case StatusMechanizmuEnum.BrakPapieruOryginal:
                        opis = "Brak papieru oryginału.";
                        break;
                    case StatusMechanizmuEnum.NieodpowiedniaTemperaturaZasilanie:
                        opis = "Zbyt wysoka temperatura otoczenia lub nieodpowiednie napięcie zasilania.";
                        break;
                    case StatusMechanizmuEnum.ChwilowyZanikZasilania:
                        opis = "Nastąpił chwilowy zanik zasilania.";
                        break;
                    case StatusMechanizmuEnum.BladObcinacza:
                        opis = "Błąd w pracy obcinacza.";
                        break;
                    case StatusMechanizmuEnum.BladZasilacza:
                        opis = "Błąd zasilania.";
                        break;
                    case StatusMechanizmuEnum.PodniesionaPokrywaPrzyObcinaniu:
                        opis = "Podniesiona pokrywa mechanizmu przy obcinaniu.";
                        break;
                    
                }
                // Returns string.Empty, never null, when no case matched, so callers can test the
                // length directly.
                return opis;

            }
        }
    }

}
