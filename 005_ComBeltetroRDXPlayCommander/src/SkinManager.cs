/*
 * Drives a skinned remote-control client for a media streaming server. Taps on the skin are turned
 * into key names and routed through ActionBL, which switches screens, saves settings and sends
 * commands, while ReceivedEvent parses server replies to fill the form's lists or react to
 * playback and error events. Play, stop, next, previous and pause are translated per session type
 * (CD, File, AUX, TV), so CurrentSessionType has to be set when a session starts. One Reminder
 * instance carries all timers: the panel hide delay, the delayed send of typed channel digits, the
 * screen restore after streaming stops, and a keep-alive chain that polls the server and
 * reconnects. Once the player starts, the form shrinks to a 150-pixel panel at the bottom of the
 * screen, writes an ASX file that points at the server stream and launches it, and goes back to
 * full size when streaming stops.
 */
#region Using directives

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections;
using Com.Beltetro.RD.Common;
using Com.Beltetro.RD.Core.Communcations;
using Microsoft.WindowsCE.Forms;

#endregion

namespace Com.Beltetro.RD.XPlayCommander
{
	/// <summary>
	/// The skin key names, GetKey(X,Y), InitScreen, SendCommand, the config key names and
	/// SessionType are used here without qualification, so they come from SkinHelper. This class
	/// only decides which of them to call, in what order and on which event.
	/// </summary>
	public class SkinManager : SkinHelper
	{

		/// <summary>
		/// Windows CE exposes these window functions from CoreDll. Window handles are carried as
		/// int and are used only to restore, minimize and raise the main form, which is found by
		/// its title.
		/// </summary>
		[DllImport("CoreDll")]
		public static extern int FindWindow(string className, string WindowsName);
		[DllImport("CoreDll")]
		public static extern bool SetForegroundWindow(int hWnd);
		[DllImport("CoreDll")]
		public static extern bool ShowWindow(int hwnd, int nCmdShow);

		private Mutex NewCommMutex = new Mutex();
		/// <summary>
		/// Top edge of the player panel, which is 150 pixels high, so the panel ends at the bottom
		/// of the working area. For a working area whose bottom is 300, PanelTop is 150.
		/// </summary>
		private int PanelTop = Screen.PrimaryScreen.WorkingArea.Bottom - 150;
		/// <summary>
		/// Top edge used when only the media info strip should show. With a working-area bottom of
		/// 300 this is 250, which leaves the lowest 50 pixels of the 150-pixel panel on screen.
		/// </summary>
		private int MediaInfoTop = Screen.PrimaryScreen.WorkingArea.Bottom - 50;
		/// <summary>
		/// Chooses which command family the PC* helpers return. It stays None until a
		/// media-selection button or MPPLAY sets it, and every player button maps to Unknown while
		/// it is None.
		/// </summary>
		private SessionType CurrentSessionType = SessionType.None;
		/// <summary>
		/// True only while HidePanel(false) has shown the full panel. It decides whether a media
		/// info update may move the form down to the info strip.
		/// </summary>
		private bool IsPanelOnTop = false;
		/// <summary>
		/// Set by the play responses and cleared by RestoreScreen. Media info is only popped up
		/// while a player session is running.
		/// </summary>
		private bool IsPlayerStarted = false;
		/// <summary>
		/// Backing field for IsConnected. It is set by a successful connect or reconnect and
		/// cleared by a failed reconnect or by any keep-alive reminder that arrives after the
		/// session was marked disconnected.
		/// </summary>
		private bool isConnected = false;
		/// <summary>
		/// Reopened from the application path before most reads and writes, so each step works from
		/// a fresh ConfigClass. InitPanel and the response handlers reuse whatever instance is
		/// current at that moment.
		/// </summary>
		private ConfigClass ConfObj;
		/// <summary>
		/// LocalCom owns the connection, and ClientCom is the command channel taken from it after a
		/// successful Connect. Every SendCommand call in this class goes through ClientCom.
		/// </summary>
		public LocalCommunications LocalCom = null;
		public ComunicatorSXClass ClientCom;
		public bool IsTrial = false;
		/// <summary>
		/// True while the tree shows the computer's folders and false while it shows the server's
		/// current playlist. MPPLAY uses it to pick the Files or non-Files start command, and the
		/// stop and error restores use it to pick which list key to redraw.
		/// </summary>
		public bool IsFiles = false;
		private frmCommander MForm;
		/// <summary>
		/// Reminder ids kept so that a pending reminder can be cancelled before a new one replaces
		/// it. PanelReminderID is the hide timer for the panel, and ChannelReminderID is the
		/// delayed send of typed channel digits.
		/// </summary>
		private Guid CDReminderID;
		private Guid PanelReminderID;
		private Guid ChannelReminderID;
		private WaveCore WaveCoreObj;
		/// <summary>
		/// Holds one parsed playlist document between ReceivedEvent and LocalEvent. Each LocalEvent
		/// handler replaces it with an empty DataSet after reading it.
		/// </summary>
		private DataSet dsPlayList;
		/// <summary>
		/// Internal actions that LocalEvent dispatches on. Members that have no case in LocalEvent
		/// do nothing when raised.
		/// </summary>
		private enum LocalEvents
		{
			None = 0,
			PanelHide = 1,
			PanelShow = 2,
			StreamingStop = 3,
			ProcessPlayList = 4,
			ProcessPlayListItems = 5,
			ProcessNonTVPlay = 6,
			ProcessTVPlay = 7,
			ProcessMediaEnded = 8,
			BringToFront = 9,
			ProcessNext = 10,
			ProcessPrev = 11,
			ProcessMediaInfo = 12,
			ProcessOPT1Init = 13
		}
		/// <summary>
		/// The single timer source for this class. Remind returns an id that Remove and ClealByType
		/// can cancel, and fired reminders are handled in ReminderEvent according to their type.
		/// </summary>
		public Reminder TempRm = new Reminder();

		/// <summary>
		/// CurrentChannel starts empty so that the first channel digit begins a new number, not an
		/// append to a stale one.
		/// </summary>
		public SkinManager(frmCommander MainForm) : base()
		{
			this.WaveCoreObj = new WaveCore();
			CurrAppStatus.CurrentChannel = string.Empty;
			this.MForm = MainForm;
			this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
		}

		/// <summary>
		/// Hardware key events from the form's key hook. ShowPlayer reopens the panel, while Next
		/// and Prev are replayed as the panel's next and previous track buttons, so they follow the
		/// current session type. Every other event is ignored.
		/// </summary>
		public void ProcessKHook(KeyHook.KHEventType KHEvent)
		{
			switch (KHEvent)
			{
				case KeyHook.KHEventType.ShowPlayer:
					LocalEvent(LocalEvents.PanelShow);
					break;
				case KeyHook.KHEventType.Next:
					LocalEvent(LocalEvents.ProcessNext);
					break;
				case KeyHook.KHEventType.Prev:
					LocalEvent(LocalEvents.ProcessPrev);
					break;
				default:
					break;
			}

		}
	
		public bool IsConnected
		{
			get { return this.isConnected ; }
		}

		/// <summary>
		/// Resolves the skin key under the tap point through the base GetKey. On key down it
		/// appends "KD", so a down event only reaches a specific case in ActionBL when a constant
		/// with that suffix exists, and otherwise it goes to the default branch. The key name is
		/// returned either way.
		/// </summary>
		public string GetKey(int X, int Y, bool IsKeyUp)
		{
			if(IsKeyUp)
				return ActionBL(this.GetKey(X,Y), IsKeyUp);
			else
				return ActionBL(this.GetKey(X,Y) + "KD",IsKeyUp);			
		}
	
