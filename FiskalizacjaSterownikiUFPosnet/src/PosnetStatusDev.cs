using System;

namespace Fiskalizacja.SterownikiUF.Posnet
{
    /// <summary>
    /// klasa określąjaca status urządzenia.
    /// </summary>
    public class PosnetStatusDev
    {
        /// <summary>
        /// Status urzadzenia
        /// </summary>
        private StatusUrzadzeniaEnum statusUrzadzenia;
        /// <summary>
        /// Informacja o tym czy drukarka jest podlaczona do ladowarki.
        /// </summary>
        private bool podlaczonaLadowarka;
        /// <summary>
        /// informacja o tym czy kolejka rozkazow drukarki jest pusta.
        /// </summary>
        private bool kolejkaRozkazowPusta;

        /// <summary>
        /// konstruktor wstawiający wartości dla poszczególnych pól.
        /// </summary>
        /// <param name="status">status urządzenia podany w postaci liczby.</param>
        /// <param name="ladowarka">informacja czy ladowarka jest podłączona do urządzenia.</param>
        /// <param name="kolejkaPusta">informacja czy kolejka rozkazów urządzenia jest pusta.</param>
        public PosnetStatusDev(int status, bool ladowarka, bool kolejkaPusta)
        {
            // The cast never checks the value: a number with no matching enum member is stored as
            // is, so CzyUrzadzenieGotowe returns false and OpisStatusu returns an empty string for
            // it.
            this.statusUrzadzenia = (StatusUrzadzeniaEnum)status;
            this.podlaczonaLadowarka = ladowarka;
            this.kolejkaRozkazowPusta = kolejkaPusta;
        }

        /// <summary>
        /// Status urzadzenia
        /// </summary>
        public StatusUrzadzeniaEnum StatusUrzadzenia
        {
            get
            {
                return statusUrzadzenia;
            }
            set
            {
                this.statusUrzadzenia = value;
            }
        }
        /// <summary>
        /// Informacja o tym czy drukarka jest podlaczona do ladowarki.
        /// </summary>
        public bool CzyLadowarkaPodlaczona
        {
            get
            {
                return podlaczonaLadowarka;
            }
            set
            {
                this.podlaczonaLadowarka = value;
            }
        }
        /// <summary>
        /// informacja o tym czy kolejka rozkazow drukarki jest pusta.
        /// </summary>
        public bool CzyKolejkaRozkazowPusta
        {
            get
            {
                return kolejkaRozkazowPusta;
            }
            set
            {
                this.kolejkaRozkazowPusta = value;
            }
        }

        /// <summary>
        /// Czy urządzenie jest gotowe
        /// </summary>
        public bool CzyUrzadzenieGotowe
        {
            get 
            {
                // Only Gotowosc counts as ready; every other status, including unknown numbers,
                // means not ready.
                if (statusUrzadzenia == StatusUrzadzeniaEnum.Gotowosc) return true;
                return false;
            }

        }

        /// <summary>
        /// Polish message for the current device status, shown to the user.
        /// </summary>
        public string OpisStatusu
        {
            get
            {
                // Starts empty so any status without a case below yields an empty string, never
                // null.
                string opis = String.Empty;
                // There is no default branch; a status not listed here returns the empty string
                // set above.
                switch (statusUrzadzenia)
                {
                    case StatusUrzadzeniaEnum.Gotowosc:
                        opis = "Gotowość";
                        break;
                    case StatusUrzadzeniaEnum.OczekiwanieNaKlawisz:
                        opis = "Drukarka oczekuje na naciśnięcie klawisza.";
                        break;
                    case StatusUrzadzeniaEnum.OczekiwanieNaReakcjeUzytkownika:
                        opis = "Drukarka oczekuje na reakcję użytkownika.";
                        break;
                    case StatusUrzadzeniaEnum.WMenu:
                        opis = "Otwarte menu drukarki, należy opuścić menu w celu dalszej pracy.";
                        break;

                } return opis;
            }
        
        }

    }
}
