// événements personnalisés pour la lecture et l'écriture du port série
//
namespace braroRia.Lib.Communication.ezSerialPort
{
    /// <summary>
    /// Raised once for each byte read, while a write reports the buffer slice as offset and count.
    /// </summary>
    public delegate void readEventHandler(object sender, byte readData);
    public delegate void writeEventHandler(object sender, byte[] buffer, int offset, int count);
}