		/// <summary>
		/// Central dispatcher for skin keys. Each case usually calls InitScreen first for the
		/// screen being left and then for the target screen, and may send a server command. Replies
		/// arrive later through ReceivedEvent, so most cases only start an exchange. Any exception
		/// resets the cursor, and Key is returned whether or not the action succeeded.
		/// </summary>
		public string ActionBL(string Key, bool IsKeyUp)
		{
			string profile = string.Empty;
			string ConfigValue = string.Empty;
			ArrayList pars = null;
			try
			{
				switch (Key)
				{
					case SKIN_BUTTON_CNCONNECT:
						Cursor.Current = Cursors.WaitCursor;
						// The flag is raised before Connect so the keep-alive chain sees a live
						// session. The failure branch lowers it again.
						CurrAppStatus.SYSConIsConnected = true;
						LocalCom = new LocalCommunications();
						if(LocalCom.Connect())
						{
							this.isConnected= true;
							ClientCom = LocalCom.GetComClass;
							
							// User info is sent first, then the app selection screen is shown,
							// then the device id is sent. The keep-alive chain starts only after
							// the command channel is in place.
							SendCommand(ClientCom, XPlayCommands.CommandID.SendUserInfo, string.Empty, string.Empty);
							InitScreen(SKIN_APPSEL, this.MForm , ClientCom, true, GlobalDeclarations.Skins.AppSelection);
							GlobalDeclarations G = new GlobalDeclarations();
							SendCommand(ClientCom, XPlayCommands.CommandID.SetHandHeldIP, "DeviceID", G.GetDeviceID());
							// Starts the connection check chain, as a reconnect at CTEST4 does.
							CurrAppStatus.SYSConReminderID = TempRm.Remind(ReminderType.Connect,"CTEST1",5000);
						}
						else
						{
							Cursor.Current = Cursors.Default;
							CurrAppStatus.SYSConIsConnected = false;
							this.isConnected = false;
							InitScreen(SKIN_CONNECT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Connect);
							MessageBox.Show("Server not found. Please start Server application or check server name and port", 
								"Error", 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Error, 
								MessageBoxDefaultButton.Button1);
						}
						Cursor.Current = Cursors.Default;
						break;
					//Connect
					case SKIN_CONNECT:
						// Redraws the connect screen without leaving it.
						InitScreen(SKIN_CONNECT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Connect);
						break;
						//Options
					case SKIN_BUTTON_CNOPTIONS:
						Cursor.Current = Cursors.WaitCursor;
						// The wait cursor set here is reset later by a reply handler or a later
						// button, because this case only changes the screen.
						InitScreen(SKIN_OPTION2, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options2);
						break;
						//About
					case SKIN_BUTTON_CNABOUT:
						InitScreen(SKIN_ABOUT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.About);
						break;
						//About Close
					case SKIN_BUTTON_ABCLOSE:
						// The About screen is drawn once more with the release state before the
						// connect screen replaces it. Cancel, OK and Next on the options screens
						// follow the same two-call pattern.
						InitScreen(SKIN_ABOUT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.About);
						
						InitScreen(SKIN_CONNECT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Connect);
						break;
						//Options2 Cancel
					case SKIN_BUTTON_OP2CANCEL:
						InitScreen(SKIN_OPTION2, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options2);
						// The soft input panel is turned off when leaving the server options
						// screen, whether the options were cancelled or saved.
						this.MForm.inputPanel1.Enabled = false;

						InitScreen(SKIN_CONNECT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Connect);
						break;
					case SKIN_BUTTON_OP2OK:
						InitScreen(SKIN_OPTION2, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options2);
						this.MForm.inputPanel1.Enabled = false;
						// Saved after the options screen is redrawn and before the connect screen
						// is shown. The next Connect therefore reads the new server name and port.
						this.SaveServerInfo();
						InitScreen(SKIN_CONNECT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Connect);
						break;
					case SKIN_BUTTON_OP2SEARCH:
						InitScreen(SKIN_OPTION2, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options2);
						ServiceLocator serviceLocator;
						serviceLocator = new ServiceLocator();
						try
						{
							Cursor.Current = Cursors.WaitCursor;
							ArrayList servers;
							// Waits up to 5000 for answers to the search id. Any exception leaves
							// the list as it was and is swallowed.
							servers = serviceLocator.LocateService(new Guid(GlobalDeclarations.X_PLAY_STUDIO_UDP_SEARCH_ID), 5000);
							if(this.MForm.lvServersAround.Items.Count >0)
							{
								this.MForm.lvServersAround.Items.Clear();
							}
							if(servers.Count == 0)
							{
                                MessageBox.Show("Server not found. Please start X-Play Studio Server application");
							}
							else
							{
								this.MForm.lvServersAround.Items.Clear();
								for (int i=0; i< servers.Count; i++)
								{
 									// Each server answer is split on commas into the columns of
 									// one row. For example, "host,5000" becomes a two-column item.
 									this.MForm.lvServersAround.Items.Add(new ListViewItem(((string)servers[i]).Split(new char[1]{','}))) ;
								}
							}
							Cursor.Current = Cursors.Default;
						}
						catch
						{
						}
						break;
					case SKIN_BUTTON_OP1CANCEL:
						// Options1 is opened from media selection, so both Cancel and OK return
						// there. Only OK stores the values.
						InitScreen(SKIN_OPTION1, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options1);
						InitScreen(SKIN_MEDIASELECTION , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.MediaSelection);
						break;
					case SKIN_BUTTON_OP1OK:
						InitScreen(SKIN_OPTION1, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options1);
						this.SaveOptions();
						InitScreen(SKIN_MEDIASELECTION , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.MediaSelection);
						break;
					case SKIN_BUTTON_OP2NEXT:
						InitScreen(SKIN_OPTION2, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options2);
						InitScreen(SKIN_OPTION1, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options1);
						break;
					case SKIN_BUTTON_ASTOTALIN:
						InitScreen(SKIN_APPSEL , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.AppSelection);
						MessageBox.Show("Coming soon. Please visit our website for more information at www.beltetro.example");
						break;
					case SKIN_BUTTON_ASXPLAY:
						InitScreen(SKIN_APPSEL , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.AppSelection);
						InitScreen(SKIN_MEDIASELECTION , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.MediaSelection);
						// Profiles are requested as soon as media selection shows. The reply fills
						// the default CD list on the options screen.
						SendCommand(ClientCom,XPlayCommands.CommandID.GetProfiles);
						break;
					case SKIN_BUTTON_ASDISCON:
					
						// The flag is lowered before the disconnect, so a keep-alive reminder
						// still pending falls into the else branch of ReminderEvent and marks the
						// session disconnected.
						CurrAppStatus.SYSConIsConnected = false;
						InitScreen(SKIN_APPSEL , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.AppSelection);
						this.ClientCom.DisconnectHosts();
						InitScreen(SKIN_CONNECT , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Connect);
						Cursor.Current = Cursors.Default;
						break;
					case SKIN_BUTTON_MPPLAY:
						Cursor.Current = Cursors.WaitCursor;
						// The port and profile are read from a fresh config on each start, so
						// changes saved on the options screen apply at once. The defaults are
						// "8080" and an empty profile.
						this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
						ConfigValue = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_STREAMING_PORT,"8080");
						profile = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_DEFAULT_PROFILE,"");
						pars = new ArrayList();
						CommandBuilder.BuildCommandItems(ref pars,"StreamingPort", ConfigValue);
						CommandBuilder.BuildCommandItems(ref pars,GlobalDeclarations.CONFIG_DEFAULT_PROFILE, profile);
						// A node without children is a single item, and a node with children is a
						// playlist, because playlists and folders get a "Loading ..." child when
						// they are added. With no selected node, the property access throws and
						// the catch returns Key.
						if(this.MForm.edPlayList.SelectedNode.Nodes.Count == 0)
						{
							CommandBuilder.BuildCommandItems(ref pars,"ItemID",this.MForm.edPlayList.SelectedNode.Tag.ToString());
							if(!IsFiles)
								SendCommand(ClientCom, XPlayCommands.CommandID.StartPlayerMedia,pars);
							else
								SendCommand(ClientCom, XPlayCommands.CommandID.StartPlayerMediaFiles,pars);
						}
						else
						{
							CommandBuilder.BuildCommandItems(ref pars,"PlayListID",this.MForm.edPlayList.SelectedNode.Tag.ToString());
							if(!IsFiles)
								SendCommand(ClientCom, XPlayCommands.CommandID.StartPlayerPlayList,pars);
							else
								SendCommand(ClientCom, XPlayCommands.CommandID.StartPlayerPlayListFiles,pars);
						}
						// The session type is set after the start command, so a failure while
						// building or sending the command leaves the previous type in place.
						CurrentSessionType = SessionType.File;
						break;
					case SKIN_BUTTON_MPCANCEL:
						Cursor.Current = Cursors.Default;
						InitScreen(SKIN_MEDIASELECTION , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.MediaSelection);
						break;
					case SKIN_BUTTON_MPFILES:
						{
							// The tree is cleared and shows a placeholder until
							// SendMyComputerFilesAndFolders arrives and rebuilds it.
							IsFiles = true;
							this.MForm.edPlayList.Nodes.Clear();
							TreeNode node = new TreeNode("Loading ...");
							this.MForm.edPlayList.Nodes.Add(node);
							this.SendCommand(ClientCom,XPlayCommands.CommandID.GetMyComputerLocalFolders);
						}
						break;

					case SKIN_BUTTON_MPMPLAYER:
						{
							// Here the request is sent before the tree is cleared. The reply,
							// SendPlayList, rebuilds the tree through LocalEvent.
							IsFiles = false;
							SendCommand(ClientCom, XPlayCommands.CommandID.GetCurrentPlayList);
							this.MForm.edPlayList.Nodes.Clear();
							TreeNode node = new TreeNode("Loading ...");
							this.MForm.edPlayList.Nodes.Add(node);
						}
						break;
					case SKIN_BUTTON_MSTV:
						Cursor.Current = Cursors.WaitCursor;
						// TV and CD start with the same port and profile items as file playback.
						// Only the command and the session type differ.
						this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
						ConfigValue = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_STREAMING_PORT,"8080");
						profile = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_DEFAULT_PROFILE,"");
						pars = new ArrayList();
						CommandBuilder.BuildCommandItems(ref pars,"StreamingPort", ConfigValue);
						CommandBuilder.BuildCommandItems(ref pars,GlobalDeclarations.CONFIG_DEFAULT_PROFILE, profile);

