/*
 * Packs four version bytes into a module payload and reads one back as text. The constructor fills
 * a fresh record, sizes _length and _data from its Size, and serializes it at offset 0, so the
 * payload holds exactly one record. The static ToString deserializes one record at pos, moving the
 * caller's pos past it.
 */
using RENMENO.Data.Odb.Types.Generated;

namespace RENMENO.Update.Packager
{
    /// <summary>
    /// Update package module with infos about new firmware version 
    /// </summary>
    public class FirmwareversionModule : UpdatePackageModule
	{
		public FirmwareversionModule(uint susyId, byte major, byte minor, byte build, byte rev) : 
            base(ModuleType.FirmwareverMt, susyId)
        {
            FirmwareversionFmt fwVersionFmt = new FirmwareversionFmt();

            fwVersionFmt.Major.Value = major;
            fwVersionFmt.Minor.Value = minor;
            fwVersionFmt.Build.Value = build;
            fwVersionFmt.Revision.Value = rev;


            int pos = 0;
            _length = (uint)fwVersionFmt.Size();
            _data = new byte[_length];
            fwVersionFmt.Serialize(_data, ref pos);
        }

        public static string ToString(ref byte[] byteArrary, ref int pos)
        {
            FirmwareversionFmt result = new FirmwareversionFmt();

            result.Deserialize(byteArrary, ref pos);

            return result.ToString();
            
        }
    }
}
