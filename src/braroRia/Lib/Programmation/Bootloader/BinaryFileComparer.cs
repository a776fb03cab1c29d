/*
 * Reports whether two files have identical contents, returning false when either is missing, their
 * lengths differ, any byte differs, or opening or reading throws.
 */
using System;
using System.IO;
namespace braroRia.Lib.Programmation.Bootloader
{
    public static class BinaryFileComparer
    {
        public static bool isEquals(string FileName1, string FileName2)
        {
            bool ok = true;
            if (!File.Exists(FileName1)) { return false; }
            if (!File.Exists(FileName2)) { return false; }

            BinaryReader BR1 = null, BR2 = null;
            try
            {
                BR1 = new BinaryReader(File.OpenRead(FileName1));
                BR2 = new BinaryReader(File.OpenRead(FileName2));
                // Unequal lengths make ok false before any byte is compared, so the loop is
                // skipped.
                if (BR1.BaseStream.Length != BR2.BaseStream.Length) { ok = false; }
                while (ok && (BR1.BaseStream.Position < BR1.BaseStream.Length && BR2.BaseStream.Position < BR2.BaseStream.Length))
                {
                    // A mismatch ends the loop on the next condition check.
                    if (BR1.ReadByte() != BR2.ReadByte()) { ok = false; }
                }
            }
            catch (Exception) { ok = false; }
            finally { if (BR1 != null) BR1.Close(); if (BR2 != null) BR2.Close(); }
            return ok;
        }
    }
}
