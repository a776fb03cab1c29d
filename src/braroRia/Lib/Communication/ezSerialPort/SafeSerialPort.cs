using System.IO.Ports;

namespace braroRia.Lib.Communication.ezSerialPort
{
    /// <summary>
    /// Port série utilisé par le bootloader et le YModem.
    /// </summary>
    public class SafeSerialPort : SerialPort
    {
    }
}
