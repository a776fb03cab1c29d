namespace braroRia.Lib.Programmation.Bootloader
{
    /// <summary>
    /// Reasons a YModem transfer can stop early, one per abort cause.
    /// </summary>
    public enum YModemAbortType
    {
        ByReceiver = 0,
        BySender = 1,
        MaxRetry = 2,
        TimeOutSYN = 3,
        TimeOutAck = 4
    }

	/// <summary>
	/// Byte values must stay exactly as listed, since they are sent and matched on the serial link.
	/// </summary>
	public enum ControlChar : byte
	{
		SOH = 0x01 ,
		STX = 0x02 ,
		EOT = 0x04 ,
		ACK = 0x06 ,
		DLE = 0x10 ,
		NAK = 0x15 ,
		CAN = 0x18 ,
		/// <summary>
		/// CRC16 and C share 0x43, so a switch on this enum cannot list both as separate cases.
		/// </summary>
		CRC16 = 0x43 ,  // CRC 16
		C    = 0x43 ,   // CRC 16 "Receive"
	}

    public enum YModemMode
    {
        None = 0,
        Download = 1,
        Upload = 2
    }

    /// <summary>
    /// Finer-grained status kept beside YModemStatus; the numbers from Aborted onward follow the
    /// YModemAbortType order, offset by 8.
    /// </summary>
    public enum YModemStatus_
    {
        Idle = 0,
        InitialiseDownload = 1,
        InitialiseDownloadComplete = 2,
        DataDownload = 3,       /* données */
        DataDownloadComplete = 4,
        ClotureDownload = 5,
        ClotureDownloadComplete = 6,
        FinishedDownload= 7,
          
        AbortedReceiver = 8,
        AbortedSender = 9,
        AbortedMaxRetry = 10,
        AbortedTimeOutSYN = 11,
        AbortedTimeOutAck = 12
    }

	/// <summary>
	/// Coarse transfer state that is passed to YModemStatusChangeEventHandler.
	/// </summary>
	public enum YModemStatus
	{
		Idle=0,
		InitTransfert=1,
		DataTransfert=2,
		ClotureTransfert=3,
		Aborted=4
	}

    // handler d'evenement "StatusChange"
    public delegate void YModemStatusChangeEventHandler(YModem_Manager sender, YModemStatus status);
}
