/*
 * Builds an unopened SafeSerialPort for the named port at 115200 baud, 8 data bits, no parity, one
 * stop bit and no handshake; callers open it.
 */
using braroRia.Lib.Communication.ezSerialPort;
using System.IO.Ports;

namespace braroRia.Lib.Programmation.Bootloader
{
    public class YModemConfig
    {

        public static SafeSerialPort initPort(string CommName)
        {
            SafeSerialPort _Sp;
            _Sp = new SafeSerialPort();

            _Sp.PortName = CommName;
            if (_Sp.IsOpen)
                _Sp.Close();
            _Sp.BaudRate = 115200;
            _Sp.Parity = Parity.None;
            _Sp.StopBits = StopBits.One;
            _Sp.DataBits = 8;
            _Sp.Handshake = Handshake.None;
            
            return _Sp;
        }
    }

}
