/*
 * Stores profile image file names and one shared path. Getters return the path followed by the
 * file name, while setters store the file name alone. Inherit fills every field that is still
 * empty from a parent.
 */
namespace nWebBox.DeviceProfiles
{
	public class Images
	{
		public string Path
		{
			get {return _path;}
			set {_path = value;}
		}

		/// <summary>
		/// With Path "img/" and "x.png" stored, this returns "img/x.png"; with no path, it returns
		/// the bare file name.
		/// </summary>
		public string Overview		
		{
			get {return _path+_overview;}
			set {_overview = value;}
		}

		public string Neutral	
		{
			get {return _path+_neutral;}
			set {_neutral = value;}
		}

		public string Ok			
		{
			get {return _path+_ok;}
			set {_ok = value;}
		}

		public string Error			
		{
			get {return _path+_error;}
			set {_error = value;}
		}

		public string ComError		
		{
			get {return _path+_comError;}
			set {_comError = value;}
		}

		/// <summary>
		/// Reads the raw fields, so the parent's path is not joined into inherited file names, and
		/// a child with its own path applies it to them.
		/// </summary>
		public void Inherit(Images parent)
		{
			StringUtil.Inherit(ref _path, parent._path);
			StringUtil.Inherit(ref _overview, parent._overview);
			StringUtil.Inherit(ref _neutral, parent._neutral);
			StringUtil.Inherit(ref _ok, parent._ok);
			StringUtil.Inherit(ref _error, parent._error);
			StringUtil.Inherit(ref _comError, parent._comError);
		}

		private string _path = string.Empty;
		private string _overview = string.Empty;
		private string _neutral = string.Empty;
		private string _ok = string.Empty;
		private string _error = string.Empty;
		private string _comError = string.Empty;
	}
}
