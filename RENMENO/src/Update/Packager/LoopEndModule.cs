/*
 * Builds a loop-end module payload: levelCnt goes into the record's Label and the loop count into
 * Loops, and the record is serialized at offset 0 into a buffer of exactly Size bytes. The static
 * ToString reads one record back at pos and advances pos.
 */
using RENMENO.Data.Odb.Types.Generated;


namespace RENMENO.Update.Packager
{
	/// <summary>
	/// Update Package Module to Loop-End
	/// </summary>
	public class LoopEndModule : UpdatePackageModule
	{
        public LoopEndModule(uint susyId, uint levelCnt, uint loops) : base(ModuleType.LoopEndMt, susyId)
        {
            LoopEndFmt loopEndFmt = new LoopEndFmt();
            
            loopEndFmt.Label.Value = levelCnt;
            loopEndFmt.Loops.Value = loops;

            int pos = 0;
            _length = (uint)loopEndFmt.Size();
            _data = new byte[_length];
            loopEndFmt.Serialize(_data, ref pos);
        }

        public static string ToString(ref byte[] byteArrary, ref int pos)
        {
            LoopEndFmt result = new LoopEndFmt();

            result.Deserialize(byteArrary, ref pos);

            return result.ToString();
        }
	}
}
