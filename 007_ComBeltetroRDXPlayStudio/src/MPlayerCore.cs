/*
 * Wraps one Windows Media Player COM instance for playback and mirrors the player's library
 * playlists into a DsPlayList dataset of PlayList and Items rows. GetPlaylist builds that dataset
 * from scratch and UpdatePlayList appends playlists not yet present by name. Both copy each media
 * item's attributes into Items rows through FillItemTable. The cached dataset then serves the XML
 * exports and lookups by ID, title or playlist, and these map rows back to player playlists by
 * name. Playback and disc methods report failure by returning false or null rather than throwing.
 */
using System;
using System.Data;
using WMPLib;
using System.Windows.Forms;
using System.Collections;
using System.Timers;


namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// Summary description for MPlayerCore.
	/// </summary>
	public partial class MPlayerCore
	{
		private WMPLib.WindowsMediaPlayerClass WMPC;

        public delegate void TrackChanged(object sender, EventArgs e);
        /// <summary>
        /// Raised from WMPC_CurrentItemChange, with the new media object as sender.
        /// </summary>
        public event TrackChanged OnTrackChanged;

        /// <summary>
        /// Cached dataset that every lookup and XML method reads. The constructors set it through
        /// RefreshDs, and CleanAndFillDs replaces it.
        /// </summary>
        private DsPlayList dsGPlayList = null;
        /// <summary>
		/// Constructor that inits the WMP ActiveX
		/// </summary>
		public MPlayerCore()
		{
            // Any failure creating the player or reading its library is rethrown as one generic
            // exception. The constructor that takes a dataset does not wrap its errors this way.
            try
            {
                WMPC = new WMPLib.WindowsMediaPlayerClass();
                RefreshDs();
                InitEvents();
            }
            catch
            {
                throw new Exception("Windows Media Player is not found.");
            }
		}

		public MPlayerCore(DsPlayList dsPL)
		{
			WMPC = new WMPLib.WindowsMediaPlayerClass();
			// If dsPL is not null, RefreshDs only appends the library playlists missing from it.
			// If dsPL is null, RefreshDs builds a new dataset.
			dsGPlayList = dsPL;
			RefreshDs();
            InitEvents();

		}

		
		public string GetCurrentMediaName
		{
			get
			{
				// If no media is loaded or the player throws, the catch returns an empty string;
				// the two properties below behave the same way.
				try
				{
					return WMPC.currentMedia.name;
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		public string GetCurrentMediaDuration
		{
			get
			{
				try
				{
					return WMPC.currentMedia.durationString;
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		public string GetCurrentMediaAuthor
		{
			get
			{
				try
				{
					return WMPC.currentMedia.getItemInfo("Author");
				}
				catch
				{
					return string.Empty;
				}
			}
		}

        public DsPlayList GetDsPlayList
        {
            get
            {
                return dsGPlayList;
            }
        }

		public void CleanAndFillDs()
		{
			dsGPlayList = GetPlaylist();
		}

		/// <summary>
		/// The first call builds the whole dataset. Later calls only add new playlists, so items of
		/// playlists already present are never refreshed; CleanAndFillDs rebuilds everything.
		/// </summary>
		public void RefreshDs()
		{
			if (dsGPlayList == null)
			{
				dsGPlayList = GetPlaylist();
			}
			else
			{
				UpdatePlayList();
			}
		}

		public WMPLib.WindowsMediaPlayerClass WMPlayer
		{
			get
			{
				return WMPC;
			}
		}

		/// <summary>
		/// This and each transport method below turn any player exception into a false result.
		/// </summary>
		public bool Play()
		{
			try
			{
				WMPC.play();
				return true;
			}
			catch
			{
				return false;
			}
		}

        public bool Play(string URL)
        {
            try
            {
                WMPC.URL = URL;
                WMPC.play();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Pause()
		{
			try
			{
				WMPC.pause();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Resume()
		{
			try
			{
				WMPC.resume();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Next()
		{
			try
			{
				WMPC.next();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Previous()
		{
			try
			{
				WMPC.previous();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Step(int Step)
		{
			try
			{
				WMPC.step(Step);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool FastForward()
		{
			try
			{
				WMPC.fastForward();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool FastReverse()
		{
			try
			{
				WMPC.fastReverse();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool Stop()
		{
			try
			{
				WMPC.stop();
				return true;
			}
			catch
			{
				return false;
			}
		}

		

		/// <summary>
		/// With AddDisabled the list starts with a Disabled entry valued -1, followed by each drive
		/// valued by its index; with two drives the values are -1, 0, 1. On an exception the
		/// entries gathered so far are returned.
		/// </summary>
		public ArrayList CDGetDrives(bool AddDisabled)
		{
			ArrayList AL = new ArrayList();
			try
			{
				if (AddDisabled) AL.Add(new ComboObject("Disabled",-1));
				for (int a = 0;a<WMPC.cdromCollection.count;a++)
				{
					AL.Add(new ComboObject(WMPC.cdromCollection.Item(a).driveSpecifier,a));
				}
				return AL;
			}
			catch{return AL;}
		}

		public bool CDPlay(string Drive)
		{
			try
			{
				IWMPCdrom iCD = WMPC.cdromCollection.getByDriveSpecifier(Drive);
				WMPC.currentPlaylist = iCD.Playlist;
				WMPC.play();
				return true;
			}
			catch{return false;}
		}

		public DsPlayList CDGetPlayList(string Drive)
		{
			try
			{
				DsPlayList DS = new DsPlayList();
				IWMPCdrom iCD = WMPC.cdromCollection.getByDriveSpecifier(Drive);
				DsPlayList.PlayListRow PLR = DS.PlayList.NewPlayListRow();
				Guid  GD = Guid.NewGuid();
				// This ID uses the braced "B" format, while GetPlaylist and UpdatePlayList use the
				// default unbraced format. String lookups must use the format of the dataset they
				// search.
				PLR.PlayListID = GD.ToString("B");
				PLR.PlayListName = iCD.Playlist.name;
				DS.PlayList.AddPlayListRow(PLR);
				FillItemTable(iCD.Playlist,GD.ToString("B"),ref DS);

				return DS;
			}
			catch{return null;}
		}

		public IWMPPlaylist CDGetRawPlayList(string Drive)
		{
			try
			{
				IWMPCdrom iCD = WMPC.cdromCollection.getByDriveSpecifier(Drive);
				return iCD.Playlist;
			}
			catch{return null;}
		}

		/// <summary>
		/// Returns true even when the DVD action is unavailable and nothing happens, and false only
		/// on an exception; the two DVD methods below do the same.
		/// </summary>
		public bool DVDResume()
		{
			try
			{
				IWMPDVD iDVD = WMPC.dvd;
				if (iDVD.get_isAvailable("resume"))
				{
					iDVD.resume();
				}
				return true;
			}
			catch{return false;}
		}

		public bool DVDTitleMenu()
		{
			try
			{
				IWMPDVD iDVD = WMPC.dvd;
				if (iDVD.get_isAvailable("titleMenu"))
				{
					iDVD.titleMenu();
				}
				return true;
			}
			catch{return false;}
		}

		public bool DVDTopMenu()
		{
			try
			{
				IWMPDVD iDVD = WMPC.dvd;
				if (iDVD.get_isAvailable("topMenu"))
				{
					iDVD.topMenu();
				}
				return true;
			}
			catch{return false;}
		}

		public DsPlayList GetPlaylist()
		{

			DsPlayList DS = new DsPlayList();
			try
			{
				IWMPPlaylist PS;
				// Library entries whose MediaType is playlist. Names can repeat, so Names keeps
				// only the first entry of each name.
				PS = WMPC.mediaCollection.getByAttribute("MediaType","playlist");
				ArrayList Names = new ArrayList();
            
				for (int r = 0;r<PS.count;r++)
				{
					// An error on one playlist skips it but keeps the rows already added for
					// others.
					try
					{
						IWMPMedia M = PS[r];
						if (Names.Contains(M.name)) continue;
						Names.Add(M.name);
                    
						DsPlayList.PlayListRow PLR = DS.PlayList.NewPlayListRow();
						Guid  GD = Guid.NewGuid();
						PLR.PlayListID = GD.ToString();
						PLR.PlayListName = M.name;
						DS.PlayList.AddPlayListRow(PLR);

						// Every player playlist with this name adds its items under the one
						// PlayList row, so same-named playlists are merged under one ID.
						IWMPPlaylistArray PLArray = WMPC.playlistCollection.getByName(M.name);

						for (int y = 0;y<PLArray.count;y++)
						{
							IWMPPlaylist PL = PLArray.Item(y);

							FillItemTable(PL,GD.ToString(),ref DS);
						}
					}
					catch{}
				}
			}
			catch{}
			// Never null. An error reading the library returns the rows built so far, possibly
			// none.
			return DS;
		}

		private void FillItemTable(IWMPPlaylist PL,string PlayListID,ref DsPlayList DS)
		{
			for (int g = 0; g<PL.count;g++)
			{
				IWMPMedia M2 = PL[g];
				// Entries with an empty MediaType are not copied.
				if (M2.getItemInfo("MediaType") != string.Empty)
				{
					DsPlayList.ItemsRow ITR = DS.Items.NewItemsRow();
					ITR.ItemID			= Guid.NewGuid().ToString();  
					ITR.PlayListID		= PlayListID;
					ITR.ItemType		= M2.getItemInfo("MediaType");
					ITR.Title			= M2.getItemInfo("Title");
					ITR.Album			= M2.getItemInfo("AlbumID");
					ITR.Artist			= M2.getItemInfo("Author");
					ITR.Genre			= M2.getItemInfo("WM/Genre");
					ITR.Duration		= M2.getItemInfo("Duration");
					ITR.URL				= M2.getItemInfo("SourceURL");
					ITR.Bitrate			= M2.getItemInfo("Bitrate");
					ITR.FileSize		= M2.getItemInfo("FileSize");
					ITR.UserRating		= M2.getItemInfo("UserRating");
					DS.Items.AddItemsRow(ITR);
				}
			}
		}

		/// <summary>
		/// Loads URL into the shared player, which replaces and then stops whatever was playing.
		/// The caller blocks for 0.5 s, then 1 s and 3 s more while MediaType is still empty, up to
		/// 4.5 s in all.
		/// </summary>
		public DsPlayList.ItemsRow GetMediaInfoByURL(string URL)
		{
			try
			{
				DsPlayList.ItemsRow IRow = null;
				WMPlayer.URL = URL;
				System.Threading.Thread.Sleep(500);
				if (WMPlayer.currentItem.getItemInfo("MediaType") == string.Empty)
				{
					System.Threading.Thread.Sleep(1000);
				}
				if (WMPlayer.currentItem.getItemInfo("MediaType") == string.Empty)
				{
					System.Threading.Thread.Sleep(3000);
				}
				WMPlayer.stop();
				DsPlayList.ItemsDataTable TmpTable = new DsPlayList.ItemsDataTable();
				// The row comes from a temporary table and is never added to it, so it stays
				// detached. Its PlayListID is a new GUID that matches no playlist.
				IRow = TmpTable.NewItemsRow();
				// Only audio and video media produce a row; anything else returns null.
				if (WMPlayer.currentItem.getItemInfo("MediaType") == "video" || WMPlayer.currentItem.getItemInfo("MediaType") == "audio")
				{
					IRow.ItemID			= Guid.NewGuid().ToString();  
					IRow.PlayListID		= Guid.NewGuid().ToString();
					IRow.ItemType		= WMPlayer.currentItem.getItemInfo("MediaType");
					IRow.Title			= WMPlayer.currentItem.getItemInfo("Title");
					IRow.Album			= WMPlayer.currentItem.getItemInfo("AlbumID");
					IRow.Artist			= WMPlayer.currentItem.getItemInfo("Author");
					IRow.Genre			= WMPlayer.currentItem.getItemInfo("WM/Genre");
					IRow.Duration		= WMPlayer.currentItem.getItemInfo("Duration");
					IRow.URL			= WMPlayer.currentItem.getItemInfo("SourceURL");
					IRow.Bitrate		= WMPlayer.currentItem.getItemInfo("Bitrate");
					IRow.FileSize		= WMPlayer.currentItem.getItemInfo("FileSize");
					IRow.UserRating		= WMPlayer.currentItem.getItemInfo("UserRating");
				}
				else
				{
					return null;
				}
				return IRow;
			}
			catch{return null;}
		}

		/// <summary>
		/// Adds only playlists whose name is not yet in the dataset; existing rows are left as they
		/// are, and playlists gone from the library stay. A newly added row is found by the next
		/// Select, so a repeated name is added once. There is no try/catch here, so player errors
		/// reach the caller.
		/// </summary>
		private void UpdatePlayList()
		{
			IWMPPlaylist PS;
			PS = WMPC.mediaCollection.getByAttribute("MediaType","playlist");
			for (int r = 0;r<PS.count;r++)
			{
				IWMPMedia M = PS[r];
				DsPlayList.PlayListRow[] Rows = (DsPlayList.PlayListRow[])dsGPlayList.PlayList.Select("PlayListName = '"+EscapeFilterValue(M.name)+"'");
				if (Rows.Length == 0)
				{
					DsPlayList.PlayListRow PLR = dsGPlayList.PlayList.NewPlayListRow();
					Guid  GD = Guid.NewGuid();
					PLR.PlayListID = GD.ToString();
					PLR.PlayListName = M.name;
					dsGPlayList.PlayList.AddPlayListRow(PLR);

					IWMPPlaylistArray PLArray = WMPC.playlistCollection.getByName(M.name);

					for (int y = 0;y<PLArray.count;y++)
					{
						IWMPPlaylist PL = PLArray.Item(y);

						FillItemTable(PL,GD.ToString(),ref dsGPlayList);
					}
				}
			}
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted DataTable.Select literal:
		/// Rock 'n' Roll becomes Rock ''n'' Roll. Null becomes an empty string, which matches only
		/// empty values.
		/// </summary>
		private static string EscapeFilterValue(string Value)
		{
			return Value == null ? string.Empty : Value.Replace("'", "''");
		}

		public string GetPlaylistXML()
		{

			return dsGPlayList.GetXml();
		}

		public string GetPlaylistTopLevelXML()
		{
			// Copy includes the data, so removing Items from it leaves dsGPlayList intact.
			System.Data.DataSet DS = dsGPlayList.Copy();
			DS.Tables.Remove("Items");
			return DS.GetXml();
		}

		public string GetItemByPlayListIDXML(string PlayListID)
		{
			// Clone copies only the schema; the matching rows are imported into it below.
			DsPlayList DS = (DsPlayList)dsGPlayList.Clone();
			DS.Tables.Remove("PlayList");

			DsPlayList.ItemsRow[] Rows = (DsPlayList.ItemsRow[])dsGPlayList.Items.Select("PlayListID = '"+EscapeFilterValue(PlayListID)+"'");
			foreach(DsPlayList.ItemsRow RR in Rows)
			{
                DS.Items.ImportRow(RR);
			}
			// When nothing matches, a single placeholder row titled Empty is added, so the XML
			// always holds at least one item.
			if (Rows.Length == 0)
			{
				DsPlayList.ItemsRow IR = DS.Items.NewItemsRow();
				IR.Title = "Empty";
				IR.PlayListID = Guid.Empty.ToString();
				IR.ItemID = Guid.Empty.ToString();
				DS.Items.AddItemsRow(IR);
			}
			DS.AcceptChanges();
			return DS.GetXml();
		}

		public IWMPPlaylist GetRawPlaylistByName(string PlayListName)
		{
			// Returns the first of any same-named playlists, or null if there is none.
			IWMPPlaylistArray AL = WMPC.playlistCollection.getByName(PlayListName);
			if (AL.count>0)
			{
				return AL.Item(0);
			}
			return null;
		}

		public IWMPPlaylist GetRawPlaylistByID(string PlayListID)
		{
			// Turns the dataset ID into a name and looks that name up in the player, so for merged
			// same-named playlists only the first is returned.
			DsPlayList.PlayListRow[] Rows = (DsPlayList.PlayListRow[])dsGPlayList.PlayList.Select("PlayListID = '"+EscapeFilterValue(PlayListID)+"'");
			if (Rows.Length > 0)
			{
				IWMPPlaylistArray AL = WMPC.playlistCollection.getByName(Rows[0].PlayListName);
				if (AL.count>0)
				{
					return AL.Item(0);
				}
				return null;
			}
			return null;
		}
		public DsPlayList.ItemsRow GetMediaByItemID(Guid ItemID)
		{
			// Guid.ToString gives the unbraced lowercase form, which matches the IDs written by
			// GetPlaylist, UpdatePlayList and FillItemTable.
			return GetMediaByItemID(ItemID.ToString());
		}
		public DsPlayList.ItemsRow GetMediaByItemID(string ItemID)
		{
			DsPlayList.ItemsRow[] Rows = (DsPlayList.ItemsRow[])dsGPlayList.Items.Select("ItemID = '"+EscapeFilterValue(ItemID)+"'");
			if (Rows.Length >0)
			{
				return Rows[0];
			}
			return null;
		}

		public DsPlayList.ItemsRow GetMediaByTitle(string Title)
		{
			DsPlayList.ItemsRow[] Rows = (DsPlayList.ItemsRow[])dsGPlayList.Items.Select("Title = '"+EscapeFilterValue(Title)+"'");
			if (Rows.Length >0)
			{
				return Rows[0];
			}
			return null;
		}

		public DsPlayList.ItemsRow[] GetMediaByPlayListName(string PlayListName)
		{
			DsPlayList.PlayListRow[] Rows = (DsPlayList.PlayListRow[])dsGPlayList.PlayList.Select("PlayListName = '"+EscapeFilterValue(PlayListName)+"'");
			if (Rows.Length>0)
			{
				return GetMediaByPlayListID(Rows[0].PlayListID);
			}
			return null;
		}

		public DsPlayList.ItemsRow[] GetMediaByPlayListID(string PlayListID)
		{
			// Returns null rather than an empty array when nothing matches.
			DsPlayList.ItemsRow[] Rows = (DsPlayList.ItemsRow[])dsGPlayList.Items.Select("PlayListID = '"+EscapeFilterValue(PlayListID)+"'");
			if (Rows.Length>0)
			{
				return Rows;
			}
			return null;
		}

		public DsPlayList.ItemsRow[] GetMediaByPlayListID(Guid PlayListID)
		{
			// The unbraced form matches IDs from GetPlaylist but not the braced IDs from
			// CDGetPlayList.
			return GetMediaByPlayListID(PlayListID.ToString());
		}


        private void WMPC_PlaylistChange(object Playlist, WMPPlaylistChangeEventType change)
        {
            
        }

        private void WMPC_MediaChange(object Item)
        {
            
        }

        private void WMPC_CurrentItemChange(object pdispMedia)
        {
            // Skips raising the event when nothing has subscribed.
            if (OnTrackChanged != null)
            {
                OnTrackChanged(pdispMedia, new EventArgs());
            }
        }

    }
}
