/*
 * Builds and opens a SerialPort from settings that are kept as XML-serializable,
 * property-grid-editable properties. ZwrocPolaczenie copies the name, baud rate, parity, data
 * bits, stop bits, handshake and timeouts into a new port and opens it. The caller receives the
 * open port and is responsible for closing it.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;
using log4net;
using System.Reflection;
using System.ComponentModel;

namespace Welvaza.Fiskalizacja.Wspolne.Polaczenia
{
    [Serializable]
    public class FabrykaPolaczeniaPortuSzeregowego : AbstrakcyjnaFabrykaPolaczenia
    {
        private string nazwaPortu = "";
        /// <summary>
        /// Defaults give 9600 baud with 8 data bits when the settings do not override them.
        /// </summary>
        private int szybkoscPolaczenia = 9600;
        private int liczbaBitow = 8;
        /// <summary>
        /// Parity, stop bits and handshake stay at their enum zero members unless configured.
        /// </summary>
        private Parity parzystosc;
        private StopBits bityStopu;
        private Handshake kontroler;
        /// <summary>
        /// Timeouts are stored in seconds and scaled to milliseconds in ZwrocPolaczenie.
        /// </summary>
        private int timeoutZapisu = 10;
        private int timeoutOdczytu = 10;

        /// <summary>
        /// Logger is static, so one instance is shared by all factory objects of this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// XmlElement fixes the element name used in the settings file; TypeConverter supplies the
        /// value list shown when editing in a property grid.
        /// </summary>
        [XmlElement("nazwa-portu", IsNullable = false)]
        [DefaultValue(null)]
        [DisplayName("Nazwa portu")]
        [TypeConverter(typeof(SerialPortNameConverter))]
        public string NazwaPortu
        {
            get { return nazwaPortu; }
            set { nazwaPortu = value; }
        }

        [XmlElement("szybkosc-polaczenia")]
        [DefaultValue(null)]        
        [DisplayName("Prędkość połączenia")]
        [TypeConverter(typeof(SerialPortBaudRateConverter))]
        public int SzybkoscPolaczenia
        {
            get { return szybkoscPolaczenia; }
            set { szybkoscPolaczenia = value; }
        }

        [XmlElement("liczba-bitow")]
        [DefaultValue(null)]
        [DisplayName("Liczba bitów znaku")]
        [TypeConverter(typeof(SerialPortDataBitsConverter))]
        public int LiczbaBitow
        {
            get { return liczbaBitow; }
            set { liczbaBitow = value; }
        }

        [XmlElement("parzystosc")]
        [DefaultValue(null)]
        [DisplayName("Bit kontrolny")]
        [TypeConverter(typeof(SerialPortParityConverter))]
        public Parity Parzystosc
        {
            get { return parzystosc; }
            set { parzystosc = value; }
        }

        [XmlElement("bity-stopu")]
        [DefaultValue(null)]
        [DisplayName("Liczba bitów stopu")]
        [TypeConverter(typeof(SerialPortStopBitsConverter))]
        public StopBits BityStopu
        {
            get { return bityStopu; }
            set { bityStopu = value; }
        }

        [XmlElement("kontroler")]
        [DefaultValue(null)]
        [DisplayName("Kontroler portu")]
        [TypeConverter(typeof(SerialPortHandshakeConverter))]
        public Handshake Kontroler
        {
            get { return kontroler; }
            set { kontroler = value; }
        }

        /// <summary>
        /// Seconds, not milliseconds: 10 here becomes a WriteTimeout of 10000 ms.
        /// </summary>
        [XmlElement("timeout-zapisu")]
        [DefaultValue(null)]
        [DisplayName("Czas oczekiwania na zapis [s]")]
        public int TimeoutZapisu
        {
            get { return timeoutZapisu; }
            set { timeoutZapisu = value; }
        }

        [XmlElement("timeout-odczytu")]
        [DefaultValue(null)]
        [DisplayName("Czas oczekiwania na odczyt [s]")]
        public int TimeoutOdczytu
        {
            get { return timeoutOdczytu; }
            set { timeoutOdczytu = value; }
        }

        /// <summary>
        /// Pobiera port szeregowy
        /// </summary>
        /// <returns>otwarty obiekt portu szeregowego</returns>
        public override SerialPort ZwrocPolaczenie()
        {
            log.Info("Tworzenie polaczenia portu szeregowego");
            SerialPort port = null;
            try
            {
                // SerialPort constructor argument order is name, baud rate, parity, data bits,
                // stop bits; handshake and timeouts are set separately before opening.
                port = new SerialPort(nazwaPortu, szybkoscPolaczenia, parzystosc, liczbaBitow, bityStopu);
                port.Handshake = kontroler;
                // Multiply by 1000 because SerialPort timeouts are in milliseconds, e.g. 10 s
                // gives 10000.
                port.ReadTimeout = timeoutOdczytu * 1000;
                port.WriteTimeout = timeoutZapisu * 1000;
                // Open is the last step, so every setting is already applied to the port when it
                // opens.
                port.Open();
                return port;

            }
            catch (Exception ex)
            {
                if (port != null && port.IsOpen)
                {
                    port.Close();                   
                }
                // Bare throw rethrows the original exception with its stack trace intact, so
                // callers see the real port error.
                throw;
            }
        }            
    }
}
