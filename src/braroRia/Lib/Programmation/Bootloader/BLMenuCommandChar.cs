/*
 * Bootloader menu commands, each stored as the ASCII code of the character that selects it, so it
 * can be sent as a single byte.
 */
namespace braroRia.Lib.Programmation.Bootloader
{
	public enum BLMenuCommandChar : byte
	{
        menu = 0x4D,            // 'M'
        DownloadFile = 0x31,    // '1'
        UploadFile = 0x32,      // '2'
        JumpToAppli = 0x33,     // '3'
        ParamDownloadFile = 0x35, // '5'
        ParamUploadFile = 0x36, // '6'
        VersionBL = 0x73,       // 's'
		VersionBoard = 0x76,    // 'v'
	}
}
