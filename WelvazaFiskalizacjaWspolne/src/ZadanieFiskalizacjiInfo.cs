/*
 * Serializable snapshot of one fiscal task: printer name, task id, state and workstation name. The
 * server returns lists of these from PobierzInformacjeOZadaniachFiskalizacji.
 */
using System;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Serializable lets these objects be copied to callers outside the server process.
    /// </summary>
    [Serializable]
    public class ZadanieFiskalizacjiInfo
    {
        private string nazwaDrukarki;

        public string NazwaDrukarki
        {
            get { return nazwaDrukarki; }
            set { nazwaDrukarki = value; }
        }

        private int idZadania;

        public int IdZadania
        {
            get { return idZadania; }
            set { idZadania = value; }
        }


        /// <summary>
        /// Holds a StanFiskalizacjiClass reference, which must itself be serializable for this
        /// object to serialize.
        /// </summary>
        private StanFiskalizacjiClass stanFiskalizacji;


        public StanFiskalizacjiClass StanFiskalizacji
        {
            get { return stanFiskalizacji; }
            set { stanFiskalizacji = value; }
        }


        private string nazwaStanowiska;

        public string NazwaStanowiska
        {
            get { return nazwaStanowiska; }
            set { nazwaStanowiska = value; }
        }

    }
}
