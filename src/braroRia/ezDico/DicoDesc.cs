using System.Collections.Generic;

namespace braroRia.ezDico
{
    /// <summary>
    /// Table d'entrées du dictionnaire.
    /// </summary>
    public class DicoDesc
    {
        public List<EntryDesc> entries;
    }
}
