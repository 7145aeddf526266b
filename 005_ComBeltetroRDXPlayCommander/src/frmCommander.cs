/*
 * The main form of the commander. It builds the hidden input controls, creates a SkinManager over
 * itself and sends mouse presses on the skin to it. Init runs the connect action and then starts a
 * 250 ms timer. Each tick the timer drains one queued message, the key-hook state and due
 * reminders into the SkinManager. List and combo handlers turn selections into commands sent
 * through the same manager.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using Microsoft.WindowsCE.Forms;
using Com.Beltetro.RD.Common;
using Com.Beltetro.RD.Core;
using Com.Beltetro.RD.Core.Communcations;

namespace Com.Beltetro.RD.XPlayCommander
{
	public class frmCommander : System.Windows.Forms.Form
	{
		public System.Windows.Forms.PictureBox SkinMain;
		public System.Windows.Forms.ComboBox cbTest;
		public System.Windows.Forms.PictureBox pbPopUp;
		public System.Windows.Forms.NumericUpDown edPortNumber;
		public System.Windows.Forms.TextBox edServerName;
		public System.Windows.Forms.ListView lvServersAround;
		public System.Windows.Forms.ColumnHeader clServerName;
		public System.Windows.Forms.ColumnHeader clIP;
		public System.Windows.Forms.ColumnHeader clPort;
		public System.Windows.Forms.ComboBox cbOP1PROFILE;
		public System.Windows.Forms.NumericUpDown nuOP1PORT;
		public System.Windows.Forms.ComboBox cbOP1CD;
		public System.Windows.Forms.TextBox edSecureKey;
		public InputPanel inputPanel1;
		private System.Windows.Forms.ContextMenu cmSecurityKeyRequest;
		private System.Windows.Forms.MenuItem mitGetKey;
		public System.Windows.Forms.TreeView edPlayList;
		public SkinManager SkinMObj;
		public System.Windows.Forms.TextBox CDMEDIAINFO;
		private System.Windows.Forms.Timer LEventTimer;
        /// <summary>
        /// Built as a field initializer, so the config file is read or created before the
        /// constructor body runs.
        /// </summary>
        private ConfigClass ConfObj = new ConfigClass(GlobalDeclarations.GetAppPath());  
		public System.Windows.Forms.ComboBox cbAUXAudio;
		public System.Windows.Forms.ComboBox cbAUXVideo;
		public System.Windows.Forms.ComboBox cbAUXName;
		public System.Windows.Forms.ComboBox cbAUXInput;
		private bool IsStop = false;
		public KeyHook TKeyHook = new KeyHook();
		public System.Windows.Forms.DomainUpDown ddIPAddress;
		public System.Windows.Forms.Label lbIPAddress;

		public frmCommander()
		{
			InitializeComponent();

			try
			{
				// Lists every local address and shows the first one. A resolution failure is
				// swallowed, leaving whatever was added so far.
				for (int i = 0; i < Dns.Resolve(Dns.GetHostName()).AddressList.Length;i++)
				{
					this.ddIPAddress.Items.Add(Dns.Resolve(Dns.GetHostName()).AddressList[i].ToString());
					this.ddIPAddress.Text = Dns.Resolve(Dns.GetHostName()).AddressList[0].ToString();
				}

			}
			catch
			{
			}

			this.edPlayList.BeforeExpand +=new TreeViewCancelEventHandler(edPlayList_BeforeExpand);
			
			// Must exist before Init and before any mouse or timer handler runs, since they all go
			// through SkinMObj.
			SkinMObj = new SkinManager(this);

			this.SkinMain.MouseDown +=new MouseEventHandler(SkinMain_MouseDown);
			this.SkinMain.MouseUp +=new MouseEventHandler(SkinMain_MouseUp);	
			
			this.Init();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmCommander));
			this.SkinMain = new System.Windows.Forms.PictureBox();
			this.cbTest = new System.Windows.Forms.ComboBox();
			this.pbPopUp = new System.Windows.Forms.PictureBox();
			this.edPortNumber = new System.Windows.Forms.NumericUpDown();
			this.edServerName = new System.Windows.Forms.TextBox();
			this.lvServersAround = new System.Windows.Forms.ListView();
			this.clServerName = new System.Windows.Forms.ColumnHeader();
			this.clPort = new System.Windows.Forms.ColumnHeader();
			this.clIP = new System.Windows.Forms.ColumnHeader();
			this.cbOP1PROFILE = new System.Windows.Forms.ComboBox();
			this.nuOP1PORT = new System.Windows.Forms.NumericUpDown();
			this.cbOP1CD = new System.Windows.Forms.ComboBox();
			this.edSecureKey = new System.Windows.Forms.TextBox();
			this.cmSecurityKeyRequest = new System.Windows.Forms.ContextMenu();
			this.mitGetKey = new System.Windows.Forms.MenuItem();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.edPlayList = new System.Windows.Forms.TreeView();
			this.CDMEDIAINFO = new System.Windows.Forms.TextBox();
			this.LEventTimer = new System.Windows.Forms.Timer();
			this.cbAUXName = new System.Windows.Forms.ComboBox();
			this.cbAUXInput = new System.Windows.Forms.ComboBox();
			this.cbAUXAudio = new System.Windows.Forms.ComboBox();
			this.cbAUXVideo = new System.Windows.Forms.ComboBox();
			this.ddIPAddress = new System.Windows.Forms.DomainUpDown();
			this.lbIPAddress = new System.Windows.Forms.Label();
			// 
			// SkinMain
			// 
			this.SkinMain.Size = new System.Drawing.Size(246, 302);
			// 
			// cbTest
			// 
			this.cbTest.Location = new System.Drawing.Point(8, 8);
			this.cbTest.Size = new System.Drawing.Size(24, 22);
			this.cbTest.Visible = false;
			// 
			// pbPopUp
			// 
			this.pbPopUp.Location = new System.Drawing.Point(160, 0);
			this.pbPopUp.Size = new System.Drawing.Size(80, 32);
			this.pbPopUp.Visible = false;
			// 
			// edPortNumber
			// 
			this.edPortNumber.Location = new System.Drawing.Point(48, 8);
			this.edPortNumber.Maximum = new System.Decimal(new int[] {
																		 65535,
																		 0,
																		 0,
																		 0});
			this.edPortNumber.Size = new System.Drawing.Size(24, 20);
			this.edPortNumber.Visible = false;
			this.edPortNumber.GotFocus += new System.EventHandler(this.edSecureKey_GotFocus);
			// 
			// edServerName
			// 
			this.edServerName.Location = new System.Drawing.Point(8, 32);
			this.edServerName.Size = new System.Drawing.Size(24, 22);
			this.edServerName.Text = "";
			this.edServerName.Visible = false;
			this.edServerName.GotFocus += new System.EventHandler(this.edSecureKey_GotFocus);
			// 
			// lvServersAround
			// 
			this.lvServersAround.Columns.Add(this.clServerName);
			this.lvServersAround.Columns.Add(this.clPort);
			this.lvServersAround.Columns.Add(this.clIP);
			this.lvServersAround.FullRowSelect = true;
			this.lvServersAround.Location = new System.Drawing.Point(40, 32);
			this.lvServersAround.Size = new System.Drawing.Size(40, 32);
			this.lvServersAround.View = System.Windows.Forms.View.Details;
			this.lvServersAround.Visible = false;
			this.lvServersAround.SelectedIndexChanged += new System.EventHandler(this.lvServersAround_SelectedIndexChanged);
			// 
			// clServerName
			// 
			this.clServerName.Text = "Name";
			this.clServerName.Width = 90;
			// 
			// clPort
			// 
			this.clPort.Text = "Port";
			this.clPort.Width = 50;
			// 
			// clIP
			// 
			this.clIP.Text = "IP";
			this.clIP.Width = 60;
			// 
			// cbOP1PROFILE
			// 
			this.cbOP1PROFILE.Location = new System.Drawing.Point(8, 72);
			this.cbOP1PROFILE.Size = new System.Drawing.Size(24, 22);
			this.cbOP1PROFILE.Visible = false;
			// 
			// nuOP1PORT
			// 
			this.nuOP1PORT.Location = new System.Drawing.Point(32, 72);
			this.nuOP1PORT.Maximum = new System.Decimal(new int[] {
																	  65000,
																	  0,
																	  0,
																	  0});
			this.nuOP1PORT.Size = new System.Drawing.Size(24, 20);
			this.nuOP1PORT.Visible = false;
			this.nuOP1PORT.GotFocus += new System.EventHandler(this.edSecureKey_GotFocus);
			// 
			// cbOP1CD
			// 
			this.cbOP1CD.Location = new System.Drawing.Point(56, 72);
			this.cbOP1CD.Size = new System.Drawing.Size(24, 22);
			this.cbOP1CD.Visible = false;
			// 
			// edSecureKey
			// 
			this.edSecureKey.ContextMenu = this.cmSecurityKeyRequest;
			this.edSecureKey.Location = new System.Drawing.Point(80, 8);
			this.edSecureKey.MaxLength = 38;
			this.edSecureKey.Size = new System.Drawing.Size(24, 22);
			this.edSecureKey.Text = "";
			this.edSecureKey.Visible = false;
			this.edSecureKey.GotFocus += new System.EventHandler(this.edSecureKey_GotFocus);
			// 
			// cmSecurityKeyRequest
			// 
			this.cmSecurityKeyRequest.MenuItems.Add(this.mitGetKey);
			// 
			// mitGetKey
			// 
			this.mitGetKey.Text = "Request Key";
			this.mitGetKey.Click += new System.EventHandler(this.mitGetKey_Click);
			// 
			// edPlayList
			// 
			this.edPlayList.ImageIndex = -1;
			this.edPlayList.Location = new System.Drawing.Point(104, 40);
			this.edPlayList.SelectedImageIndex = -1;
			this.edPlayList.Size = new System.Drawing.Size(128, 64);
			this.edPlayList.Visible = false;
			this.edPlayList.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.edPlayList_AfterSelect);
			// 
			// CDMEDIAINFO
			// 
			this.CDMEDIAINFO.AcceptsReturn = true;
			this.CDMEDIAINFO.AcceptsTab = true;
			this.CDMEDIAINFO.BackColor = System.Drawing.SystemColors.WindowFrame;
			this.CDMEDIAINFO.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.CDMEDIAINFO.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.CDMEDIAINFO.Location = new System.Drawing.Point(8, 104);
			this.CDMEDIAINFO.Multiline = true;
			this.CDMEDIAINFO.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.CDMEDIAINFO.Size = new System.Drawing.Size(24, 20);
			this.CDMEDIAINFO.Text = "";
			this.CDMEDIAINFO.Visible = false;
			this.CDMEDIAINFO.WordWrap = false;
			// 
			// LEventTimer
			// 
			this.LEventTimer.Interval = 250;
			this.LEventTimer.Tick += new System.EventHandler(this.LEventTimer_Tick);
			// 
			// cbAUXName
			// 
			this.cbAUXName.Location = new System.Drawing.Point(8, 128);
			this.cbAUXName.Size = new System.Drawing.Size(24, 22);
			this.cbAUXName.Visible = false;
			this.cbAUXName.SelectedIndexChanged += new System.EventHandler(this.cbAUXName_SelectedIndexChanged);
			// 
			// cbAUXInput
			// 
			this.cbAUXInput.Enabled = false;
			this.cbAUXInput.Location = new System.Drawing.Point(80, 128);
			this.cbAUXInput.Size = new System.Drawing.Size(24, 22);
			this.cbAUXInput.Visible = false;
			// 
			// cbAUXAudio
			// 
			this.cbAUXAudio.Location = new System.Drawing.Point(56, 128);
			this.cbAUXAudio.Size = new System.Drawing.Size(24, 22);
			this.cbAUXAudio.Visible = false;
			// 
			// cbAUXVideo
			// 
			this.cbAUXVideo.Location = new System.Drawing.Point(32, 128);
			this.cbAUXVideo.Size = new System.Drawing.Size(24, 22);
			this.cbAUXVideo.Visible = false;
			this.cbAUXVideo.SelectedIndexChanged += new System.EventHandler(this.cbAUXVideo_SelectedIndexChanged);
			// 
			// ddIPAddress
			// 
			this.ddIPAddress.Location = new System.Drawing.Point(8, 248);
			this.ddIPAddress.ReadOnly = true;
			this.ddIPAddress.Size = new System.Drawing.Size(116, 20);
			this.ddIPAddress.Visible = false;
			// 
			// lbIPAddress
			// 
			this.lbIPAddress.Location = new System.Drawing.Point(9, 232);
			this.lbIPAddress.Size = new System.Drawing.Size(114, 16);
			this.lbIPAddress.Text = "IP Addresses:";
			this.lbIPAddress.Visible = false;
			// 
			// frmCommander
			// 
			this.Controls.Add(this.lbIPAddress);
			this.Controls.Add(this.ddIPAddress);
			this.Controls.Add(this.cbAUXVideo);
			this.Controls.Add(this.cbAUXAudio);
			this.Controls.Add(this.cbAUXInput);
			this.Controls.Add(this.cbAUXName);
			this.Controls.Add(this.CDMEDIAINFO);
			this.Controls.Add(this.edPlayList);
			this.Controls.Add(this.edSecureKey);
			this.Controls.Add(this.cbOP1CD);
			this.Controls.Add(this.nuOP1PORT);
			this.Controls.Add(this.cbOP1PROFILE);
			this.Controls.Add(this.lvServersAround);
			this.Controls.Add(this.edServerName);
			this.Controls.Add(this.edPortNumber);
			this.Controls.Add(this.pbPopUp);
			this.Controls.Add(this.cbTest);
			this.Controls.Add(this.SkinMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Text = "X-Play Commander";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmCommander_Closing);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			try
			{
				Application.Run(new frmCommander());
			}
			catch
			{
			}
		}
		/// <summary>
		/// The finally block restores the cursor and starts the timer even if connecting throws, so
		/// polling always begins here.
		/// </summary>
		private void Init()
		{
			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				SkinMObj.ActionBL(GlobalDeclarations.SKIN_CONNECT,true);
				SkinMObj.BringFormToFront();
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				this.LEventTimer.Enabled = true;
			}
		}

		
		/// <summary>
		/// The flag tells GetKey whether this is a release (true) or a press (false); X and Y are
		/// relative to SkinMain.
		/// </summary>
		private void SkinMain_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			SkinMObj.GetKey(e.X,e.Y,false);
			Application.DoEvents();
		}

		private void SkinMain_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Application.DoEvents();
			SkinMObj.GetKey(e.X,e.Y,true);		
			Application.DoEvents();

		}

		/// <summary>
		/// Column order is Name, Port, IP, so SubItems[1] holds the port. Text that is not a
		/// number, or a value above 65535, throws here.
		/// </summary>
		private void lvServersAround_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.lvServersAround.SelectedIndices.Count == 0)
			{
				return;
			}
			this.edServerName.Text = this.lvServersAround.Items[this.lvServersAround.SelectedIndices[0]].Text;
			edPortNumber.Value = Convert.ToDecimal(this.lvServersAround.Items[this.lvServersAround.SelectedIndices[0]].SubItems[1].Text);
		
		}



		/// <summary>
		/// Shared GotFocus handler for several text and number inputs; it shows the soft keyboard.
		/// </summary>
		private void edSecureKey_GotFocus(object sender, System.EventArgs e)
		{
			this.inputPanel1.Enabled = true;
		}

		private void mitGetKey_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Server details are saved before the key request is made.
				SkinMObj.SaveServerInfo();
				
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
						
				LocalCommunications lc = new LocalCommunications();
				string Key = lc.GetSecureKeyFromServer();
				if (Key != string.Empty) 
				{			
					// Writes the key through a fresh ConfigClass, which rewrites the config file.
					ConfigClass c = new ConfigClass(GlobalDeclarations.GetAppPath());							
					c.SetValue(GlobalDeclarations.CONFIG_SECURETY_KEY,Key);
					this.edSecureKey.Text = Key;
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Security Key is Empty or Server is not running");
				}
			}
			catch 
			{
				System.Windows.Forms.MessageBox.Show("Security Key is Empty or Server is not running");
			}	
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void edPlayList_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Asks the server for the node's children, using the node's Tag as the ID. IsFiles chooses
		/// between playlist data and the CD tree. A node without a Tag throws.
		/// </summary>
		private void edPlayList_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			if (SkinMObj.IsFiles)
			{
				SkinMObj.SendCommand(SkinMObj.ClientCom,XPlayCommands.CommandID.GetPlayData,"PlayListID",e.Node.Tag.ToString());		
			}
			else
			{
				SkinMObj.SendCommand(SkinMObj.ClientCom,XPlayCommands.CommandID.ExploreCDTree,"PlayListID",e.Node.Tag.ToString());							
			}
			this.edPlayList.SelectedNode = e.Node;
		}

		
		private void LEventTimer_Tick(object sender, System.EventArgs e)
		{
            try
			{		
				// The timer is off while work runs so a slow tick cannot overlap the next one;
				// finally turns it back on even after a swallowed error.
				this.LEventTimer.Enabled =false;
				Com.Beltetro.RD.Core.Communcations.MessageClass mc = null;

				if (SkinMObj.IsConnected)
				{
					// At most one message is read per tick.
					mc = SkinMObj.LocalCom.LocalReadQueue();
				
					if (mc != null)
					{	
						SkinMObj.ReceivedEvent(mc);		
					}
				}
				if (this.TKeyHook.IsKeyHookON)
				{
					SkinMObj.ProcessKHook(this.TKeyHook.GetKeyHookStatus());
				}

				ArrayList myReminders = SkinMObj.TempRm.GetReminders();
				foreach (Reminder.ReminderInfo ri in myReminders)
				{
					SkinMObj.ReminderEvent(ri);
				}
			}
			catch
			{
			}
			finally
			{
				this.LEventTimer.Enabled = true;
			}
		}

		private void frmCommander_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancels every close request, so the form stays open.
			e.Cancel = true;
		}

		private void cbAUXName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.cbAUXName.SelectedValue != null)
			{
				SkinMObj.SendCommand(SkinMObj.ClientCom,XPlayCommands.CommandID.SetAuxSource,"AUXNAME",this.cbAUXName.SelectedValue.ToString());		
			}
		}

		private void cbAUXVideo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.cbAUXVideo.SelectedValue != null)
			{
				// An entry whose value is -1 sends nothing; any other entry sends its display
				// text, not its value.
				if (this.cbAUXVideo.SelectedValue.ToString() != "-1")
				{
					SkinMObj.SendCommand(SkinMObj.ClientCom,XPlayCommands.CommandID.CHANGEVSOURCEBYNAME,"VSOURCENAME",this.cbAUXVideo.Text);		
				}
			}		
		}
	}
	
}
