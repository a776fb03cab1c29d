/*
 * Codes for the value type of a dictionary entry, numbered consecutively from 0x00 to 0x0C so each
 * fits in one byte.
 */
using System.Windows.Forms;

namespace braroRia.ezDico
{
    public enum EntryType : byte
    {
        t_bool = 0x00,
        t_char = 0x01,
        t_u8 = 0x02,
        t_s8 = 0x03,
        t_u16 = 0x04,
        t_s16 = 0x05,
        t_u32 = 0x06,
        t_s32 = 0x07,
        t_float = 0x08,
        t_string = 0x09,
        t_hexChar = 0x0A,
        t_byteTab = 0x0B,
        t_mem = 0x0C
    }

}
