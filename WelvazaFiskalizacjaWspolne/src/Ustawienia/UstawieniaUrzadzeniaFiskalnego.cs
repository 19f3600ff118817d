/*
 * Describes one configured device as a plain settings object that XmlSerializer writes as an
 * urzadzenie entry of sfisk.conf, each property mapped to its own named child element. The two
 * factory properties are typed as abstract classes, so the concrete connection and driver factory
 * objects decide what is stored for the port and the driver.
 */
using System;
using System.Xml.Serialization;
using Welvaza.Fiskalizacja.Wspolne.Polaczenia;
using Welvaza.Fiskalizacja.Wspolne.UstawieniaSerwera;

namespace Welvaza.Fiskalizacja.Serwer.Ustawienia
{
    /// <summary>
    /// Ustawienia jednego urządzenia: nazwa, fabryka połączenia (port) i fabryka sterownika.
    /// </summary>
    [Serializable]
    public class UstawieniaUrzadzeniaFiskalnego
    {
        private string nazwaUrzadzenia;
        /// <summary>
        /// Stored next to FabrykaPolaczenia, but nothing in this class keeps the two in step, so
        /// this name and the factory's own port can differ.
        /// </summary>
        private string nazwaPortuSzeregowego;
        private AbstrakcyjnaFabrykaPolaczenia fabrykaPolaczenia;
        private AbstrakcyjnaFabrykaSterownikowFiskalizacji fabrykaSterownikow;
        private bool czyDomyslna;

        [XmlElement("nazwa-urzadzenia")]
        public string NazwaUrzadzenia
        {
            get { return nazwaUrzadzenia; }
            set { nazwaUrzadzenia = value; }
        }

        [XmlElement("nazwa-portu-szeregowego")]
        public string NazwaPortuSzeregowego
        {
            get { return nazwaPortuSzeregowego; }
            set { nazwaPortuSzeregowego = value; }
        }

        [XmlElement("fabryka-polaczenia")]
        public AbstrakcyjnaFabrykaPolaczenia FabrykaPolaczenia
        {
            get { return fabrykaPolaczenia; }
            set { fabrykaPolaczenia = value; }
        }

        [XmlElement("fabryka-sterownikow")]
        public AbstrakcyjnaFabrykaSterownikowFiskalizacji FabrykaSterownikow
        {
            get { return fabrykaSterownikow; }
            set { fabrykaSterownikow = value; }
        }

        /// <summary>
        /// The wizard tests expect the first saved device to carry true here and every later one
        /// false.
        /// </summary>
        [XmlElement("domyslna")]
        public bool CzyDomyslna
        {
            get { return czyDomyslna; }
            set { czyDomyslna = value; }
        }
    }
}
