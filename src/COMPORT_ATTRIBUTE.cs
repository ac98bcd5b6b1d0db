/*
 * Holds one set of serial-line settings: speed, data bits, stop bits, parity.
 */
using System.IO.Ports;

namespace RaUsbUpdate
{
    struct COMPORT_ATTRIBUTE
    {
        public int baudrate;
        public int data_bit;
        public StopBits stop_bit;
        public Parity parity_check_bit;
    }
}
