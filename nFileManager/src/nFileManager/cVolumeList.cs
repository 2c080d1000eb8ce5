namespace nFileManager
{
	/// <summary>
	/// This class gives access to the volume information of the drives
	/// </summary>
	public class cVolumeList
	{
		/// <summary>
		/// Get the volume information of a drive
		/// </summary>
		/// <param name="drive"></param>
		/// <returns></returns>
		public cVolumeInfo this[Drive drive]
		{
			get
			{
				// A new object is made on each access, so its values are read at that moment.
				return new cVolumeInfo(drive);
			}
		}
	}
}
