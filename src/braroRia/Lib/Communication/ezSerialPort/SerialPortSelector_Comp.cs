namespace braroRia.Lib.Communication.ezSerialPort
{
    /// <summary>
    /// Signature for listeners told when the selected serial port changes; the new port name is
    /// passed as text.
    /// </summary>
    public delegate void OnSelectedPortChangeHandler(SerialPortSelector_Comp sender,string serialPortName);

}
