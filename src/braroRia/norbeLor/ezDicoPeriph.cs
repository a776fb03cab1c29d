/*
 * Byte codes naming the peripheral that a dictionary entry belongs to. Across every Roue code, STM
 * takes even values and MSP odd ones, from e_RoueSTM = 0x00 through the numbered pairs e_RoueSTM_1
 * = 0x06 to e_RoueMSP_7 = 0x13.
 */
namespace braroRia.norbeLor
{
    public enum ezDicoPeriph : byte
    {
        e_RoueSTM    = 0x00,
        e_RoueMSP    = 0x01,
        e_CmdSTM     = 0x02,
        e_CmdMSP     = 0x03,
        e_CmdCAN     = 0x04,
        e_DevTest    = 0x05,
        e_RoueSTM_1  = 0x06,
        e_RoueMSP_1  = 0x07,
        e_RoueSTM_2  = 0x08,
        e_RoueMSP_2  = 0x09,
        e_RoueSTM_3  = 0x0A,
        e_RoueMSP_3  = 0x0B,
        e_RoueSTM_4  = 0x0C,
        e_RoueMSP_4  = 0x0D,
        e_RoueSTM_5  = 0x0E,
        e_RoueMSP_5  = 0x0F,
        e_RoueSTM_6  = 0x10,
        e_RoueMSP_6  = 0x11,
        e_RoueSTM_7  = 0x12,
        e_RoueMSP_7  = 0x13

    }    
}
