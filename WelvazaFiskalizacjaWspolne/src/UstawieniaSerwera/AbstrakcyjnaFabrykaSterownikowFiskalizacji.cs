/*
 * Serializable abstract base for fiscal driver factories that build a driver around a given serial
 * port.
 */
using System;
using System.Xml.Serialization;

namespace Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera
{
    /// <summary>
    /// XmlInclude lets settings typed as this base round-trip the dynamic factory subclass through
    /// XmlSerializer.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DynamicznaFabrykaSterownikowFiskalizacji))]
    public abstract class AbstrakcyjnaFabrykaSterownikowFiskalizacji : IFabrykaSterownikowFiskalizacji
    {
        /// <summary>
        /// Pobiera sterownik fiskalny
        /// </summary>
        /// <returns>obiekt sterownika fiskalnego</returns>
        public abstract ISterownikFiskalizacji ZwrocSterownikFiskalizacji(System.IO.Ports.SerialPort port);
    }
}
