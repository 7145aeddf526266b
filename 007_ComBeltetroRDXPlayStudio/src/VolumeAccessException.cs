using System;
using Com.Beltetro.RD.CommonUtils.Base;


namespace Com.Beltetro.RD.XPlayStudio
{

	/// <summary>
	/// Exception class for not able to open the volume.
	/// </summary>
	public class VolumeAccessException : System.ApplicationException
	{
		/// <summary>Exception for volume access error.</summary>
		public VolumeAccessException()
			: base("The volume could not be accessed and may be offline.")
			{
		}

	}
	
}
