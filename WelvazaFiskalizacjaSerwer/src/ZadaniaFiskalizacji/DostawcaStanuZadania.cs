/*
 * Holds the status data each queued task reports: a numeric id, device and station names, current
 * state and finish time. Subclasses write the protected fields directly, and the state stays
 * Oczekuje until a task changes it.
 */
using System;
using Welvaza.Fiskalizacja.Wspolne;
using Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji;
using log4net;

namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    public abstract class DostawcaStanuZadania : IDostawcaStanuZadaniaFiskalizacji
    {
        /// <summary>
        /// Shared by all instances; each constructor call takes its current value and then
        /// increments it, so the first task created gets id 0 and the next gets 1.
        /// </summary>
        private static int idNastepnegoZadania;
        private readonly int idZadania;
        protected string nazwaUrzadzenia;
        protected string nazwaStanowiska;
        protected DateTime? czasZakonczenia;

        public int IdZadania { get { return idZadania; } }

        public DostawcaStanuZadania()
            : this(null, null)
        {
        }
        /// <summary>
        /// Field initialisers run before the constructor body, so every new task begins in
        /// Oczekuje.
        /// </summary>
        protected StanFiskalizacjiClass stanFiskalizacji = StanFiskalizacjiClass.Oczekuje;

        public DostawcaStanuZadania(string nazwaUrzadzenia, string nazwaStanowiska)
        {
            this.idZadania = idNastepnegoZadania++;
            this.nazwaStanowiska = nazwaStanowiska;
            this.nazwaUrzadzenia = nazwaUrzadzenia;
        }

        /// <summary>
        /// Virtual; subclasses that write the stanFiskalizacji field directly bypass any override
        /// of this setter.
        /// </summary>
        public virtual StanFiskalizacjiClass StanFiskalizacji
        {
            get
            {
                return stanFiskalizacji;
            }
            set
            {
                stanFiskalizacji = value;
            }
        }

        public string NazwaUrzadzenia
        {
            get { return this.nazwaUrzadzenia; }
        }

        public string NazwaStanowiska
        {
            get { return this.nazwaStanowiska; }
        }

        public DateTime? CzasZakonczenia
        {
            get { return czasZakonczenia; }
            set { czasZakonczenia = value; }
        }
    }
}
