/*
 * Holds, for two device software variants, fixed tables of EntryDesc descriptors that name the
 * dictionary entries to read from a device. Each static property, S_200319 and S_200967, builds
 * its SoftwareParameters on first access. The build fills the five single-value ED_ fields and the
 * two lists ProgParameters and ConfigParameters, and later calls return that same instance. Every
 * S_200319 descriptor targets ezDicoPeriph.e_CmdMSP, and every S_200967 descriptor targets
 * e_RoueSTM. The class does no communication itself; it only describes entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using braroRia;
using braroRia.Lib;
using braroRia.norbeLor;
using braroRia.ezDico;

namespace App_MajS160Distrib
{
    /// <summary>
    /// One instance per software variant, filled only by the static getters below; the public
    /// constructor leaves every ED_ field null and both list holders unset.
    /// </summary>
    public class SoftwareParameters
    {

        /// <summary>
        /// Both backing fields stay null until their property is first read.
        /// </summary>
        private DicoDesc _progParameters;
        private DicoDesc _configParameters;

        public DicoDesc ProgParameters
        {
            // Creates an empty DicoDesc on first read, so the getters can write
            // ProgParameters.entries straight away without a null check; after a null is assigned
            // through the setter, the next read creates a fresh empty one.
            get { if (_progParameters == null)   _progParameters = new DicoDesc();  return _progParameters; }
            set { _progParameters= value; }
        }
        public DicoDesc ConfigParameters
        {
            // Same lazy creation as ProgParameters; each property creates its own DicoDesc
            // instance.
            get { if (_configParameters == null) _configParameters = new DicoDesc(); return _configParameters; }
            set { _configParameters = value; }
        }

		/// <summary>
		/// Single descriptors for the serial and the version values, set only by the static
		/// getters; on an instance made with the public constructor they stay null.
		/// </summary>
		public EntryDesc ED_Serial    ;
		public EntryDesc ED_RefSoft   ;
		public EntryDesc ED_VersionSoft  ;
		public EntryDesc ED_SSVersionSoft;
		public EntryDesc ED_VersionHard  ;

        public SoftwareParameters()
        {
        }

        /// <summary>
        /// Cache for S_200319. It is public, so code outside the class can assign it; the getter
        /// rebuilds the tables only when it finds null.
        /// </summary>
        public static SoftwareParameters _s_200319;
        /// <summary>
        /// Cache for S_200967; unlike its sibling it is private, so only the getter fills it.
        /// </summary>
        static SoftwareParameters _s_200967;

		public static SoftwareParameters S_200319
		{
			get
			{
				// The null check makes the build run once: the first access constructs and fills
				// the instance, and later accesses return it as is, so any change a caller makes
				// to its lists is seen by every later caller.
				if(_s_200319==null)
				{
					_s_200319 = new SoftwareParameters();
					// For this variant the serial is a t_hexChar descriptor with second argument
					// 0x0005, while the four reference and version values are t_u16 descriptors
					// with second argument 0x0008.
					_s_200319.ED_Serial      = new EntryDesc( ezDicoPeriph.e_CmdMSP, 0x0005, 0x05 ,0x08, EntryType.t_hexChar  ,0x08);
					_s_200319.ED_RefSoft     = new EntryDesc( ezDicoPeriph.e_CmdMSP, 0x0008, 0x15 ,0x02, EntryType.t_u16  ,0x01);
					_s_200319.ED_VersionSoft = new EntryDesc( ezDicoPeriph.e_CmdMSP, 0x0008, 0x0C ,0x02, EntryType.t_u16  ,0x01);
					_s_200319.ED_SSVersionSoft = new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x18, 0x02, EntryType.t_u16, 0x01);
					_s_200319.ED_VersionHard = new EntryDesc( ezDicoPeriph.e_CmdMSP, 0x0008, 0x0D ,0x02, EntryType.t_u16  ,0x01);

					// ProgParameters gets two descriptors, a t_u8 and a t_bool. The
					// ConfigParameters list that follows has 30 descriptors, ordered by second
					// argument (0x0001, 0x0005, 0x0008, 0x00FE) and then by third. The t_u8
					// ProgParameters descriptor (0x0008, 0x02) also appears in ConfigParameters.
					_s_200319.ProgParameters.entries = new List<EntryDesc>( 
																    new  EntryDesc[] {
																	new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x02, 0x01, EntryType.t_u8, 0x01)
																	, new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x16, 0x01, EntryType.t_bool, 0x01)
																	  });

					// Table pour la lecture des Paramètres roue :
					_s_200319.ConfigParameters.entries = new List<EntryDesc>
					(
						new  EntryDesc[] {
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x07, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x08, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x0C, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x0D, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x11, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x12, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x16, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0001, 0x17, 0x0A, EntryType.t_s16, 0x05),

				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0005, 0x02, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0005, 0x64, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0005, 0x67, 0x08, EntryType.t_hexChar, 0x08),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0005, 0x69, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0005, 0x6C, 0x08, EntryType.t_hexChar, 0x08),

				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x02, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x04, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x05, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x07, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x0A, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x0F, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x10, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x11, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x12, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x14, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x19, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x1D, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x1E, 0x02, EntryType.t_s16, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x1F, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x0008, 0x20, 0x01, EntryType.t_bool, 0x01),

				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x00FE, 0x14, 0x08, EntryType.t_byteTab, 0x01),
				new EntryDesc(ezDicoPeriph.e_CmdMSP, 0x00FE, 0x15, 0x08, EntryType.t_byteTab, 0x01)
							}
					);

		}
		// The return sits outside the null check, so every call after the first skips the whole
		// build.
		return _s_200319;
				}
		}


		/// <summary>
		/// Same lazy pattern as S_200319, but every descriptor targets e_RoueSTM and the argument
		/// values differ, so each variant has its own tables.
		/// </summary>
		public static SoftwareParameters S_200967
		{
			get
			{
				if(_s_200967==null)
				{
					_s_200967 = new SoftwareParameters();
					// Here all five ED_ descriptors use second argument 0x0005, whereas in
					// S_200319 only the serial does.
					_s_200967.ED_Serial        = new EntryDesc (ezDicoPeriph.e_RoueSTM, 0x0005, 0x08 ,0x08, EntryType.t_hexChar ,0x08);
					_s_200967.ED_RefSoft       = new EntryDesc (ezDicoPeriph.e_RoueSTM, 0x0005, 0x15 ,0x02, EntryType.t_u16  ,0x01);
					_s_200967.ED_VersionSoft   = new EntryDesc (ezDicoPeriph.e_RoueSTM, 0x0005, 0x14 ,0x02, EntryType.t_u16  ,0x01);
					_s_200967.ED_SSVersionSoft = new EntryDesc (ezDicoPeriph.e_RoueSTM, 0x0005, 0x09 ,0x02, EntryType.t_u16  ,0x01);
					_s_200967.ED_VersionHard   = new EntryDesc (ezDicoPeriph.e_RoueSTM, 0x0005, 0x16 ,0x02, EntryType.t_u16  ,0x01);

					// Both ProgParameters descriptors are t_u8 with second argument 0x0004 and
					// third arguments 0x1C and 0x21. Neither appears in the 27-entry
					// ConfigParameters list that follows, which covers the 0x0001, 0x0004, 0x0005
					// and 0x00FE groups.
					_s_200967.ProgParameters.entries = new List<EntryDesc>(
																    new  EntryDesc[] {
																	new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x1C, 0x01, EntryType.t_u8, 0x01)
																	, new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x21, 0x01, EntryType.t_u8, 0x01)
																	  });

					// Table pour la lecture des Paramètres roue :
					_s_200967.ConfigParameters.entries = new List<EntryDesc>
					(
						new  EntryDesc[] {
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0001, 0x28, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0001, 0x29, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0001, 0x2A, 0x0A, EntryType.t_s16, 0x05),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0001, 0x2B, 0x0A, EntryType.t_s16, 0x05),

				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x01, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x04, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x05, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x06, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x07, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x08, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x09, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x0A, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x0B, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x0C, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x1D, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x2B, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0004, 0x2C, 0x02, EntryType.t_u16, 0x01),

				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x0C, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x0E, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x16, 0x01, EntryType.t_u8, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x17, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x18, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x1A, 0x02, EntryType.t_u16, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x1F, 0x01, EntryType.t_bool, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x0005, 0x27, 0x01, EntryType.t_bool, 0x01),

				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x00FE, 0x14, 0x08, EntryType.t_byteTab, 0x01),
				new EntryDesc(ezDicoPeriph.e_RoueSTM, 0x00FE, 0x15, 0x08, EntryType.t_byteTab, 0x01),
							});  
	}
	return _s_200967;
				}
		}
    }   
}
