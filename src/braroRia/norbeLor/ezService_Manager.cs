/*
 * Byte codes used in service exchanges: flash commands, request and response types, and session
 * frame types.
 */
using braroRia.Lib.Communication;
using braroRia.ezDico;


namespace braroRia.norbeLor
{
    public enum ezFlashCmd : byte
    {
        e_SaveUserParam     = 0x01,
        e_SaveDefaultParam  = 0x02,
        e_RestoreUserParam  = 0x03,
        e_RestoreDefaultParam = 0x04,
        e_EraseUserParam    = 0x05,
        e_EraseDefaultParam = 0x06,
        e_RebootMsp         = 0x07,
    }

    public enum requestType : byte
    {
        getReqType			=	0x01,
        /// <summary>
        /// A response code is its request code with bit 0x40 set, so 0x01 gives 0x41 and 0x02 gives
        /// 0x42; setLostReqType has no response code listed.
        /// </summary>
        getRespType			=	0x41,   // 0x40 OR getReqType
        setReqType			=	0x02,
        setRespType			=	0x42,   // 0x40 OR setReqType
        setLostReqType		=	0x03,
    }
	/// <summary>
	/// Session frame types are numbered consecutively from open at 0x00 to quick at 0x08.
	/// </summary>
	public enum sessionTrameType : byte
	{
		e_SessionMan_Open   = 0x00 ,
		e_SessionMan_Run    = 0x01 ,
		e_SessionMan_Wait   = 0x02 ,
		e_SessionMan_StartSeg = 0x03 ,
		e_SessionMan_Ack    = 0x04 ,
		e_SessionMan_Close  = 0x05 ,
		e_SessionMan_Error  = 0x06 ,
		e_SessionMan_Abort  = 0x07 ,
		e_SessionMan_Quick  = 0x08 ,
	};

}
