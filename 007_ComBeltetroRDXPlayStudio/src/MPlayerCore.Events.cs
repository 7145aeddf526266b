using System;
using WMPLib;

namespace Com.Beltetro.RD.XPlayStudio
{
	public partial class MPlayerCore
	{
		/// <summary>
		/// Joins the player's events to the handlers of this class.
		/// </summary>
		private void InitEvents()
		{
			WMPC.PlaylistChange += new _WMPOCXEvents_PlaylistChangeEventHandler(WMPC_PlaylistChange);
			WMPC.MediaChange += new _WMPOCXEvents_MediaChangeEventHandler(WMPC_MediaChange);
			WMPC.CurrentItemChange += new _WMPOCXEvents_CurrentItemChangeEventHandler(WMPC_CurrentItemChange);
		}
	}
}