						SendCommand(ClientCom, XPlayCommands.CommandID.StartTVPlayer,pars);
						CurrentSessionType = SessionType.TV;
						break;
					case SKIN_BUTTON_MSCD:
						Cursor.Current = Cursors.WaitCursor;
						this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
						ConfigValue = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_STREAMING_PORT,"8080");
						profile = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_DEFAULT_PROFILE,"");
						pars = new ArrayList();
						CommandBuilder.BuildCommandItems(ref pars,"StreamingPort", ConfigValue);
						CommandBuilder.BuildCommandItems(ref pars,GlobalDeclarations.CONFIG_DEFAULT_PROFILE, profile);
						SendCommand(ClientCom, XPlayCommands.CommandID.StartCDPlayer,pars);
						CurrentSessionType = SessionType.CD;
						break;
					case SKIN_BUTTON_MSFILES:
						// The File session is set before any item is chosen, so the stop and error
						// handlers already restore the files screen. The second InitScreen draws
						// the playlist key in its down state.
						CurrentSessionType = SessionType.File;
						IsFiles = false;
						InitScreen(SKIN_MPSEL , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.Files);
						InitScreen(SKIN_BUTTON_MPMPLAYERKD , this.MForm , ClientCom, false, GlobalDeclarations.Skins.Files);
						this.SendCommand(ClientCom,XPlayCommands.CommandID.GetCurrentPlayList);
						break;
					case SKIN_BUTTON_MSAUX:
						Cursor.Current = Cursors.WaitCursor;
						// Only the active streams are requested here. The AUX screen itself is
						// shown when the video device list reply arrives.
						CurrentSessionType = SessionType.AUX;
						SendCommand(ClientCom, XPlayCommands.CommandID.GetActiveStreams);
						break;
					case SKIN_BUTTON_MSBACK:
						InitScreen(SKIN_APPSEL , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.AppSelection);
						break;
					case SKIN_BUTTON_MSOPTIONS:
						InitScreen(SKIN_OPTION1, this.MForm, ClientCom, IsKeyUp, GlobalDeclarations.Skins.Options1);
						Cursor.Current = Cursors.WaitCursor;
						break;
						//Player Skin commands
					case SKIN_BUTTON_CDCPLAY:
						// Every panel button except Stop, Next, Previous and Hide cancels the
						// pending hide timer and starts a new 4000 one, so the panel stays open
						// for 4000 after the last tap.
						this.TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerPlay));
						break;
					case SKIN_BUTTON_CDCSTOP:
						this.SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerStop));
						// Stop is sent at once, and the screen is restored by the StreamingStop
						// reminder 1000 later, not here.
						TempRm.Remind(ReminderType.StreamingStop,"",1000);
						break;
					case SKIN_BUTTON_CDCNEXTTR:
						// Next and Previous go through GetPlayerCommand. In a TV session they
						// become channel next and previous, and in an AUX session they become
						// Unknown.
						this.SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerNext));
						break;
					case SKIN_BUTTON_CDCPREVTR:
						this.SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerPrev));
						break;
					case SKIN_BUTTON_CDCVOLUMEDOWN:
						this.TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						// Volume is changed on the device through WaveCore and is not sent to the
						// server.
						WaveCoreObj.VolumeDown();
						break;
					case SKIN_BUTTON_CDCVOLUMEUP:
						this.TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						WaveCoreObj.VolumeUp();
						break;
					case SKIN_BUTTON_CDCHIDEPANEL:
						// Hides the panel at once, and HidePanel also cancels the pending hide
						// timer.
						HidePanel(true);
						break;
					case SKIN_BUTTON_CDCPAUSE:
						this.TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						this.SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerPause));
						break;
					case SKIN_BUTTON_TVCCHNEXT:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						// Channel stepping is sent as is, without the session mapping used by the
						// CD panel buttons.
						this.SendCommand(this.ClientCom, XPlayCommands.CommandID.PlayerChannelNext);
						break;
					case SKIN_BUTTON_TVCCHPREV:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						this.SendCommand(this.ClientCom, XPlayCommands.CommandID.PlayerChannelPrev);
						
						break;
					case SKIN_BUTTON_TVCHIDEPANEL:
						HidePanel(true);
						break;
					case SKIN_BUTTON_TVCSTOPSESSION:
						// The TV stop also waits 1000 before the StreamingStop reminder restores
						// the screen.
						this.SendCommand(this.ClientCom, XPlayCommands.CommandID.PlayerStopTV);
						TempRm.Remind(ReminderType.StreamingStop,"",1000);
						break;
					case SKIN_BUTTON_TVCVOLUMEDOWN:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						WaveCoreObj.VolumeDown();
						break;
					case SKIN_BUTTON_TVCVOLUMEUP:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						WaveCoreObj.VolumeUp();
						break;
					case SKIN_BUTTON_TVC0:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						// Each digit is buffered by ChangeChannel. The number is sent only after
						// 3000 without another digit.
						ChangeChannel("0");
						break;
					case SKIN_BUTTON_TVC1:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("1");
						break;
					case SKIN_BUTTON_TVC2:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("2");
						break;
					case SKIN_BUTTON_TVC3:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("3");
						break;
					case SKIN_BUTTON_TVC4:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("4");
						break;
					case SKIN_BUTTON_TVC5:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("5");
						break;
					case SKIN_BUTTON_TVC6:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("6");
						break;
					case SKIN_BUTTON_TVC7:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("7");
						break;
					case SKIN_BUTTON_TVC8:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("8");
						break;
					case SKIN_BUTTON_TVC9:
						TempRm.Remove(PanelReminderID);
						PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
						ChangeChannel("9");
						break;
					case SKIN_BUTTON_AUXPLAY:
						{
							Cursor.Current = Cursors.WaitCursor;
							this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
							ConfigValue = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_STREAMING_PORT,"8080");
							profile = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_DEFAULT_PROFILE,"");
							pars = new ArrayList();
							CommandBuilder.BuildCommandItems(ref pars,"StreamingPort", ConfigValue);
							CommandBuilder.BuildCommandItems(ref pars,GlobalDeclarations.CONFIG_DEFAULT_PROFILE, profile);
							// The video source is sent by its display text unless nothing is
							// selected or the text reads "Disabled". An empty string is sent in
							// place of a missing value, so all three AUX items are always present.
							if((this.MForm.cbAUXVideo.SelectedValue != null) && (this.MForm.cbAUXVideo.Text != "Disabled"))
								CommandBuilder.BuildCommandItems(ref pars,"AUXVSOURCE", this.MForm.cbAUXVideo.Text);
							else
								CommandBuilder.BuildCommandItems(ref pars,"AUXVSOURCE", string.Empty);
							// The audio source is sent by its text, but a selected value of "-1"
							// counts as no selection.
							if((this.MForm.cbAUXAudio.SelectedValue != null) && (this.MForm.cbAUXAudio.SelectedValue.ToString() != "-1"))
								CommandBuilder.BuildCommandItems(ref pars,"AUXASOURCE", this.MForm.cbAUXAudio.Text);
							else
								CommandBuilder.BuildCommandItems(ref pars,"AUXASOURCE", string.Empty);
							// The input is sent by its value, not its text, with the same "-1"
							// rule.
							if((this.MForm.cbAUXInput.SelectedValue != null) && (this.MForm.cbAUXInput.SelectedValue.ToString() != "-1"))
								CommandBuilder.BuildCommandItems(ref pars,"AUXVINPUT", this.MForm.cbAUXInput.SelectedValue.ToString());
							else
								CommandBuilder.BuildCommandItems(ref pars,"AUXVINPUT", string.Empty);
							SendCommand(ClientCom, XPlayCommands.CommandID.StartAUXPlayer,pars);
							break;
						}
					case SKIN_BUTTON_AUXCANCEL:
						Cursor.Current = Cursors.Default;
						InitScreen(SKIN_MEDIASELECTION , this.MForm , ClientCom, IsKeyUp, GlobalDeclarations.Skins.MediaSelection);
						break;
					default:
						// Every key without a case, including most "KD" key-down names, is passed
						// to InitScreen with the Keydown skin.
						InitScreen(Key , MForm , this.ClientCom, IsKeyUp, GlobalDeclarations.Skins.Keydown);
						break;
				}
				// Returning the key lets the caller see which skin key the tap resolved to,
				// whatever the case did.
				return Key;
			}
			catch
			{
				// Only the cursor is reset here. The screen stays as the failing case left it.
				Cursor.Current = Cursors.Default;
				return Key;
			}
		}
		/// <summary>
		/// Buffers typed TV channel digits and shows them, then sends them after a pause. For
		/// example, tapping 1 then 2 cancels the pending send each time, shows "Channel - 12", and
		/// 3000 after the last tap the SendChannel reminder sends "12" and empties the buffer.
		/// Errors are swallowed.
		/// </summary>
		private void ChangeChannel(string Channel)
		{
			try
			{
				this.TempRm.Remove(this.ChannelReminderID);
				CurrAppStatus.CurrentChannel = CurrAppStatus.CurrentChannel + Channel;
				// At most three digits are accepted. A fourth drops the digits without a send, so the
				// next digit starts a new number, and the info text falls back to OldChannel without
				// being redisplayed.
				if(CurrAppStatus.CurrentChannel.Length < 4)
				{

					CurrAppStatus.CurrentMediaInfo = "Channel - " + CurrAppStatus.CurrentChannel;
					LocalEvent(LocalEvents.ProcessMediaInfo);
					this.ChannelReminderID = TempRm.Remind(ReminderType.SendChannel,"",3000);

				}
				else
				{

					CurrAppStatus.CurrentMediaInfo = "Channel - " + CurrAppStatus.OldChannel;
					CurrAppStatus.CurrentChannel = string.Empty;

				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Records the buffered digits as OldChannel, which ChangeChannel shows when a number grows
		/// too long, sends them, then sets the buffer to "0".
		/// </summary>
		private void RemSendChannel(object ReturnParam)
		{
			try
			{
				CurrAppStatus.OldChannel = CurrAppStatus.CurrentChannel;
				SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerChannelSet), "Channel", CurrAppStatus.CurrentChannel);
				CurrAppStatus.CurrentChannel = "0";
			}
			catch
			{
			}
		}
		/// <summary>
		/// Returns from panel mode to the full window. It cancels the hide timer, marks the player
		/// as stopped, and restores the border, size and top position before drawing the given
		/// screen and raising the form.
		/// </summary>
		private void RestoreScreen(string Key, GlobalDeclarations.Skins SkinType)
		{
			try
			{
				this.TempRm.Remove(PanelReminderID);
				this.IsPlayerStarted = false;
				this.MForm.FormBorderStyle = FormBorderStyle.FixedSingle;
				// This is the full-window size. InitPanel switches to 240 by 150 and no border.
				this.MForm.Size = new Size(246,302);
				this.MForm.Top = 0;
				InitScreen(Key , this.MForm , ClientCom, true, SkinType);
				BringFormToFront();
			}
			catch
			{
			}
		}		
		/// <summary>
		/// Finds the form by its window title, restores it and makes it the foreground window, then
		/// repaints it. A change to MForm.Text before this call changes which window is found.
		/// Errors are swallowed.
		/// </summary>
		public void BringFormToFront()
		{
			try
			{
				int hwnd = SkinManager.FindWindow(null, MForm.Text);

				SkinManager.ShowWindow(hwnd,9);
				SkinManager.SetForegroundWindow(hwnd);
				this.MForm.Refresh();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Minimizes the form, found by its title, so the launched player is left visible.
		/// </summary>
		private void HideFormToBack()
		{
			try
			{
				int hwnd = SkinManager.FindWindow(null, this.MForm.Text);
				SkinManager.ShowWindow(hwnd,6);
			}
			catch
			{
			}
		}		

		/// <summary>
		/// Translates a generic player command into the one for the current session. Only play,
		/// previous, next, stop and pause are mapped, and any other command becomes Unknown.
		/// </summary>
		private XPlayCommands.CommandID GetPlayerCommand(XPlayCommands.CommandID CommandID)
		{
			switch (CommandID)
			{
				case XPlayCommands.CommandID.PlayerPlay:
					return PCPlay();
				case XPlayCommands.CommandID.PlayerPrev:
					return PCPrev();
				case XPlayCommands.CommandID.PlayerNext:
					return PCNext();
				case XPlayCommands.CommandID.PlayerStop:
					return PCStop();
				case XPlayCommands.CommandID.PlayerPause:
					return PCPause();
				default:
					return XPlayCommands.CommandID.Unknown;

			}
		}
		/// <summary>
		/// For a CD session, play is sent as PlayerPlay. Files use PlayerPlayFiles, AUX and TV
		/// restart their players, and None gives Unknown.
		/// </summary>
		private XPlayCommands.CommandID PCPlay()
		{
			switch (this.CurrentSessionType)
			{
				case GlobalDeclarations.SessionType.CD:
					return XPlayCommands.CommandID.PlayerPlay;
				case GlobalDeclarations.SessionType.File:
					return XPlayCommands.CommandID.PlayerPlayFiles;
				case GlobalDeclarations.SessionType.AUX:
					return XPlayCommands.CommandID.StartAUXPlayer;
				case GlobalDeclarations.SessionType.TV:
					return XPlayCommands.CommandID.StartTVPlayer;
				default:
					return XPlayCommands.CommandID.Unknown;
			}
		}
		/// <summary>
		/// TV has no track order, so previous steps the channel. AUX and None give Unknown.
		/// </summary>
		private XPlayCommands.CommandID PCPrev()
		{
			switch (this.CurrentSessionType)
			{
				case GlobalDeclarations.SessionType.CD:
					return XPlayCommands.CommandID.PlayerPrev;
				case GlobalDeclarations.SessionType.File:
					return XPlayCommands.CommandID.PlayerPrevFiles;
				case GlobalDeclarations.SessionType.TV:
					return XPlayCommands.CommandID.PlayerChannelPrev;
				default:
					return XPlayCommands.CommandID.Unknown;
			}
		}
		/// <summary>
		/// Mirrors PCPrev. In a TV session, next steps the channel forward.
		/// </summary>
		private XPlayCommands.CommandID PCNext()
		{
			switch (this.CurrentSessionType)
			{
				case GlobalDeclarations.SessionType.CD:
					return XPlayCommands.CommandID.PlayerNext;
				case GlobalDeclarations.SessionType.File:
					return XPlayCommands.CommandID.PlayerNextFiles;
				case GlobalDeclarations.SessionType.TV:
					return XPlayCommands.CommandID.PlayerChannelNext;
				default:
					return XPlayCommands.CommandID.Unknown;
			}
		}
		/// <summary>
		/// Each of the four session types has its own stop command.
		/// </summary>
		private XPlayCommands.CommandID PCStop()
		{
			switch (this.CurrentSessionType)
			{
				case GlobalDeclarations.SessionType.CD:
					return XPlayCommands.CommandID.PlayerStop;
				case GlobalDeclarations.SessionType.File:
					return XPlayCommands.CommandID.PlayerStopFiles;
				case GlobalDeclarations.SessionType.AUX:
					return XPlayCommands.CommandID.PlayerStopAUX;
				case GlobalDeclarations.SessionType.TV:
					return XPlayCommands.CommandID.PlayerStopTV;
				default:
					return XPlayCommands.CommandID.Unknown;
			}
		}
		/// <summary>
		/// TV has no pause mapping, so pause in a TV session and in None gives Unknown.
		/// </summary>
		private XPlayCommands.CommandID PCPause()
		{
			switch (this.CurrentSessionType)
			{
				case GlobalDeclarations.SessionType.CD:
					return XPlayCommands.CommandID.PlayerPause;
				case GlobalDeclarations.SessionType.File:
					return XPlayCommands.CommandID.PlayerPauseFiles;
				case GlobalDeclarations.SessionType.AUX:
					return XPlayCommands.CommandID.PlayerPauseAUX;
				default:
					return XPlayCommands.CommandID.Unknown;
			}
		}
		/// <summary>
		/// Switches the form into the player panel and starts the external player. It draws the
		/// panel skin, shrinks the form to 240 by 150 at PanelTop, starts the key hook so hardware
		/// keys reach ProcessKHook, and writes an ASX file whose entry points at the server's
		/// streaming port. It then launches that file. Errors are swallowed at any step, leaving
		/// the steps already done in place.
		/// </summary>
		private void InitPanel(string PannelType, GlobalDeclarations.Skins SkinType)
		{
			try
			{

				InitScreen(PannelType , this.MForm , this.ClientCom, true, SkinType);
				string ServerName = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_SERVER_NAME,"localhost");
				string ConfigValue = this.ConfObj.GetValue(GlobalDeclarations.CONFIG_STREAMING_PORT,"8080");
				this.MForm.FormBorderStyle = FormBorderStyle.None;
				this.MForm.Size = new Size(240,150);
				this.MForm.Top = PanelTop;
				
				// A 10 hide delay puts the panel away almost at once, so the external player is
				// left in front after launch.
				PanelReminderID = TempRm.Remind(ReminderType.Panel,"",10);
				this.MForm.TKeyHook.StartKeysHook();
				StringBuilder strXML = new StringBuilder();
				// The title, MOREINFO and a single Entry are written. Both links carry the same
				// server URL.
				strXML.Append("<ASX version = \"3.0\">"
					+ "<Title>X Play Session</Title>"
					+ "<MOREINFO href = \"http://"
					+ ServerName
					+ ":"
					+ ConfigValue
					+ "/*\" />");
				strXML.Append("<Entry>" 
					+ "<Ref href = \"http://"
					+ ServerName
					+ ":"
					+ ConfigValue
					+ "/*\" />");
				strXML.Append("</Entry>");
				strXML.Append("</ASX>");
				// FileMode.Create truncates any earlier session file, so each play writes a fresh
				// file.
				StreamWriter myStream = new StreamWriter(File.Open(GlobalDeclarations.GetAppPath() + FILE_START_PLAYER,FileMode.Create,FileAccess.Write));
				myStream.Write(strXML.ToString());
				myStream.Flush();
				myStream.Close();
				ProcessHandler.CreateProcess(GlobalDeclarations.GetAppPath()  + FILE_START_PLAYER, "");
			}
			catch
			{
			}
			
		}
		/// <summary>
		/// With true, the form is moved down so its top sits at the bottom of the working area
		/// (PanelTop + 150) and is minimized. With false, it returns to PanelTop and is raised.
		/// Both paths first cancel the pending hide timer, so callers that want auto-hide have to
		/// schedule a new one.
		/// </summary>
		private void HidePanel(bool IsHide)
		{
			try
			{
				this.TempRm.Remove(PanelReminderID);
				if(IsHide)
				{
					this.MForm.Top = PanelTop + 150;
					this.IsPanelOnTop = false;
					HideFormToBack();
				}
				else
				{
					IsPanelOnTop = true;
					this.MForm.Top = PanelTop;
					// BringToFront has no case in LocalEvent, so only the BringFormToFront call
					// that follows raises the form.
					LocalEvent(LocalEvents.BringToFront);
					BringFormToFront();
				}
				
			}
			catch
			{
				Cursor.Current = Cursors.Default;
			}
		}
		/// <summary>
		/// Handles fired reminders by type. IsConnected and Connect run the keep-alive chain, Panel
		/// hides the panel, StreamingStop restores the screen after a stop, and SendChannel sends
		/// buffered digits. Any exception only resets the cursor.
		/// </summary>
		public void ReminderEvent(Reminder.ReminderInfo RemInfo)
		{
			try
			{	
				switch (RemInfo.RemType)
				{
					case ReminderType.IsConnected:
						// Keep-alive chain: each stage removes the previous id, sends IsConnected
						// again and schedules the next stage, first CTEST2 after 4000, then CTEST3
						// after 3000, then CTEST4 after 8000. A "Passed" reply in ReceivedEvent
						// clears the chain and restarts it. Without one, the reconnect at CTEST4
						// runs 15000 after CTEST1, which comes 5000 after the Connect reminder.
						if((string)RemInfo.ReturnPar == "CTEST1" && CurrAppStatus.SYSConIsConnected)
						{
							TempRm.Remove(CurrAppStatus.SYSConReminderID);
							SendCommand(ClientCom, XPlayCommands.CommandID.IsConnected);
							CurrAppStatus.SYSConReminderID = TempRm.Remind(ReminderType.IsConnected,"CTEST2",4000);
						}
						else if((string)RemInfo.ReturnPar == "CTEST2" && CurrAppStatus.SYSConIsConnected)
						{
							TempRm.Remove(CurrAppStatus.SYSConReminderID);
							SendCommand(ClientCom, XPlayCommands.CommandID.IsConnected);
							CurrAppStatus.SYSConReminderID = TempRm.Remind(ReminderType.IsConnected,"CTEST3",3000);
						}
						else if((string) RemInfo.ReturnPar == "CTEST3" && CurrAppStatus.SYSConIsConnected)
						{
							TempRm.Remove(CurrAppStatus.SYSConReminderID);
							SendCommand(ClientCom, XPlayCommands.CommandID.IsConnected);
							CurrAppStatus.SYSConReminderID = TempRm.Remind(ReminderType.IsConnected,"CTEST4",8000);
						}
						else if((string) RemInfo.ReturnPar == "CTEST4" && CurrAppStatus.SYSConIsConnected)
						{
							// A fresh LocalCommunications replaces the old one. On success,
							// ClientCom points at the new channel and the chain starts over with a
							// Connect reminder in 5000.
							TempRm.Remove(CurrAppStatus.SYSConReminderID);
							LocalCom = new LocalCommunications();
							if(LocalCom.Connect())
							{
								CurrAppStatus.SYSConIsConnected = true;
								this.isConnected= true;
								ClientCom = LocalCom.GetComClass;
							
								CurrAppStatus.SYSConReminderID = TempRm.Remind(ReminderType.Connect,"CTEST1",5000);
							}
							else
							{
								Cursor.Current = Cursors.Default;
								CurrAppStatus.SYSConIsConnected = false;
								this.isConnected = false;
								// The form leaves panel mode first, so the connect screen is shown
								// at full size before the error box.
								RestoreScreen(SKIN_CONNECT, GlobalDeclarations.Skins.Connect);
								InitScreen(SKIN_CONNECT , this.MForm , ClientCom, true, GlobalDeclarations.Skins.Connect);
								MessageBox.Show("Connection to the Server has been lost. Please check your network connectivity and re-connect", 
									"Error", 
									MessageBoxButtons.OK, 
									MessageBoxIcon.Error, 
									MessageBoxDefaultButton.Button1);
							}
						}
						else
						{
							// This branch is reached by a stage that arrives after
							// SYSConIsConnected was lowered, for example after Disconnect, and by
							// any unknown return value. It only marks the session as disconnected.
							this.isConnected = false;
							CurrAppStatus.SYSConIsConnected = false;
						}
						break;
					// Reached when no panel tap came within the last delay. HidePanel(true) moves
					// the form down and minimizes it.
					case ReminderType.Panel:
						this.HidePanel(true);
						break;
					case ReminderType.StreamingStop:
						// The info strip and the key hook are turned off before the screen is
						// restored, so hardware keys no longer drive a stopped player.
						this.MForm.CDMEDIAINFO.Visible = false;
						this.MForm.TKeyHook.StopKeyHook();
						// File sessions go back to the files screen with the key for the current
						// list type drawn down. Every other session type returns to media
						// selection.
						if(this.CurrentSessionType == GlobalDeclarations.SessionType.File)
						{
							if(!IsFiles)
							{
								RestoreScreen(SKIN_MPSEL, GlobalDeclarations.Skins.FilesStopEvent);
								InitScreen(SKIN_BUTTON_MPMPLAYERKD , this.MForm , ClientCom, false, GlobalDeclarations.Skins.FilesStopEvent);
							}
							else
							{
								RestoreScreen(SKIN_MPSEL, GlobalDeclarations.Skins.FilesStopEvent);
								InitScreen(SKIN_BUTTON_MPFILESKD , this.MForm , ClientCom, false, GlobalDeclarations.Skins.FilesStopEvent);
							}
						}
						else
						{
							RestoreScreen(SKIN_MEDIASELECTION, GlobalDeclarations.Skins.MediaSelection);
						}
						
						break;
					case ReminderType.SendChannel:
						// An empty buffer means the digits were already dropped by ChangeChannel
						// or already sent, so nothing is sent.
						if(CurrAppStatus.CurrentChannel != string.Empty)
						{
							ArrayList pars = new ArrayList();
							CommandBuilder.BuildCommandItems(ref pars,"Channel", CurrAppStatus.CurrentChannel);
							SendCommand(ClientCom, XPlayCommands.CommandID.PlayerChannelSet, pars);
							CurrAppStatus.CurrentChannel = string.Empty;
						}
						break;
					// This is the first step of a keep-alive round. It sends IsConnected and
					// schedules the CTEST1 stage after 5000, whatever the reminder's return value.
					case ReminderType.Connect:
						TempRm.Remove(CurrAppStatus.SYSConReminderID);
						SendCommand(ClientCom, XPlayCommands.CommandID.IsConnected);
						CurrAppStatus.SYSConReminderID = TempRm.Remind(ReminderType.IsConnected,"CTEST1",5000);
						break;
					default:
						break;
				}
			}
			catch
			{
				Cursor.Current = Cursors.Default;
			}
			
		}
		/// <summary>
		/// Stores the options screen values and sends the default CD to the server. If a list has
		/// no selection, its SelectedValue is null and the exception stops the remaining writes,
		/// while values already written stay saved.
		/// </summary>
		private void SaveOptions()
		{
			try
			{
				this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath()); 
				this.ConfObj.SetValue(CONFIG_STREAMING_PORT, this.MForm.nuOP1PORT.Value.ToString());
				this.ConfObj.SetValue(CONFIG_DEFAULT_CD, this.MForm.cbOP1CD.SelectedValue.ToString());
				this.ConfObj.SetValue(CONFIG_DEFAULT_PROFILE, this.MForm.cbOP1PROFILE.SelectedValue.ToString());
				this.SendCommand(ClientCom, XPlayCommands.CommandID.SaveSettings, "DefaultCD", this.MForm.cbOP1CD.SelectedValue.ToString());
			}
			catch
			{
			}
		}
		/// <summary>
		/// Stores the server name and port for the next Connect, and marks the name as an address
		/// when it has exactly four dot-separated parts.
		/// </summary>
		public void SaveServerInfo()
		{
			try
			{
				this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
				this.ConfObj.SetValue(CONFIG_SERVER_NAME, this.MForm.edServerName.Text);
				this.ConfObj.SetValue(CONFIG_PORT_NUMBER, this.MForm.edPortNumber.Value.ToString());
				if(this.MForm.edServerName.Text.Split('.').Length == 4)

					this.ConfObj.SetValue("IsIPAddress", true.ToString());
				else
					this.ConfObj.SetValue("IsIPAddress", false.ToString());
				this.ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());
			}
			catch
			{
			}

		}

		/// <summary>
		/// Handles one server message. It parses the message into command rows and, for each row,
		/// reads the items that carry the row's CommandID as a Guid, then acts on the row's
		/// ComType. The whole loop shares one try, so an exception in any row skips all later rows
		/// of the same message.
		/// </summary>
		public void ReceivedEvent(MessageClass Message)
		{
			try
			{
				CommandBuilder RecAPCommand = new CommandBuilder(Message.ReadMessage());
				// One message can hold several commands, and they are handled in order.
				foreach(dsCommand.CommandRow Lrow in RecAPCommand.GetCommand)
				{
					switch (Lrow.ComType)
					{
						// ComType is compared with values from two enums, CommandID and
						// CommandID1, so the two must not share numbers.
						case (int)XPlayCommands.CommandID1.SendMessage:
							if(RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID)).Length > 0)
								MessageBox.Show(
									RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID))[0].ItemValue);
							break;
						case (int)XPlayCommands.CommandID.SendMediaInfo:
						{
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length == 0)
							{
								break;
							}
							try
							{
								// A duration with no colon is treated as seconds and formatted
								// through a fixed date. For example, "125" becomes "00:02:05". HH
								// wraps past a day, so 90000 gives "01:00:00". A reply with only
								// one item throws here, and the previous info text is shown again.
								if(TempResponse[1].ItemValue != string.Empty && TempResponse[1].ItemValue.IndexOf(":") < 0)
								{
									DateTime StartTime = new DateTime(2000,1,1,0,0,0,0);
									TempResponse[1].ItemValue = StartTime.AddSeconds(System.Convert.ToDouble(TempResponse[1].ItemValue)).ToString("HH:mm:ss");
								}
								if(TempResponse[1].ItemValue != string.Empty)
									CurrAppStatus.CurrentMediaInfo = TempResponse[0].ItemValue + "\r\nDuration: " + TempResponse[1].ItemValue;
								else
									CurrAppStatus.CurrentMediaInfo = TempResponse[0].ItemValue;
							}
							catch
							{
							}
							this.LocalEvent(LocalEvents.ProcessMediaInfo);
							break;
						}
						// The restore waits 3000 through a StreamingStop reminder, and no stop
						// command is sent, because the server reported the end itself.
						case (int)XPlayCommands.CommandID.PlayerMediaEnded:
							TempRm.Remind(ReminderType.StreamingStop,"",3000);
							break;
						// Profiles are bound to cbOP1CD with integer values. The saved default CD,
						// or -1 when none is saved, is then selected by value.
						case (int)XPlayCommands.CommandID.GetProfilesResponse:
							{
								ArrayList pars = new ArrayList();
								dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
								for(int I = 0; I < TempResponse.Length; I++)
								{
									pars.Add(new ComboObject( TempResponse[I].ItemName, System.Convert.ToInt32(TempResponse[I].ItemValue)));
								}
								this.MForm.cbOP1CD.DataSource = pars;
								this.MForm.cbOP1CD.DisplayMember = "Display";
								this.MForm.cbOP1CD.ValueMember = "Value";
								this.MForm.cbOP1CD.SelectedValue = System.Convert.ToInt32(ConfObj.GetValue(CONFIG_DEFAULT_CD,"-1"));
								break;
							}
						case (int)XPlayCommands.CommandID.SetDefaultCDResponse:
							{
								this.ConfObj.SetValue(CONFIG_DEFAULT_CD,
									RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID))[0].ItemValue);
								break;
							}
						// The reply cancels the CD reminder and fills cbOP1PROFILE with string
						// values, then selects the saved default profile and clears the wait
						// cursor.
						case (int)XPlayCommands.CommandID.GetCDsResponse:
						{
							this.TempRm.Remove(CDReminderID);
							ArrayList pars = new ArrayList();
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							for(int I = 0; I < TempResponse.Length; I++)
							{
								pars.Add(new ComboObject( TempResponse[I].ItemName, TempResponse[I].ItemValue));
							}
							this.MForm.cbOP1PROFILE.DataSource = pars;
							this.MForm.cbOP1PROFILE.DisplayMember = "Display";
							this.MForm.cbOP1PROFILE.ValueMember = "Value";
							this.MForm.cbOP1PROFILE.SelectedValue = ConfObj.GetValue(CONFIG_DEFAULT_PROFILE,"");
							Cursor.Current = Cursors.Default;
							break;
						}
						case (int)XPlayCommands.CommandID.IsConnected:
							// The first item must exist, or the exception ends this message. Any
							// value other than "Passed" is ignored, so the chain goes on towards
							// the reconnect.
							if(RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID))[0].ItemValue == "Passed")
							{
								CurrAppStatus.SYSConIsResponseReceived = true;
								if(CurrAppStatus.SYSConIsConnected)
								{
									// A good reply clears every pending Connect and IsConnected
									// reminder and schedules one Connect in 5000. The text given
									// is ignored by the Connect case, so a healthy server is
									// polled about every 5000 plus reply time.
									TempRm.ClealByType(ReminderType.Connect);
									TempRm.ClealByType(ReminderType.IsConnected);
									TempRm.Remind(ReminderType.Connect,"Connection has been broken. Please reconnect.",5000);
								}
							}
						break;
						// The message is optional, but the screen is always restored.
						case (int)XPlayCommands.CommandID.PlayerEndError:
						{
							Cursor.Current = Cursors.Default;
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));

							if(TempResponse.Length > 0)
							{
								MessageBox.Show(TempResponse[0].ItemValue,"Message");
							}
							this.RestoreScreenAfterError();
							break;
						}
						// Unlike PlayerEndError, the screen is restored only when a message text
						// came with the command.
						case (int)XPlayCommands.CommandID1.SendErrorString:
						{
							Cursor.Current = Cursors.Default;
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length >0)
							{
								MessageBox.Show(TempResponse[0].ItemValue, "Error");
								this.RestoreScreenAfterError();
							}
						}
							break;
						case (int)XPlayCommands.CommandID.SendError:
						{
							Cursor.Current = Cursors.Default;
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							// Item 0 is a numeric flag, and only 1 acts: the player is stopped for
							// the current session, item 1 is shown, and the screen is restored. A
							// non-numeric flag throws and ends the message.
							if(TempResponse.Length > 0 && System.Convert.ToInt32(TempResponse[0].ItemValue) == 1)
							{
								SendCommand(ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerStop));
								MessageBox.Show(TempResponse[1].ItemValue, "Error");
								this.RestoreScreenAfterError();
							}
							break;
						}
						case (int)XPlayCommands.CommandID.SendStreamingError:
						{
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length > 0 && System.Convert.ToInt32(TempResponse[0].ItemValue) == 1)
							{
								// Same flag rule as SendError, but the stop goes through
								// LocalEvent.
								this.LocalEvent(LocalEvents.StreamingStop);
								MessageBox.Show(TempResponse[1].ItemValue, "Error");
								this.RestoreScreenAfterError();
							}
							break;
						}
						case (int)XPlayCommands.CommandID.SendMediaDocument:
						{
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length == 0)
							{
								break;
							}
							this.dsPlayList = new DataSet();
							XmlParserContext xmlContext = new XmlParserContext(null,null,null ,XmlSpace.None);
							XmlTextReader xmlReader = new XmlTextReader(TempResponse[0].ItemValue,XmlNodeType.Document,xmlContext);
							// With XmlResolver set to null, the reader resolves no external
							// entities or DTDs while loading the document.
							xmlReader.XmlResolver = null;
							this.dsPlayList.ReadXml(xmlReader);
							this.dsPlayList.AcceptChanges();
							// The row no longer holds the XML text once it is parsed.
							TempResponse[0].ItemValue = "";
							// Items are added under the selected tree node only when the document
							// had at least one table. LocalEvent then expects an "Items" table.
							if(this.dsPlayList.Tables.Count > 0)
							{
								this.LocalEvent(LocalEvents.ProcessPlayListItems);
							}
							break;
						}
						// The document replaces the whole tree as playlist nodes. LocalEvent
						// expects a "PlayList" table.
						case (int)XPlayCommands.CommandID.SendPlayList:
						{
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length == 0)
							{
								break;
							}
							this.dsPlayList = new DataSet();
							XmlParserContext xmlContext = new XmlParserContext(null,null,null ,XmlSpace.None);
							XmlTextReader xmlReader = new XmlTextReader(TempResponse[0].ItemValue,XmlNodeType.Document,xmlContext);
							xmlReader.XmlResolver = null;
							this.dsPlayList.ReadXml(xmlReader);
							TempResponse[0].ItemValue = "";
							this.dsPlayList.AcceptChanges();
							this.LocalEvent(LocalEvents.ProcessPlayList);
							break;
						}
						// The document must hold a "TLookup" table with LName, lValue and IsFolder
						// columns. A missing table or column throws and leaves the cleared tree
						// empty.
						case (int)XPlayCommands.CommandID.SendFilesList:
						{
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length == 0)
							{
								break;
							}
							DataSet dsFiles = new DataSet();
							XmlParserContext xmlContext = new XmlParserContext(null,null,null ,XmlSpace.None);
							XmlTextReader xmlReader = new XmlTextReader(TempResponse[0].ItemValue,XmlNodeType.Document,xmlContext);
							xmlReader.XmlResolver = null;
							dsFiles.ReadXml(xmlReader);
							TempResponse[0].ItemValue = "";
							dsFiles.AcceptChanges();
							this.MForm.edPlayList.Nodes.Clear();
							foreach(DataRow Row in dsFiles.Tables["TLookup"].Rows)
							{
								TreeNode node = new TreeNode(Row["LName"].ToString());
								node.Tag = Row["lValue"].ToString();
								// IsFolder is read with Convert.ToBoolean, so it has to be text
								// like "True" or "False". Folders get a placeholder child, which
								// makes MPPLAY treat them as playlists.
								if(System.Convert.ToBoolean(Row["IsFolder"].ToString()))
								{
									TreeNode subNode = new TreeNode("Loading ...");
									node.Nodes.Add(subNode);
								}
								this.MForm.edPlayList.Nodes.Add(node);
							}
							dsFiles = new DataSet();
							break;
						}
						// Built the same way as SendFilesList, from the same "TLookup" layout.
						case (int)XPlayCommands.CommandID.SendMyComputerFilesAndFolders:
						{
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							if(TempResponse.Length == 0)
							{
								break;
							}
							DataSet dsFiles = new DataSet();
							XmlParserContext xmlContext = new XmlParserContext(null,null,null ,XmlSpace.None);
							XmlTextReader xmlReader = new XmlTextReader(TempResponse[0].ItemValue,XmlNodeType.Document,xmlContext);
							xmlReader.XmlResolver = null;
							dsFiles.ReadXml(xmlReader);
							TempResponse[0].ItemValue = "";
							dsFiles.AcceptChanges();
							this.MForm.edPlayList.Nodes.Clear();
							foreach(DataRow Row in dsFiles.Tables["TLookup"].Rows)
							{
								TreeNode node = new TreeNode(Row["LName"].ToString());
								node.Tag = Row["lValue"].ToString();
								if(System.Convert.ToBoolean(Row["IsFolder"].ToString()))
								{
									TreeNode subNode = new TreeNode("Loading ...");
									node.Nodes.Add(subNode);
								}
								this.MForm.edPlayList.Nodes.Add(node);
							}
							dsFiles = new DataSet();
							break;
						}
						// The panel is opened only once the server confirms that playback started,
						// not when play is tapped.
						case (int)XPlayCommands.CommandID.PlayerPlayResponse:
						{
							Cursor.Current = Cursors.Default;
							this.IsPlayerStarted = true;
							LocalEvent(LocalEvents.ProcessNonTVPlay);
							break;
						}
						// TV uses its own panel skin, and the playlist tree is left as it is.
						case (int)XPlayCommands.CommandID.PlayerPlayTVResponse:
						{
							Cursor.Current = Cursors.Default;
							this.IsPlayerStarted = true;
							LocalEvent(LocalEvents.ProcessTVPlay);
							break;
						}
						// Fills the stream list only. The wait cursor set by the AUX button is
						// cleared here.
						case (int)XPlayCommands.CommandID.GetActiveStreamsResponse:
						{
							ArrayList pars = new ArrayList();
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							for(int I = 0; I < TempResponse.Length; I++)
							{
								pars.Add(new ComboObject( TempResponse[I].ItemName, TempResponse[I].ItemValue));
							}
							this.MForm.cbAUXName.DisplayMember = "Display";
							this.MForm.cbAUXName.ValueMember = "Value";
							// Bound last, so that the selection it raises already reads Value.
							this.MForm.cbAUXName.DataSource = pars;
							Cursor.Current = Cursors.Default;
							break;
						}
						// The audio list reply binds cbAUXVideo and then asks for the video device
						// list.
						case (int)XPlayCommands.CommandID.GetAudioDeviceListResponse:
						{
							ArrayList pars = new ArrayList();
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							for(int I = 0; I < TempResponse.Length; I++)
							{
								pars.Add(new ComboObject( TempResponse[I].ItemName, TempResponse[I].ItemValue));
							}
							this.MForm.cbAUXVideo.DisplayMember = "Display";
							this.MForm.cbAUXVideo.ValueMember = "Value";
							// Bound last, so that the selection it raises already reads Value.
							this.MForm.cbAUXVideo.DataSource = pars;
							this.SendCommand(this.ClientCom, XPlayCommands.CommandID.GetVideoDeviceList);
							break;
						}
						// The video list reply shows the AUX screen, binds cbAUXAudio, and then
						// asks for the audio device list.
						case (int)XPlayCommands.CommandID.GetVideoDeviceListResponse:
						{
							InitScreen(SKIN_XFAUX , this.MForm , ClientCom, true, GlobalDeclarations.Skins.AUX);
							ArrayList pars = new ArrayList();
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							for(int I = 0; I < TempResponse.Length; I++)
							{
								pars.Add(new ComboObject( TempResponse[I].ItemName, TempResponse[I].ItemValue));
							}
							this.MForm.cbAUXAudio.DataSource = pars;
							this.MForm.cbAUXAudio.DisplayMember = "Display";
							this.MForm.cbAUXAudio.ValueMember = "Value";
							this.SendCommand(this.ClientCom, XPlayCommands.CommandID.GetAudioDeviceList);
							Cursor.Current = Cursors.Default;
							break;
						}
						// Fills the input list by value, so AUX play sends the selected value, not
						// the text.
						case (int)XPlayCommands.CommandID.GetVideoInputListResponse:
						{
							ArrayList pars = new ArrayList();
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							for(int I = 0; I < TempResponse.Length; I++)
							{
								pars.Add(new ComboObject( TempResponse[I].ItemName, TempResponse[I].ItemValue));
							}
							this.MForm.cbAUXInput.DataSource = pars;
							this.MForm.cbAUXInput.DisplayMember = "Display";
							this.MForm.cbAUXInput.ValueMember = "Value";
							Cursor.Current = Cursors.Default;
							break;
						}
						// Puts back the last AUX selections from items 0 to 2. Fewer than three
						// items throw and end the message. An input of "-1" leaves the input list
						// and the cursor unchanged.
						case (int)XPlayCommands.CommandID.PlayerStopAUXResponse:
						{
							ArrayList pars = new ArrayList();
							dsCommand.ComItemRow[] TempResponse = RecAPCommand.GetComItemByID(new Guid(Lrow.CommandID));
							this.MForm.cbAUXVideo.Text = TempResponse[0].ItemValue;
							this.MForm.cbAUXAudio.Text = TempResponse[1].ItemValue;
							if(TempResponse[2].ItemValue != "-1")
							{
								this.MForm.cbAUXInput.SelectedValue = TempResponse[2].ItemValue;
								Cursor.Current = Cursors.Default;
							}
							break;
						}
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Puts the screen back after a server error. File sessions redraw the key for the current
		/// list type, AUX sessions redraw the AUX screen, and CD, TV and None are left as they are.
		/// </summary>
		private void RestoreScreenAfterError()
		{
			try
			{
				switch(this.CurrentSessionType)
				{
					case GlobalDeclarations.SessionType.File:
						if(!IsFiles)
							InitScreen(SKIN_BUTTON_MPMPLAYERKD , this.MForm , ClientCom, false, GlobalDeclarations.Skins.Files);
						else
							InitScreen(SKIN_BUTTON_MPFILESKD , this.MForm , ClientCom, false, GlobalDeclarations.Skins.Files);
						break;
					case GlobalDeclarations.SessionType.AUX:
						InitScreen(SKIN_XFAUX , this.MForm , ClientCom, true, GlobalDeclarations.Skins.AUX);
						break;
				}
				
			}
			catch
			{
			}
		}
		/// <summary>
		/// Shared action table for the key hook, reminders and server replies. Each action reads or
		/// writes the form directly, so it has to run where the form can be touched. Errors are
		/// swallowed per action.
		/// </summary>
		private void LocalEvent(LocalEvents LEvent)
		{
			try
			{
				switch(LEvent)
				{
					// The panel is shown first and the 4000 hide timer is started after it,
					// because HidePanel removes any pending timer.
					case LocalEvents.PanelShow:
						{
							HidePanel(false);
							this.PanelReminderID = TempRm.Remind(ReminderType.Panel,"",4000);
							break;
						}
					case LocalEvents.StreamingStop:
						{
							this.SendCommand(this.ClientCom, GetPlayerCommand(XPlayCommands.CommandID.PlayerStop));
							break;
						}
					// Each playlist gets a placeholder child so it can be expanded and so MPPLAY
					// sends its PlayListID.
					case LocalEvents.ProcessPlayList:
						this.MForm.edPlayList.Nodes.Clear();
						foreach(DataRow Row in this.dsPlayList.Tables["PlayList"].Rows)
						{
							TreeNode node = new TreeNode(Row["PlayListName"].ToString());
							node.Tag = Row["PlayListID"].ToString();
							TreeNode subNode = new TreeNode("Loading ...");
							node.Nodes.Add(subNode);
							this.MForm.edPlayList.Nodes.Add(node);
						}
						this.dsPlayList = new DataSet();
						break;
					case LocalEvents.ProcessPlayListItems:
						// This needs a selected node, the playlist being expanded, and replaces
						// its placeholder with the item nodes.
						this.MForm.edPlayList.SelectedNode.Nodes.Clear();
						foreach(DataRow Row in this.dsPlayList.Tables["Items"].Rows)
						{
							TreeNode node = new TreeNode(Row["Title"].ToString());
							node.Tag = Row["ItemID"].ToString();
							this.MForm.edPlayList.SelectedNode.Nodes.Add(node);
						}
						this.dsPlayList = new DataSet();
						break;						
					// The playlist tree is hidden before the panel takes over the form.
					case LocalEvents.ProcessNonTVPlay:
						this.MForm.edPlayList.Visible = false;
						InitPanel(SKIN_XFCDCONTROL, GlobalDeclarations.Skins.CDPanel);
						break;
					case LocalEvents.ProcessTVPlay:
						InitPanel(SKIN_XFTVCONTROL, GlobalDeclarations.Skins.TVPanel);
						break;
					case LocalEvents.ProcessMediaEnded:
						RestoreScreen(SKIN_MEDIASELECTION, GlobalDeclarations.Skins.MediaSelection);
						break;
					// These replay the panel's track buttons, so the keep-open timer is not
					// restarted.
					case LocalEvents.ProcessNext:
						this.ActionBL(SKIN_BUTTON_CDCNEXTTR, true);
						break;
					case LocalEvents.ProcessPrev:
						this.ActionBL(SKIN_BUTTON_CDCPREVTR, true);
						break;
					// The text is always updated. The form moves down to the info strip only when
					// the full panel is not showing and a player is running, and it hides again
					// after 2000.
					case LocalEvents.ProcessMediaInfo:
						this.MForm.CDMEDIAINFO.Text = CurrAppStatus.CurrentMediaInfo;
						if(!IsPanelOnTop && this.IsPlayerStarted)
						{
							this.MForm.Top = MediaInfoTop;
							BringFormToFront();
							PanelReminderID = TempRm.Remind(ReminderType.Panel,"",2000);
						}
						break;
				}
			}
			catch
			{
			}

		}

	}
}
