/*
 * Abstract base for serializable connection factories that hand a SerialPort to fiscal drivers.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Welvaza.Fiskalizacja.Wspolne.Polaczenia
{
    /// <summary>
    /// XmlInclude lets XmlSerializer read and write the concrete subclasses wherever a member is
    /// typed as this base.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FabrykaPolaczeniaPortuSzeregowego))]
    [XmlInclude(typeof(FabrykaSztucznegoPolaczenia))]
    public abstract class AbstrakcyjnaFabrykaPolaczenia : IFabrykaPolaczenia
    {
        /// <summary>
        /// Pobiera port szeregowy
        /// </summary>
        /// <returns>otwarty obiekt portu szeregowego</returns>
        public abstract SerialPort ZwrocPolaczenie();
    }
}
