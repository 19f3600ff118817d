/*
 * Connection factory whose ZwrocPolaczenie returns null instead of a port, for drivers needing no
 * serial link.
 */
using System;
using System.IO.Ports;

namespace Welvaza.Fiskalizacja.Wspolne.Polaczenia
{
    [Serializable]
    public class FabrykaSztucznegoPolaczenia:AbstrakcyjnaFabrykaPolaczenia
    {
        /// <summary>
        /// Zwraca null
        /// </summary>
        public override SerialPort ZwrocPolaczenie()
        {
            return null;
        }
    }
}
