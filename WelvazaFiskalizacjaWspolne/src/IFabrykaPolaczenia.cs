/*
 * Contract for an object that produces the serial port used to reach a device.
 */
using System.IO.Ports;

namespace Welvaza.Fiskalizacja.Wspolne
{
    public interface IFabrykaPolaczenia
    {
        SerialPort ZwrocPolaczenie();
    }
}
