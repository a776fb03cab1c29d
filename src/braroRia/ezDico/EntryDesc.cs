using braroRia.norbeLor;

namespace braroRia.ezDico
{
    /// <summary>
    /// Description d'une entrée du dictionnaire d'une unité.
    /// </summary>
    public class EntryDesc
    {
        public ezDicoPeriph periph;
        public ushort group;
        public byte index;
        public byte size;
        public EntryType type;
        public byte count;

        public EntryDesc(ezDicoPeriph periph, ushort group, byte index, byte size, EntryType type, byte count)
        {
            this.periph = periph;
            this.group = group;
            this.index = index;
            this.size = size;
            this.type = type;
            this.count = count;
        }
    }
}
