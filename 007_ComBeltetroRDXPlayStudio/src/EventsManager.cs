/*
 * Runs a remote-control server for media playback. The constructor wires player and timer events.
 * StartServer reads settings from the registry, publishes the endpoint, starts the communicator
 * and launches a reader thread. That thread polls the communicator's read queue, parses each
 * message into commands and dispatches each one by ID to a handler; many handlers answer by
 * enqueuing a reply on the same communicator's write queue through the SendCommand overloads.
 * Encoder and player events update shared state such as IsPlayerStarted and CurrentSession and
 * push the current media name to clients, and StopServer sets DoExit, which ends the reader loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;
using System.Threading;
using Com.Beltetro.RD.Core.CommonUtils;
using Com.Beltetro.RD.Core.Communcations;
using Com.Beltetro.RD.CommonUtils.Base;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;
using System.Windows.Forms;
using WMPLib;
using System.IO;
using System.Data;
using WMEncoderLib;

namespace Com.Beltetro.RD.XPlayStudio
{
	
	public partial class EventsManager{

		/// <summary>
		/// The numeric values matter: the object overload of SendCommand and ReminderEvent cast
		/// plain values straight to this enum, so renumbering changes what those callers select.
		/// </summary>
		enum PlayerActivity
		{
			FileNext = 0,
			FilePrev = 1,
			CDNext = 2,
			CDPrev = 3,
			None = 4,
			TVChannel = 5,
			AUX = 6
		}
		/// <summary>
		/// Every reply in this file is enqueued on this one communicator's write queue.
		/// </summary>
		ComunicatorSXClass XPServer;
		MPlayerCore MPC = null;
		/// <summary>
		/// Null until InitEncoder runs; each use in this file checks for null first.
		/// </summary>
		EncoderCore XPSEC;
		ServicePublisher SPub = null;
		/// <summary>
		/// Loop condition for the reader thread: StartServer clears it, while StopServer and the
		/// trial timeout set it.
		/// </summary>
		bool DoExit = false;
		ArrayList CurrentPlayListItems;
		/// <summary>
		/// Guid.Empty means no active session; it is cleared on trial timeout and on encoder
		/// session stop, and passed to PauseEncoder.
		/// </summary>
		Guid CurrentSession = Guid.Empty;
		bool IsOnPause = false;
		int CurrentPLPlaying = 0;
		bool IsTrial = false;
		/// <summary>
		/// Its value is sent as the command ID of the status reply when the first source starts,
		/// and it is tested for a TV schema start.
		/// </summary>
		CommandID CurrentPlayerCommand = CommandID.CmdNothing;
		/// <summary>
		/// Tested in XPSEC_OnNewSourceStart to choose between reporting a CD title and a file name.
		/// </summary>
		CommandID CurrentPlayerType = CommandID.CmdNothing;
		/// <summary>
		/// Set by the Next and Prev file commands so that later source changes report the name for
		/// that direction.
		/// </summary>
		PlayerActivity CurrentPlayerActivityCommand = PlayerActivity.FileNext;
		/// <summary>
		/// False until the first new-source event after a start, which is when the status reply is
		/// sent once.
		/// </summary>
		bool IsPlayerStarted  = false;
		Reminder LReminder;
		/// <summary>
		/// Read and then cleared by the first source start of a TV schema.
		/// </summary>
		string CurrentChannel = string.Empty;
		
			
		/// <summary>
		/// On first run, meaning no server name is stored, it saves the machine name as the server
		/// name and the IP flag as false.
		/// </summary>
		public EventsManager (ComunicatorSXClass ServerObject){
			CommonUtilsClass t = new CommonUtilsClass();
			t.REG_KEY = "XPlayStudio";
			
			//Check first run
			if (!t.RegExists(GlobalDeclarations.SERVER_NAME_KEY)){
				t.SaveReg(GlobalDeclarations.SERVER_NAME_KEY, SystemInformation.ComputerName);
				t.SaveReg(GlobalDeclarations.ISIP_KEY, false);
			}
			
			LReminder = new Reminder();
			XPServer = ServerObject;
			MPC = new MPlayerCore();
			MPC.OnTrackChanged += new MPlayerCore.TrackChanged(this.MPC_OnTrackChanged);
			// The timer starts here, so reminders are polled even before StartServer is called.
			EventTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.EventTimer_Tick);
			EventTimer.Start();
		}

		/// <summary>
		/// Each call builds a new encoder and subscribes this manager's handlers; any previous
		/// encoder object is not stopped here.
		/// </summary>
		void InitEncoder(EncoderCore.SessionInfo Session)
		{
			XPSEC = new EncoderCore(Session);
			this.XPSEC.OnSessionStop += new EncoderCore.ServerSessionStop(this.XPSEC_OnSessionStop);
			this.XPSEC.OnNewSourceStart += new EncoderCore.ServerSessionStop(this.XPSEC_OnNewSourceStart);
		}
		
		/// <summary>
		/// The encoder is stopped first, then DoExit is set so the reader loop ends after its
		/// current pass, then the communicator and the publisher are stopped.
		/// </summary>
		public void StopServer ()
		{
			if (XPSEC != null)
				this.XPSEC.StopEncoder();
			this.DoExit = true;
			this.XPServer.StopServer();
			if (this.SPub != null)
				this.SPub.StopThePresses();
		}
		
		public void StartServer () {
			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = "XPlayStudio";
			this.DoExit = false;
			string ServerName = "";
			string ServerPort = "";
			// Defaults are "localhost" and port 6608 when nothing is stored.
			ServerName = CU.ReadReg(GlobalDeclarations.SERVER_NAME_KEY, (object)"localhost").ToString();
			ServerPort = CU.ReadReg(GlobalDeclarations.SERVER_PORT_KEY, 6608).ToString();

			//Publish Port Service
			this.SPub = new ServicePublisher(new Guid(GlobalDeclarations.X_PLAY_STUDIO_UDP_SEARCH_ID));
			// The endpoint is published as "name,port", for example "localhost,6608".
			this.SPub.PublishServiceEndpoint(ServerName + "," + ServerPort, 1);

			XPServer.SystemType = OSType.Window9x;
			// This tests only whether the ISIP value exists, not what it holds; after the
			// constructor's first-run write it exists, so the name goes to HostName.
			if (CU.RegExists(GlobalDeclarations.ISIP_KEY)){
				XPServer.HostName = ServerName;
			}else{
				XPServer.HostIP = ServerName;
			}

			// Convert.ToInt32 throws FormatException if the stored port is not numeric.
			XPServer.HostPort = Convert.ToInt32(ServerPort);
			XPServer.AppType  = HostType.Server;
			// The stored key is GUID text with its dashes removed, so a 36-character GUID string
			// becomes 32 hex characters; on first start a new GUID is generated and saved first.
			if (CU.RegExists(GlobalDeclarations.SERVER_SECURITY_KEY)){
				XPServer.UserKey  = CU.ReadReg(GlobalDeclarations.SERVER_SECURITY_KEY).ToString().Replace("-", "");			
			}else {
				Guid Tick = Guid.NewGuid();
				CU.SaveReg(GlobalDeclarations.SERVER_SECURITY_KEY, Tick.ToString());
				XPServer.UserKey  = Tick.ToString().Replace("-", "");			
			}
			XPServer.SecurityEnabled = true;

			XPServer.StartServer();
						
			// A thread created this way is a foreground thread, so the process stays alive until
			// DoExit ends the loop.
			Thread t = new Thread(new ThreadStart(StartReader));
			t.Start();
		}
		
		private void StartReader(){
			// Counts loop passes in trial mode, not seconds. The limit is 300000 passes; since an
			// idle pass sleeps 3 ms, a fully idle server needs about 900 s or more, and passes
			// that handle messages count faster.
			int SecondTimer = 0;
			while (!this.DoExit) {
				if (this.IsTrial) {
					// Once over the limit, it stops the encoder, tells clients the trial is over,
					// sends an exit message, sets DoExit and disconnects hosts. It then shows a
					// MessageBox, which blocks this thread until it is dismissed, after which the
					// loop ends.
					if (SecondTimer > 300000) {
						if (this.XPSEC != null) {
							this.XPSEC.StopEncoder();
						}
						this.IsPlayerStarted = false;
						this.SendCommand(this.XPServer, CommandID.CmdTrialIsOver);
						this.CurrentSession = Guid.Empty;
						this.SendCommand(this.XPServer, CommandID.CmdExitAppMessage, "Trial Version", "This is a trial version. To try again please restart the Server application");
						this.DoExit = true;
						this.XPServer.DisconnectHosts();
						MessageBox.Show("This is a trial version. To try again please restart the Server application", "Trial Version");
					} else {
						SecondTimer += 1;
					}
				}
				// Only one message is taken per pass.
				if (this.XPServer.ReadQueue.Count > 0) {
					MessageClass Msg = (MessageClass)XPServer.ReadQueue.Dequeue();
					// One message can carry several commands, and they are handled in order.
					CommandBuilder CM = new CommandBuilder(Msg.ReadMessage());
					for (int x = 0; x < CM.GetCommand.Length; x++) {
						// IDs without a case are ignored.
						switch ((CommandID)CM.GetCommand[x].ComType) {
							case CommandID.CmdGetSecurityKey:
								// The item payload is taken as bytes, and the command's own ID is
								// passed too because GetSecurityKey builds its ciphers from it.
								this.GetSecurityKey((byte[])CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemBit, CM.GetCommand[x].CommandID, Msg.ConnectionID);
								break;
							// Three outcomes. With no stored DEVICEID, the received ID is saved
							// and trial mode is turned on. With a stored ID and ValidateIsTrial
							// true, a matching stored ID turns trial mode on and any other ID
							// disconnects all hosts. With ValidateIsTrial false, the received ID
							// overwrites the stored one and trial mode is off. The item value must
							// be GUID text.
							case CommandID.CmdValidateIsTrialWin:
								CommonUtilsClass CU = new CommonUtilsClass();
								GlobalDeclarations GD = new GlobalDeclarations();
								CU.REG_KEY = "XPlayStudio";
								if (CU.RegExists("DEVICEID")) {
									if (GD.ValidateIsTrial(Guid.Parse(CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue))) {
										if (Guid.Parse(CU.ReadReg("DEVICEID").ToString()) == Guid.Parse(CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue)) {
											this.IsTrial = true;
										} else {
											this.XPServer.DisconnectHosts();
										}
									} else {
										CU.SaveReg("DEVICEID", CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue);
										this.IsTrial = false;
									}
								} else {
									this.IsTrial = true;
									CU.SaveReg("DEVICEID", CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue);
								}
								break;
							case CommandID.CmdGetCDList:
								this.GetCDList();
								break;
							case CommandID.CmdStopEncoder:
								if (XPSEC != null) {
									this.XPSEC.StopEncoder();
								}
								break;
							case CommandID.CmdFilesGetInRootTree:
								this.GetFilesList();
								break;
							case CommandID.CmdFilesGetInFolder:
								this.GetIntoFolder(CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue);
								break;
							case CommandID.CmdSetCDList:
								// The item value must be integer text; it is stored as the default
								// CD drive.
								this.SetCDDrive(System.Convert.ToInt32(CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue));
								break;
							case CommandID.CmdGetProfileList:
								this.GetProfileList();
								break;
							case CommandID.CmdGetPlayListToplevel:
								this.GetPlayListTopLevel();
								break;
							case CommandID.CmdGetPlayListItems:
								this.GetPlayListItems(CM.GetComItemByID(System.Guid.Parse(CM.GetCommand[x].CommandID))[0].ItemValue);
								break;
							case CommandID.CmdCDGetDefault:
								this.GetDefaultCD();
								break;
							case CommandID.CmdCDPlay:
								this.CDPanelCommand(CommandID.CmdCDPlay, CM);
								break;
							case CommandID.CmdCDPrev:
								this.CDPanelCommand(CommandID.CmdCDPrev, CM);
								break;
							case CommandID.CmdCDSearch:
								this.CDPanelCommand(CommandID.CmdCDSearch, CM);
								break;
							case CommandID.CmdCDNext:
								this.CDPanelCommand(CommandID.CmdCDNext, CM);
								break;
							case CommandID.CmdCDPause:
								this.CDPanelCommand(CommandID.CmdCDPause, CM);
								break;
							case CommandID.CmdCDStop:
								this.CDPanelCommand(CommandID.CmdCDStop, CM);
								break;
							case CommandID.CmdPing:
								// A ping is answered with "Passed".
								this.SendCommand(this.XPServer, CommandID.CmdPing, "Passed", "Passed");
								break;
							case CommandID.CmdAuxGetSchemaID:
								this.GetAUXSchemaName();
								break;
							case CommandID.CmdAuxGetVideoSourceID:
								this.GetVideoSource();
								break;
							case CommandID.CmdAuxGetAudioSourceID:
								this.GetAudioSource();
								break;
							case CommandID.CmdAuxGetVideoInputID:
								this.GetVideoInput(CM);
								break;
							case CommandID.CmdAuxGetSchemaInformation:
								this.GetAUXSchemaInfo(CM);
								break;
							case CommandID.CmdPlayPlayList:
								// The boolean selects the private variant of playlist and file
								// playback.
								this.PlayPlayList(CM, false);
								break;
							case CommandID.CmdPlayFile:
								this.PlayFile(CM, false);
								break;
							case CommandID.CmdPrivPlayFile:
								this.PlayFile(CM, true);
								break;
							case CommandID.CmdPrivPlayPlayList:
								this.PlayPlayList(CM, true);
								break;
							case CommandID.CmdGetCurrentCDTitleID:
								this.SendCurrentMediaName(PlayerActivity.CDNext, string.Empty, false);
								break;
							case CommandID.CmdGetCurrentFileNameID:
								this.SendCurrentMediaName(PlayerActivity.FileNext, string.Empty, false);
								break;
							case CommandID.CmdFilesPlay_Next:
								// The direction is recorded before moving the encoder so that the
								// following new-source event reports the matching name.
								this.CurrentPlayerActivityCommand = PlayerActivity.FileNext;
								if (XPSEC != null) this.XPSEC.NextSourceEncoder();
								break;
							case CommandID.CmdFilesPlay_Prev:
								this.CurrentPlayerActivityCommand = PlayerActivity.FilePrev;
								if (XPSEC != null) this.XPSEC.PrevSourceEncoder();
								break;
							case CommandID.CmdFilesPlay_Pause:
								if (XPSEC != null) this.XPSEC.PauseEncoder(this.CurrentSession);
								break;
							case CommandID.CmdFilesPlay_UnPause:
								if (XPSEC != null) this.XPSEC.PauseEncoder(this.CurrentSession);
								break;
							case CommandID.CmdFilesPlay_Stop:
								this.StopSession();
								break;
							case CommandID.CmdAuxPause:
								if (XPSEC != null) XPSEC.PauseEncoder(CurrentSession);
								break;
							case CommandID.CmdAuxPlay:
								this.PlayAUX(CM);
								break;
							case CommandID.CmdAuxStop:
								this.StopSession();
								break;
							case CommandID.CmdTVGetCurrentSchemaID:
								this.TVPanelCommand(CommandID.CmdTVGetCurrentSchemaID, CM);
								break;
							case CommandID.CmdTVGetChannel:
								this.TVPanelCommand(CommandID.CmdTVGetChannel, CM);
								break;
							case CommandID.CmdTVUp:
								this.TVPanelCommand(CommandID.CmdTVUp, CM);
								break;
							case CommandID.CmdTVDown:
								this.TVPanelCommand(CommandID.CmdTVDown, CM);
								break;
							case CommandID.CmdTVGetFullListID:
								this.TVPanelCommand(CommandID.CmdTVGetFullListID, CM);
								break;
						}
					}
						
				}else {
					// A short sleep when the queue is empty keeps the loop from spinning.
					Thread.Sleep(3);
				}
			}
		}
		
		#region Shared Event
					
		/// <summary>
		/// "~ROOT~" is the sentinel for the drive list. For a real folder, three rows go in front
		/// of its contents. Row 0 holds the folder path and points to root. Row 1 is ".Root.". Row
		/// 2 is "..Up.." and points to the parent, or to root when there is none: "C:\Music" gives
		/// "C:\", while "C:\" itself has no parent and gives "~ROOT~".
		/// </summary>
		private void GetIntoFolder(string FolderName){
			if (FolderName != "~ROOT~"){
				DsLookup DS = this.GetFolderFiles(FolderName);
				
				if (DS != null){			
					DirectoryInfo DI = new DirectoryInfo(FolderName);
					DsLookup.TLookupRow r = DS.TLookup.NewTLookupRow();
					r.LName = FolderName;
					r.lValue = "~ROOT~";
					r.IsFolder = false;
						
					DS.TLookup.Rows.InsertAt(r, 0);
					
					r = DS.TLookup.NewTLookupRow();
					r.LName = ".Root.";
					r.lValue = "~ROOT~";
					r.IsFolder = true;
						
					DS.TLookup.Rows.InsertAt(r, 1);	
	
					r = DS.TLookup.NewTLookupRow();
					r.LName = "..Up..";
					if (Directory.GetParent(FolderName) != null){
						r.lValue = DI.Parent.FullName;	
					}else {
						r.lValue = "~ROOT~";
					}
					r.IsFolder = true;
						
					DS.TLookup.Rows.InsertAt(r, 2);	
						
					this.SendCommand(this.XPServer, CommandID.CmdFilesGetInFolder, "GetIntoFolder",  DS.GetXml());
					
				}else {
					// A missing or unreadable folder makes it resend the drive list first and then
					// an error message.
					this.GetFilesList();
					this.SendCommand(this.XPServer, CommandID.CmdError, "ErrorMessage",  "Media not ready.");
				}
			}else {
				this.GetFilesList();
			}
		}

		/// <summary>
		/// Lists only the folder's immediate entries, subfolders first and then files. It returns
		/// null when the folder does not exist or reading it is denied; other IO exceptions
		/// propagate to the caller.
		/// </summary>
		private DsLookup GetFolderFiles (string FolderName) {
			DirectoryInfo DI = new DirectoryInfo(FolderName);
			DsLookup.TLookupRow r = null;

			if (DI.Exists){
				
				DsLookup DS	 = new DsLookup();
				DirectoryInfo[] Directorys;
				FileInfo [] Files;
				try {
					Directorys = DI.GetDirectories();
					Files = DI.GetFiles();
				} catch (UnauthorizedAccessException) {
					// A folder the server may not read is answered as one that is not there.
					return null;
				}
	
				foreach (DirectoryInfo Folder in Directorys){
					r = DS.TLookup.NewTLookupRow();
					// Path.GetFileName on a full folder path yields its last segment, for example
					// "Music" from "C:\Music".
					r.LName = Path.GetFileName(Folder.FullName);
					r.lValue = Folder.FullName;
					r.IsFolder = true;
					DS.TLookup.AddTLookupRow(r);
				}
	
				foreach (FileInfo File in Files){
					r = DS.TLookup.NewTLookupRow();
					r.LName = File.Name;
					r.lValue = File.FullName;
					r.IsFolder = false;
					DS.TLookup.AddTLookupRow(r);
				}
				return DS;
			}else{
				return null;
			}
		}
		
		/// <summary>
		/// Each logical drive becomes a folder row labelled with its volume label, for example "C:\
		/// (System)" with the value "C:\".
		/// </summary>
		private void GetFilesList(){
			DsLookup DS = new DsLookup();
			String[] DriveDir =  Directory.GetLogicalDrives();
			VolumeInfo VI;
			DsLookup.TLookupRow r;
			
			foreach (string subFolder in DriveDir) {
				VI = new VolumeInfo(new Uri(new Uri("file:///"), subFolder));
			    r = DS.TLookup.NewTLookupRow();
			    r.LName = subFolder + " (" + VI.Label +")";
			    r.lValue = subFolder;
				r.IsFolder = true;
				DS.TLookup.AddTLookupRow(r);
			}
			
			this.SendCommand(this.XPServer, CommandID.CmdFilesGetInRootTree, "GetFilesFirst", DS.GetXml());
		}

		/// <summary>
		/// Win32 volume query, called through P/Invoke.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
		static extern long GetVolumeInformation(
			string PathName,
			StringBuilder VolumeNameBuffer,
			UInt32 VolumeNameSize,
			ref UInt32 VolumeSerialNumber,
			ref UInt32 MaximumComponentLength,
			ref UInt32 FileSystemFlags,
			StringBuilder FileSystemNameBuffer,
			UInt32 FileSystemNameSize);
		
		/// <summary>
		/// The call's result is not checked, so if the call fails, the buffer stays empty and an
		/// empty label is returned.
		/// </summary>
		string GetVolumeLabel(string DriveLetter)
		{
			UInt32 i = 0;
			UInt32 j = 0;
			StringBuilder sVolLabel = new StringBuilder(256);
			UInt32 flags = 0;
			StringBuilder sFileSystem = new StringBuilder(256);
			GetVolumeInformation(DriveLetter, sVolLabel, (UInt32)sVolLabel.Capacity, ref i,
			                     ref j, ref flags, sFileSystem, (UInt32)sFileSystem.Capacity);
			return sVolLabel.ToString();
		}

		/// <summary>
		/// Takes an int so that a stored command ID can be passed; the reply carries the status
		/// "0".
		/// </summary>
		private void SendStatusOK (int CommandID) {
			this.SendCommand(this.XPServer, (Com.Beltetro.RD.XPlayCommander.XPlayCommands.CommandID)CommandID, "Status", 0.ToString());
		}
		
		private void GetPlayList(){
			this.SendCommand(this.XPServer, CommandID.CmdGetPlayList, "PlayList", this.MPC.GetPlaylistXML());
		}

		private void GetPlayListTopLevel(){
			// The player's data is refilled before the top-level XML is read from it.
			this.MPC.CleanAndFillDs();
			this.SendCommand(this.XPServer, CommandID.CmdGetPlayListToplevel, "PlayList", this.MPC.GetPlaylistTopLevelXML());
		}
		
		private void GetPlayListItems(string PlayListID){
			this.SendCommand(this.XPServer, CommandID.CmdGetPlayListItems, "PlayListItems", this.MPC.GetItemByPlayListIDXML(PlayListID));
		}

		/// <summary>
		/// Saves the drive index; GetDefaultCD reads it back and returns -1 when none is stored.
		/// </summary>
		private void SetCDDrive (int CDID)	{
			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = "XPlayStudio";
			CU.SaveReg(GlobalDeclarations.CD_KEY, CDID);
		}

		private void GetDefaultCD () {
			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = "XPlayStudio";
			this.SendCommand(this.XPServer,  CommandID.CmdCDGetDefault, "DefaultCD", CU.ReadReg(GlobalDeclarations.CD_KEY, -1).ToString());
		}
	
		/// <summary>
		/// The first cipher is built from the request command ID's 16 bytes and the same bytes
		/// reversed. The reply uses a new command ID, and a second cipher built the same way from
		/// that ID encrypts the stored security key as UTF-16 bytes. When no key is stored, an
		/// empty byte array is sent.
		/// </summary>
		private void GetSecurityKey(byte[] DeviceID, string CommandID, Guid ConnectionID) {
			byte[] Par2 = Guid.Parse(CommandID).ToByteArray();
			Array.Reverse(Par2, 0, Par2.Length);
			Com.Beltetro.RD.Core.CommonUtils.Security.DESBaseSecurityClass DasD = new Com.Beltetro.RD.Core.CommonUtils.Security.DESBaseSecurityClass(Guid.Parse(CommandID).ToByteArray(), Par2);
			DasD.DecryptToString(DeviceID);

			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = "XPlayStudio";

			byte[] Key;
			CommandBuilder CB = new CommandBuilder((int)Com.Beltetro.RD.XPlayCommander.XPlayCommands.CommandID.CmdGetSecurityKey);
			Par2 = CB.GetLastCommandID.ToByteArray();
			Array.Reverse(Par2, 0, Par2.Length);
			DasD = new Com.Beltetro.RD.Core.CommonUtils.Security.DESBaseSecurityClass(CB.GetLastCommandID.ToByteArray(), Par2);

			if (CU.RegExists(GlobalDeclarations.SERVER_SECURITY_KEY)) {
				Key = DasD.Encrypt(System.Text.Encoding.Unicode.GetBytes(CU.ReadReg(GlobalDeclarations.SERVER_SECURITY_KEY).ToString()));
			} else {
				Key = new byte[0];
			}

			CB.AddItem(CB.GetLastCommandID, string.Empty, Key);
			MessageClass Msg = new MessageClass(MessageType.Text);
			Msg.SendMessage(CB.CommandXML);
			XPServer.WriteQueue.Enqueue(Msg);
		}
		
		#region Events Handlers

		/// <summary>
		/// Acts only while a player is started; it sends CmdTrialIsOver as the stop notice and
		/// clears the session.
		/// </summary>
		private void XPSEC_OnSessionStop(object sender, EventArgs e)
		{
			if (this.IsPlayerStarted) {
				this.IsPlayerStarted = false;
				this.SendCommand(this.XPServer, CommandID.CmdTrialIsOver);
				this.CurrentSession = Guid.Empty;
			}
		}

		/// <summary>
		/// On the first source after a start, it sends the status once, then reports a TV channel,
		/// a CD title or a file name according to the current command or type; any other type sends
		/// only the status. On later sources, a CD play reports the CD title, and otherwise the
		/// name follows the last Next or Prev direction.
		/// </summary>
		private void XPSEC_OnNewSourceStart(object sender, EventArgs e)
		{
			if (IsPlayerStarted == false) {
				this.SendStatusOK((int) this.CurrentPlayerCommand);
				this.IsPlayerStarted = true;
				if ((this.CurrentPlayerCommand == CommandID.CmdStartTVSchema)) {
					this.SendCurrentMediaName(PlayerActivity.TVChannel, this.CurrentChannel, false);
					this.CurrentChannel = string.Empty;
					return;
				} else if ((this.CurrentPlayerType == CommandID.CmdCDPlay)) {
					this.SendCurrentMediaName(PlayerActivity.CDNext, string.Empty, true);
					return;
				} else if ((this.CurrentPlayerType == CommandID.CmdPlayFile)) {
					this.SendCurrentMediaName(PlayerActivity.FileNext, string.Empty, true);
					return;
				}
			} else {
				if ((CurrentPlayerType == CommandID.CmdCDPlay)) {
					this.SendCurrentMediaName(PlayerActivity.CDNext, string.Empty, true);
					return;
				} else {
					this.SendCurrentMediaName(this.CurrentPlayerActivityCommand, string.Empty, true);
				}
			}

	
		}
		
		/// <summary>
		/// The argument must be a boxed PlayerActivity or int, otherwise the cast throws.
		/// </summary>
		private void SendCommand(object CommandID){
			this.SendCurrentMediaName((PlayerActivity)CommandID, string.Empty, true);
		}		
						
		/// <summary>
		/// Track changes are reported as CD titles, and only while a player is started.
		/// </summary>
		private void MPC_OnTrackChanged(object sender, EventArgs e)
		{
			if (this.IsPlayerStarted) {
				this.SendCurrentMediaName(PlayerActivity.CDNext, string.Empty, true);
			}
		}
		
		/// <summary>
		/// Every reminder returned on a tick is handed to ReminderEvent in turn.
		/// </summary>
		private void EventTimer_Tick(object sender, EventArgs e)
		{
			ArrayList Ret = this.LReminder.GetReminders();
			foreach (Reminder.ReminderInfo Remonder in Ret) {
				this.ReminderEvent(Remonder);
			}
		}
		
		private static readonly Mutex mut = new Mutex();
		/// <summary>
		/// Only TranSchemaChange reminders act, by casting ReturnPar through int to a
		/// PlayerActivity; any exception is swallowed.
		/// </summary>
		public void ReminderEvent(Reminder.ReminderInfo RemInfo)
		{
			try			
			{
				ReminderType Rem = RemInfo.RemType;
				if (Rem == ReminderType.TranSchemaChange) {
					this.SendCurrentMediaName((PlayerActivity)((int)RemInfo.ReturnPar), string.Empty, true);
				}
			}
			catch
			{
			}
		}
				
		#endregion 
		
		#region Senders
		
		/// <summary>
		/// Each sender builds a command for the ID, adds its items under the builder's last command
		/// ID, wraps the XML in a text message and enqueues it, and the communicator sends it
		/// later.
		/// </summary>
		public void SendCommand(ComunicatorSXClass ClientCom, CommandID CommID, ArrayList Comands)
		{
			CommandBuilder CB = new CommandBuilder((int)CommID);
			MessageClass Msg = new MessageClass(MessageType.Text);
			CB.AddItem(CB.GetLastCommandID, Comands);
			Msg.SendMessage(CB.CommandXML);
			ClientCom.WriteQueue.Enqueue(Msg);
		}
				
		public void SendCommand(ComunicatorSXClass ClientCom, CommandID CommID, string ItemName, string ItemValue)
		{
			
			CommandBuilder CB = new CommandBuilder((int)CommID);
			MessageClass Msg = new MessageClass(MessageType.Text);
			
			CB.AddItem(CB.GetLastCommandID, ItemName, ItemValue);
			Msg.SendMessage(CB.CommandXML);
			ClientCom.WriteQueue.Enqueue(Msg);
		}

		/// <summary>
		/// Sends a command with no items.
		/// </summary>
		public void SendCommand(ComunicatorSXClass ClientCom, CommandID CommID){
			CommandBuilder CB = new CommandBuilder((int)CommID);
			MessageClass Msg = new MessageClass(MessageType.Text);
			Msg.SendMessage(CB.CommandXML);
			ClientCom.WriteQueue.Enqueue(Msg);
		}
		#endregion

		#endregion 
			
		
	}
}
