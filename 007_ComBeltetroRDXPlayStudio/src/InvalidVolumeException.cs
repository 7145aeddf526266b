using System;
using Com.Beltetro.RD.CommonUtils.Base;

namespace Com.Beltetro.RD.XPlayStudio
{

	/// <summary>
	/// Exception class for information on a volume not being accessible.
	/// </summary>
	public class InvalidVolumeException : System.ApplicationException
	{
		/// <summary>Exception for an invalid path.</summary>
		/// <param name="VolUri"> 
		/// An System.Uri object that represents the volume or path that could not
		/// be accessed.
		/// </param>
		public InvalidVolumeException(Uri VolUri)
			: base("Volume information could not be retreived for the path '" + VolUri.LocalPath + "'. Verify that the path is valid and ends in a trailing backslash, and try again.")
			{
		}

	}
	
}
