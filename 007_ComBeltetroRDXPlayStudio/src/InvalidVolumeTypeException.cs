using System;
using Com.Beltetro.RD.CommonUtils.Base;

namespace Com.Beltetro.RD.XPlayStudio
{

	/// <summary>
	/// Exception class for information on the wrong type of volume.
	/// </summary>
	public class InvalidVolumeTypeException : System.ApplicationException
	{
		/// <summary>Exception for attempting an invalid operation on a volume.</summary>
		public InvalidVolumeTypeException()
			: base("This action cannot be performed because of the volume is of the wrong type.")
			{
		}

	}
	
}
