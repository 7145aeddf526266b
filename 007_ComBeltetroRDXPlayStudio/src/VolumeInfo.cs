using System;
using System.IO;
using Com.Beltetro.RD.XPlayStudio;

namespace Com.Beltetro.RD.CommonUtils.Base
{
	/// <summary>
	/// The volume that a path is the root of: its label, or its file system where it has no label.
	/// </summary>
	public class VolumeInfo
	{
		private string lLabel;

		public VolumeInfo(Uri VolUri)
		{
			try
			{
				DriveInfo Drive = new DriveInfo(VolUri.LocalPath);
				if (!Drive.IsReady || Drive.RootDirectory.FullName != new DirectoryInfo(VolUri.LocalPath).FullName)
					throw new InvalidVolumeException(VolUri);
				lLabel = Drive.VolumeLabel;
				if (lLabel == null || lLabel == string.Empty)
					lLabel = Drive.DriveFormat;
			}
			catch (InvalidVolumeException)
			{
				throw;
			}
			catch (Exception)
			{
				throw new InvalidVolumeException(VolUri);
			}
		}

		public string Label
		{
			get { return lLabel; }
		}
	}
}
