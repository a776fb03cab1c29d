/*
 * Streams a firmware binary through a BinaryReader, replacing bytes in a window that starts at
 * SnPos with the contents of SNByteTab. SnPos is a file offset chosen by target type. Read goes
 * through ReadByte one byte at a time, so bulk reads get the same substitution, and InitFormStart
 * rewinds to offset zero for another pass.
 */
using System.IO;

namespace braroRia.Lib.Programmation.Bootloader
{
    public class BinCodeFile
    {
        public BinaryReader Br;
        public string FileName;
        public long fileSize;
        long SnPos;
        public byte[] SNByteTab;
        long startCodeAdrSTM = 0x8004000;
        long startCodeAdrMSP = 0x9C00;

        public BinCodeFile(BinaryReader br, string fileName, int type)
        {
            switch (type)
            {
                // Flash address minus code start gives a file offset: 0x803D7F0 - 0x8004000 =
                // 0x397F0.
                case ((int)(TargetEnum.STM32)): SnPos = 0x803D7F0 - startCodeAdrSTM; break;
                case ((int)(TargetEnum.MSP430)): SnPos = 0x255F0 - startCodeAdrMSP; break;
                case ((int)(TargetEnum.DSPIC33F)): SnPos = 0xFFFFFFFF; break;
            }
            if (fileName == "") { fileName = "void.bin"; }
            FileName = fileName;
            // Counts only the bytes from the reader's current position onward.
            if (br != null) { fileSize = br.BaseStream.Length - br.BaseStream.Position; }
            Br = br;
        }

        public byte ReadByte()
        {
            if (Br == null) { return 0; }
            byte result;
            if ((SNByteTab != null) && (Br.BaseStream.Position >= SnPos) && (Br.BaseStream.Position < (SnPos + SNByteTab.Length)))
            {
                if (Br.BaseStream.Position - SnPos < SNByteTab.Length)
                {
                    // The underlying byte is still read so the stream position advances in step
                    // with the substituted value.
                    result = SNByteTab[Br.BaseStream.Position - SnPos]; Br.ReadByte();
                }
                else { result = Br.ReadByte(); }
            }

            else { result = Br.ReadByte(); }
            return result;
        }
        public int Read(byte[] buffer, int index, int count)
        {
            if (Br == null) { return 0; }
            int cnt;
            // Stops early at end of stream, so the returned count can be less than count.
            for (cnt = 0; (cnt < count) && (Br.BaseStream.Position < Br.BaseStream.Length); cnt++)
            {
                buffer[index] = ReadByte();
                index++;
            }
            return cnt;
        }
        public void InitFormStart()
        {
            if (Br != null && Br.BaseStream != null)
            {
                Br.BaseStream.Position = 0;
            }
        }

        public void Close()
        {
            if (Br != null) { Br.Close(); }
        }
    }
}
