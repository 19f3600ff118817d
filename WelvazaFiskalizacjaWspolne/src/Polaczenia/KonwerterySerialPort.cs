/*
 * Type converters that supply drop-down lists for serial port properties in a property grid. Port
 * names come from an optional provider or from this machine. Baud rate and data bits accept only
 * values from fixed lists. Parity and handshake list every enum value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using Welvaza.Fiskalizacja.KomponentyGraficzne;

namespace Welvaza.Fiskalizacja.Wspolne.Polaczenia
{
    /// <summary>
    /// Nazwy portów do wyboru w edytorze: z UstawieniaEdytorow.DostawcaListyPortowSzeregowych,
    /// a gdy go nie ustawiono - porty tego komputera. Można też wpisać inną nazwę.
    /// </summary>
    public class SerialPortNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The provider's DostepnePortyCOM takes priority over SerialPort.GetPortNames.
            // Exclusivity is not overridden here, so a typed name outside the list is still
            // accepted.
            var dostawca = UstawieniaEdytorow.DostawcaListyPortowSzeregowych;
            return new StandardValuesCollection((dostawca != null ? dostawca.DostepnePortyCOM : SerialPort.GetPortNames()).ToArray());
        }
    }

    /// <summary>
    /// Liczba z listy typowych wartości, bez możliwości wpisania innej.
    /// </summary>
    public abstract class SerialPortListaLiczbConverter : Int32Converter
    {
        /// <summary>
        /// Each derived class returns a new array on each call, so callers cannot change the list
        /// seen by later calls.
        /// </summary>
        protected abstract int[] Wartosci { get; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive values make the grid offer only a drop-down, with no free text entry.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Wartosci);
        }
    }

    public class SerialPortBaudRateConverter : SerialPortListaLiczbConverter
    {
        protected override int[] Wartosci
        {
            // For example, 9600 can be picked but 10000 cannot.
            get { return new[] { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 }; }
        }
    }

    public class SerialPortDataBitsConverter : SerialPortListaLiczbConverter
    {
        protected override int[] Wartosci
        {
            get { return new[] { 5, 6, 7, 8 }; }
        }
    }

    public class SerialPortParityConverter : EnumConverter
    {
        public SerialPortParityConverter() : base(typeof(Parity)) {}
    }

    /// <summary>
    /// StopBits.None nie jest dozwolone przez SerialPort, więc nie ma go na liście.
    /// </summary>
    public class SerialPortStopBitsConverter : EnumConverter
    {
        public SerialPortStopBitsConverter() : base(typeof(StopBits)) {}

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Only the offered list changes here; converting to and from text still uses
            // EnumConverter for StopBits.
            return new StandardValuesCollection(new[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
        }
    }

    public class SerialPortHandshakeConverter : EnumConverter
    {
        public SerialPortHandshakeConverter() : base(typeof(Handshake)) {}
    }
}
