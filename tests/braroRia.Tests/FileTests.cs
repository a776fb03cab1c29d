/*
 * Checks three pieces of the loader library apart from any window or port: byte-for-byte file
 * comparison, the code-file reader that overlays a serial number while streaming, and the per-unit
 * parameter sets. The file tests build their inputs in memory and write them into the temp folder
 * through Write. The names are fixed, so each run overwrites the files of the run before.
 */
using System.IO;
using System.Linq;
using App_MajS160Distrib;
using braroRia.ezDico;
using braroRia.Lib.Programmation.Bootloader;
using braroRia.norbeLor;
using Xunit;

namespace braroRia.Tests
{
    public class FileTests
    {
        static string Write(string name, byte[] data)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void BinaryFileComparer_EqualOnlyForSameBytes()
        {
            // Bytes run 0 to 255 and then wrap, so the 3000 bytes repeat that pattern; index 1500,
            // for example, holds 1500 - 1280 = 220.
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            string a = Write("cmp_a.bin", data);
            string same = Write("cmp_same.bin", (byte[])data.Clone());
            string shorter = Write("cmp_short.bin", data.Take(2999).ToArray());
            byte[] changed = (byte[])data.Clone();
            // Flipping the low bit at index 1500 turns 220 into 221. The length stays the same and
            // one byte differs, so isEquals has to compare contents, not only sizes.
            changed[1500] ^= 1;
            string other = Write("cmp_other.bin", changed);

            Assert.True(BinaryFileComparer.isEquals(a, same));
            Assert.False(BinaryFileComparer.isEquals(a, shorter));
            Assert.False(BinaryFileComparer.isEquals(a, other));
            // A path that was never written is expected to compare unequal rather than throw.
            Assert.False(BinaryFileComparer.isEquals(a, Path.Combine(Path.GetTempPath(), "cmp_missing.bin")));
        }

        [Fact]
        public void BinCodeFile_Stm32_ReplacesSnBytesOnly()
        {
            // Each byte is i*7 cut to 8 bits, so neighbouring bytes differ and an overlay at the
            // wrong place would show.
            byte[] data = Enumerable.Range(0, 0x3A000).Select(i => (byte)(i * 7)).ToArray();
            byte[] sn = { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 };
            BinCodeFile bcf = new BinCodeFile(new BinaryReader(new MemoryStream(data)), "code.bin", (int)TargetEnum.STM32);
            bcf.SNByteTab = sn;

            byte[] read = new byte[data.Length];
            int n = 0, got;
            // Reads in 1024-byte chunks at the running offset n until Read returns 0; the total
            // read must equal the input length.
            while ((got = bcf.Read(read, n, 1024)) > 0)
                n += got;

            byte[] expected = (byte[])data.Clone();
            // For the STM32 target, the expected stream is the input with only the eight SN bytes
            // placed at 0x397F0.
            sn.CopyTo(expected, 0x397F0);
            Assert.Equal(data.Length, n);
            Assert.Equal(expected, read);
        }

        [Fact]
        public void SoftwareParameters_BuiltOnceForTheirOwnUnit()
        {
            SoftwareParameters s319 = SoftwareParameters.S_200319;
            SoftwareParameters s967 = SoftwareParameters.S_200967;
            // Assert.Same requires each static property to return one shared instance on every
            // access.
            Assert.Same(s319, SoftwareParameters.S_200319);
            Assert.Same(s967, SoftwareParameters.S_200967);

            foreach (var c in new[] { new { s = s319, p = ezDicoPeriph.e_CmdMSP }, new { s = s967, p = ezDicoPeriph.e_RoueSTM } })
            {
                EntryDesc[] all = new[] { c.s.ED_Serial, c.s.ED_RefSoft, c.s.ED_VersionSoft, c.s.ED_SSVersionSoft, c.s.ED_VersionHard }
                    .Concat(c.s.ProgParameters.entries).Concat(c.s.ConfigParameters.entries).ToArray();
                // Every entry, including all program and configuration entries, must name its own
                // unit's periph: S_200319 goes with e_CmdMSP and S_200967 with e_RoueSTM.
                Assert.All(all, e => Assert.Equal(c.p, e.periph));
                Assert.Equal(EntryType.t_hexChar, c.s.ED_Serial.type);
                Assert.Equal(8, c.s.ED_Serial.size);
            }
        }
    }
}
