/*
 * Answers the Commander's requests. List requests read profiles, AUX schemas or devices and send
 * them back as display/value items. Play requests turn library rows, folders, the CD, AUX devices
 * or the TV settings into EncoderCore play items and start an encoder session. Request values come
 * from Item, which reads the items of CM's last command, with missing ones read as empty strings.
 * Sessions share state on the partial class: XPSEC, CurrentSession, CurrentPlayListItems and
 * CurrentPLPlaying. Each start stops the previous encoder first, and SendCurrentMediaName later
 * reads that state to report what is playing. Checked failures go back as CmdError with an
 * ErrorMessage item.
 */
using System;
using System.Collections;
using System.IO;
using Com.Beltetro.RD.Core.CommonUtils;
using Com.Beltetro.RD.Core.Communcations;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// The Studio's answers to the Commander's requests for lists, sessions and media info.
	/// </summary>
	public partial class EventsManager
	{
		/// <summary>
		/// System.Timers.Timer takes its interval in milliseconds, so this timer fires every 100 ms
		/// once enabled, and its Elapsed handler runs on a thread-pool thread, not the UI thread.
		/// </summary>
		System.Timers.Timer EventTimer = new System.Timers.Timer(100);

		#region Lists

		private void GetCDList()
		{
			this.SendList(CommandID.CmdGetCDList, this.MPC.CDGetDrives(true));
		}

		private void GetProfileList()
		{
			ArrayList Items = new ArrayList();
			// Each profile becomes one item pair: its Name as the shown text and its ProfileID as
			// the value, the same display/value pairing that SendList uses for devices.
			foreach (DsXPlayStudio.ProfileInfoRow Row in new DatabaseRoutines().SelectProfile().Rows)
				CommandBuilder.BuildCommandItems(ref Items, Row.Name, Row.ProfileID);
			this.SendCommand(this.XPServer, CommandID.CmdGetProfileList, Items);
		}

		private void GetAUXSchemaName()
		{
			ArrayList Items = new ArrayList();
			foreach (DsXPlayStudio.AUXInfoRow Row in new DatabaseRoutines().SelectAUXInfo().Rows)
				CommandBuilder.BuildCommandItems(ref Items, Row.Name, Row.AUXID);
			this.SendCommand(this.XPServer, CommandID.CmdAuxGetSchemaID, Items);
		}

		private void GetVideoSource()
		{
			this.SendList(CommandID.CmdAuxGetVideoSourceID, Devices().GetVideoDevices(true, false));
		}

		private void GetAudioSource()
		{
			this.SendList(CommandID.CmdAuxGetAudioSourceID, Devices().GetCDAudioDevices(true, false));
		}

		private void GetVideoInput(CommandBuilder CM)
		{
			string Device = Item(CM, VIDEO_SOURCE_NAME);
			ArrayList Inputs = Devices().GetTVSources(Device, false);
			if (Inputs.Count == 0)
				this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "The video device " + Device + " has no inputs.");
			else
				this.SendList(CommandID.CmdAuxGetVideoInputID, Inputs);
		}

		private void GetAUXSchemaInfo(CommandBuilder CM)
		{
			Guid AUXID;
			// Text that is not a GUID skips the database lookup and is treated like a schema that
			// was not found, so both cases send the same error.
			DsXPlayStudio.AUXInfoRow[] Rows = Guid.TryParse(Item(CM, AUX_NAME), out AUXID) ? new DatabaseRoutines().SelectAUXInfo(AUXID) : new DsXPlayStudio.AUXInfoRow[0];
			if (Rows.Length == 0)
			{
				this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "The AUX schema is not found.");
				return;
			}
			ArrayList Items = new ArrayList();
			// Only the first matching row is sent, as three items named SourceVideo, SourceAudio
			// and InputSource.
			CommandBuilder.BuildCommandItems(ref Items, "SourceVideo", Rows[0].SourceVideo);
			CommandBuilder.BuildCommandItems(ref Items, "SourceAudio", Rows[0].SourceAudio);
			CommandBuilder.BuildCommandItems(ref Items, "InputSource", Rows[0].InputSource);
			this.SendCommand(this.XPServer, CommandID.CmdAuxGetSchemaInformation, Items);
		}

		/// <summary>Sends ComboObjects as one item each: the shown text and the value.</summary>
		private void SendList(CommandID CommID, ArrayList ComboObjects)
		{
			ArrayList Items = new ArrayList();
			// Each ComboObject needs a non-null Value, because the item value is its ToString
			// text.
			foreach (ComboObject CO in ComboObjects)
				CommandBuilder.BuildCommandItems(ref Items, CO.Display, CO.Value.ToString());
			this.SendCommand(this.XPServer, CommID, Items);
		}

		/// <summary>An encoder core without a session, for the lists of devices.</summary>
		private static EncoderCore Devices()
		{
			// A separate EncoderCore from XPSEC, built on an empty SessionInfo; a new one is made
			// on each call.
			return new EncoderCore(new EncoderCore.SessionInfo());
		}

		/// <summary>The value of the first item of that name, or an empty string.</summary>
		private static string Item(CommandBuilder CM, string ItemName)
		{
			// Only items under CM's last command ID are searched. With repeated names the first
			// one wins, and a stored null is returned as "".
			foreach (Com.Beltetro.RD.Common.dsCommand.ComItemRow Row in CM.GetComItemByID(CM.GetLastCommandID))
				if (Row.ItemName == ItemName)
					return Row.ItemValue ?? string.Empty;
			return string.Empty;
		}

		#endregion

		#region Sessions

		/// <summary>
		/// Plays a library item of the player, or with IsFiles a file of this computer.
		/// </summary>
		private void PlayFile(CommandBuilder CM, bool IsFiles)
		{
			string ItemID = Item(CM, ITEM_TABLE_ITEMNAME_ITEMID);
			ArrayList Items = new ArrayList();
			// The running session is stopped before the lookup, so an item that is not found
			// leaves nothing playing and only the error from PlayItems is sent.
			this.StopSession();
			DsPlayList.ItemsRow Row = IsFiles ? this.MPC.GetMediaInfoByURL(ItemID) : this.MPC.GetMediaByItemID(ItemID);
			if (Row != null)
				Items.Add(Row);
			this.PlayItems(CM, Items);
		}

		/// <summary>
		/// Plays a playlist of the player, or with IsFiles the media files of a folder.
		/// </summary>
		private void PlayPlayList(CommandBuilder CM, bool IsFiles)
		{
			string PlayListID = Item(CM, ITEM_TABLE_ITEMNAME_PLAYLISTID);
			ArrayList Items = new ArrayList();
			this.StopSession();
			if (IsFiles)
			{
				// A folder that does not exist, or whose listing is refused, gives an empty list,
				// which PlayItems turns into the "media is not found" error.
				if (Directory.Exists(PlayListID))
				{
					string[] Files;
					try
					{
						Files = Directory.GetFiles(PlayListID);
					}
					catch (UnauthorizedAccessException)
					{
						Files = new string[0];
					}
					// Array.Sort compares strings by the current culture, so files play in path
					// order; files for which GetMediaInfoByURL returns null are skipped.
					Array.Sort(Files);
					foreach (string FileName in Files)
					{
						DsPlayList.ItemsRow Row = this.MPC.GetMediaInfoByURL(FileName);
						if (Row != null)
							Items.Add(Row);
					}
				}
			}
			else
			{
				DsPlayList.ItemsRow[] Rows = this.MPC.GetMediaByPlayListID(PlayListID);
				if (Rows != null)
					Items.AddRange(Rows);
			}
			this.PlayItems(CM, Items);
		}

		/// <summary>
		/// One play item a medium: an audio file gives audio only, a video file video and audio.
		/// </summary>
		private void PlayItems(CommandBuilder CM, ArrayList Items)
		{
			ArrayList PlayItems = new ArrayList();
			foreach (DsPlayList.ItemsRow Row in Items)
			{
				EncoderCore.PlayItemInfo PII = new EncoderCore.PlayItemInfo();
				PII.PlayItemID = PCGuid.NewGuid();
				PII.DeviceType = EncoderCore.SourceDeviceType.File;
				// OrderID is the position among the items already added, so it runs 0, 1, 2 and so
				// on without gaps.
				PII.OrderID = PlayItems.Count;
				PII.SourceAudio = Row.URL;
				// Only an ItemType of exactly "video" gets a video source; any other value, null
				// included, plays as audio only.
				if (Row.ItemType == "video")
				{
					PII.SourceVideo = Row.URL;
					PII.Content = EncoderCore.ContentType.Video_Audio;
				}
				else
				{
					PII.Content = EncoderCore.ContentType.Audio;
				}
				PlayItems.Add(PII);
			}
			if (PlayItems.Count == 0)
			{
				this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "The media is not found.");
				return;
			}
			// Each row made exactly one play item, so CurrentPlayListItems lines up with
			// PlayItems. CurrentPLPlaying = -1 means nothing has been reported yet: the first
			// FileNext advance in SendCurrentMediaName gives (-1 + 1) % Count = 0.
			this.CurrentPlayListItems = Items;
			this.CurrentPLPlaying = -1;
			this.CurrentPlayerActivityCommand = PlayerActivity.FileNext;
			this.StartSession(CM, PlayItems, CommandID.CmdPlayFile, CommandID.StartNonTVPlay);
		}

		private void CDPanelCommand(CommandID Command, CommandBuilder CM)
		{
			switch (Command)
			{
				case CommandID.CmdCDPlay:
					CommonUtilsClass CU = new CommonUtilsClass();
					CU.REG_KEY = "XPlayStudio";
					// Drive is an index into the CDGetDrives(false) list. A negative value, or one
					// past the end (for example 2 with two drives, indices 0 and 1), sends the
					// error, as does having no CD audio device.
					int Drive = Convert.ToInt32(CU.ReadReg(GlobalDeclarations.CD_KEY, -1));
					ArrayList Drives = this.MPC.CDGetDrives(false);
					ArrayList AudioDevices = Devices().GetCDAudioDevices(false, false);
					if (Drive < 0 || Drive >= Drives.Count || AudioDevices.Count == 0)
					{
						this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "No CD drive or audio device is set.");
						return;
					}
					this.StopSession();
					// The CD is started by drive name through MPC, while the encoder takes its
					// sound from the first CD audio device as a device source.
					this.MPC.CDPlay(((ComboObject)Drives[Drive]).Display);
					EncoderCore.PlayItemInfo PII = new EncoderCore.PlayItemInfo();
					PII.PlayItemID = PCGuid.NewGuid();
					PII.SourceAudio = ((ComboObject)AudioDevices[0]).Display;
					PII.Content = EncoderCore.ContentType.Audio;
					PII.DeviceType = EncoderCore.SourceDeviceType.Device;
					this.StartSession(CM, new ArrayList(new object[] { PII }), CommandID.CmdCDPlay, CommandID.StartNonTVPlay);
					break;
				case CommandID.CmdCDSearch:
					this.MPC.Play();
					break;
				case CommandID.CmdCDPause:
					this.MPC.Pause();
					break;
				case CommandID.CmdCDNext:
					this.MPC.Next();
					break;
				case CommandID.CmdCDPrev:
					this.MPC.Previous();
					break;
				case CommandID.CmdCDStop:
					this.MPC.Stop();
					// Stop ends both the CD player and the encoder session; the other CD commands
					// act on MPC only and leave the session running.
					this.StopSession();
					break;
			}
		}

		/// <summary>
		/// Plays the AUX devices the Commander chose; an empty one is none.
		/// </summary>
		private void PlayAUX(CommandBuilder CM)
		{
			EncoderCore.PlayItemInfo PII = new EncoderCore.PlayItemInfo();
			PII.PlayItemID = PCGuid.NewGuid();
			PII.DeviceType = EncoderCore.SourceDeviceType.Device;
			PII.SourceVideo = Item(CM, AUX_VSOURCE);
			PII.SourceAudio = Item(CM, AUX_ASOURCE);
			string Input = Item(CM, AUX_VINPUT);
			// With both sources empty there is nothing to play. Otherwise Content follows which
			// sources are set: video only gives Video, audio only gives Audio, and both give
			// Video_Audio.
			if (PII.SourceVideo == string.Empty && PII.SourceAudio == string.Empty)
			{
				this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "No AUX device is chosen.");
				return;
			}
			PII.Content = PII.SourceVideo == string.Empty ? EncoderCore.ContentType.Audio
				: PII.SourceAudio == string.Empty ? EncoderCore.ContentType.Video : EncoderCore.ContentType.Video_Audio;
			if (Input != string.Empty)
			{
				PII.HasTVInfo = true;
				// The input arrives as text and must parse as a short; an empty input leaves
				// HasTVInfo false.
				PII.TVInputSource = Convert.ToInt16(Input);
			}
			DsPlayList.ItemsRow Name = new DsPlayList().Items.NewItemsRow();
			Name.Title = "AUX";
			// The title becomes the name of the last stored schema whose three values all equal
			// the request's, or stays "AUX" when none matches. The row comes from a new DsPlayList
			// and is never added to a table.
			foreach (DsXPlayStudio.AUXInfoRow Row in new DatabaseRoutines().SelectAUXInfo().Rows)
				if (Row.SourceVideo == PII.SourceVideo && Row.SourceAudio == PII.SourceAudio && Row.InputSource == Input)
					Name.Title = Row.Name;
			this.CurrentPlayListItems = new ArrayList(new object[] { Name });
			// CurrentPLPlaying = 0 points at that single name row, and SendCurrentMediaName never
			// advances it for AUX.
			this.CurrentPLPlaying = 0;
			this.StartSession(CM, new ArrayList(new object[] { PII }), CommandID.CmdAuxPlay, CommandID.StartNonTVPlay);
		}

		private void TVPanelCommand(CommandID Command, CommandBuilder CM)
		{
			DsXPlayStudio.TVInfoRow TV = new DatabaseRoutines().SelectTVInfo();
			switch (Command)
			{
				case CommandID.CmdTVGetCurrentSchemaID:
					// "Disabled" is the text Options.Chosen stores when no device was chosen. A
					// disabled video device stops the start, while a disabled audio device only
					// drops the sound.
					if (TV.SourceVideo == "Disabled")
					{
						this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "No TV device is set.");
						return;
					}
					EncoderCore.PlayItemInfo PII = new EncoderCore.PlayItemInfo();
					PII.PlayItemID = PCGuid.NewGuid();
					PII.DeviceType = EncoderCore.SourceDeviceType.Device;
					PII.SourceVideo = TV.SourceVideo;
					PII.SourceAudio = TV.SourceAudio == "Disabled" ? string.Empty : TV.SourceAudio;
					PII.Content = PII.SourceAudio == string.Empty ? EncoderCore.ContentType.Video : EncoderCore.ContentType.Video_Audio;
					PII.HasTVInfo = true;
					PII.TVChanel = TV.TVChannel;
					PII.TVInputSource = TV.TVInputSource;
					this.CurrentChannel = TV.TVChannel.ToString();
					this.StartSession(CM, new ArrayList(new object[] { PII }), CommandID.CmdTVGetCurrentSchemaID, CommandID.CmdStartTVSchema);
					break;
				case CommandID.CmdTVUp:
				case CommandID.CmdTVDown:
				case CommandID.CmdTVGetChannel:
					// Channel commands need an encoder already made by InitEncoder; without XPSEC
					// they do nothing and send no reply.
					if (this.XPSEC == null)
						return;
					// CmdTVGetChannel jumps to the channel number given in the request, while
					// CmdTVUp and CmdTVDown step one channel, passing true for up.
					if (Command == CommandID.CmdTVGetChannel)
						this.XPSEC.ChangeChanel(Convert.ToInt32(Item(CM, ITEM_TABLE_ITEMNAME_CHANNEL)));
					else
						this.XPSEC.ChangeChanel(Command == CommandID.CmdTVUp);
					this.LReminder.Remind(ReminderType.TranSchemaChange, (int)PlayerActivity.TVChannel, 300);
					break;
				case CommandID.CmdTVGetFullListID:
					this.SendList(CommandID.CmdTVGetFullListID, Devices().GetTVSources(TV.SourceVideo, true));
					break;
			}
		}

		/// <summary>
		/// Stops what runs and starts the encoder on the items, with the request's streaming port
		/// and profile. The Commander hears StartCommand when the first source starts.
		/// </summary>
		private void StartSession(CommandBuilder CM, ArrayList PlayItems, CommandID PlayerType, CommandID StartCommand)
		{
			this.StopSession();
			EncoderCore.SessionInfo Session = new EncoderCore.SessionInfo();
			Session.PlayItems = PlayItems;
			// Convert.ToInt32 throws FormatException when the port item is missing (""). Profile
			// text that is not a GUID leaves ProfileID as Guid.Empty.
			Session.PortNumber = Convert.ToInt32(Item(CM, ITEM_TABLE_ITEMNAME_PORT));
			Guid.TryParse(Item(CM, ITEM_TABLE_ITEMNAME_DEFAULTPROFILE), out Session.ProfileID);
			// The player type and start command are stored before InitEncoder and StartEncoder
			// run, so they are already in place while the encoder starts.
			this.CurrentPlayerType = PlayerType;
			this.CurrentPlayerCommand = StartCommand;
			this.IsOnPause = false;
			this.InitEncoder(Session);
			// The session ID is set only after InitEncoder and is reset to Guid.Empty if
			// StartEncoder fails, so Guid.Empty marks "no session" here just as it does after
			// StopSession.
			this.CurrentSession = PCGuid.NewGuid();
			if (!this.XPSEC.StartEncoder())
			{
				this.CurrentSession = Guid.Empty;
				this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage", "The session could not be started: check its profile and devices.");
			}
		}

		private void StopSession()
		{
			// XPSEC is null until the first InitEncoder, so stopping before any session only
			// clears the flags.
			this.IsPlayerStarted = false;
			if (this.XPSEC != null)
				this.XPSEC.StopEncoder();
			this.CurrentSession = Guid.Empty;
		}

		#endregion

		/// <summary>
		/// Sends ShowMediaInfo with the name and duration of what plays. For files, advance first
		/// steps to the next item (FileNext) or the previous one (FilePrev), wrapping.
		/// </summary>
		private void SendCurrentMediaName(PlayerActivity Activity, string Channel, bool Advance)
		{
			string Name = string.Empty;
			string Duration = string.Empty;
			switch (Activity)
			{
				case PlayerActivity.CDNext:
				case PlayerActivity.CDPrev:
					Name = this.MPC.GetCurrentMediaName;
					Duration = this.MPC.GetCurrentMediaDuration;
					break;
				case PlayerActivity.TVChannel:
					// An empty channel asks the encoder for the current one; without XPSEC the
					// name sent is just "Channel ".
					if (Channel == string.Empty && this.XPSEC != null)
						Channel = this.XPSEC.GetTVChanel();
					Name = "Channel " + Channel;
					break;
				case PlayerActivity.FileNext:
				case PlayerActivity.FilePrev:
				case PlayerActivity.AUX:
					if (this.CurrentPlayListItems == null || this.CurrentPlayListItems.Count == 0)
						return;
					int Count = this.CurrentPlayListItems.Count;
					// FileNext adds 1, while FilePrev adds Count - 1, which is -1 modulo Count
					// without going negative. With 3 items at index 0, FilePrev gives (0 + 2) % 3
					// = 2, and FileNext at index 2 gives 0.
					if (Advance && Activity != PlayerActivity.AUX)
						this.CurrentPLPlaying = (this.CurrentPLPlaying + (Activity == PlayerActivity.FileNext ? 1 : Count - 1)) % Count;
					// Math.Max reads the first item while the index is still -1, which happens
					// when no advance has been made yet.
					DsPlayList.ItemsRow Row = (DsPlayList.ItemsRow)this.CurrentPlayListItems[Math.Max(0, this.CurrentPLPlaying)];
					Name = Row.Title;
					Duration = Row.Duration ?? string.Empty;
					break;
				// Any other activity sends nothing.
				default:
					return;
			}
			ArrayList Items = new ArrayList();
			CommandBuilder.BuildCommandItems(ref Items, "Name", Name);
			CommandBuilder.BuildCommandItems(ref Items, "Duration", Duration);
			this.SendCommand(this.XPServer, CommandID.ShowMediaInfo, Items);
		}
	}
}
