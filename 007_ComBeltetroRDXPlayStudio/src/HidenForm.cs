/*
 * Runs the application as a hidden form whose only visible part is a tray icon. The constructor
 * checks for Windows Media Player by building an MPlayerCore, then starts the communications
 * server through an EventsManager. Any startup failure sets DoExit, and the Activated handler then
 * closes the form. The tray menu opens the About, Activation and Options dialogs and stops the
 * server on Exit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Com.Beltetro.RD.Core.Communcations;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// Summary description for HidenForm.
	/// </summary>
	public class HidenForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NotifyIcon XPSIcon;
		private System.Windows.Forms.ContextMenu XPSCMenu;
		private System.Windows.Forms.MenuItem mitAbout;
		private System.Windows.Forms.MenuItem mitActivation;
		private System.Windows.Forms.MenuItem mitOptionsSeparator;
		private System.Windows.Forms.MenuItem mitOptions;
		private System.Windows.Forms.MenuItem mitExitSeparator;
		private System.Windows.Forms.MenuItem mitExit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private ComunicatorSXClass XPServer;
        private EventsManager XPEventsManager;

        /// <summary>
        /// Set when startup fails. It is checked on activation, so the form closes once the message
        /// loop is running rather than inside the constructor.
        /// </summary>
        private bool DoExit = false;

		public HidenForm()
		{
			//
			// Required for Windows Form Designer support
			//
            try
            {
                InitializeComponent();

                try
                {
                    // Created only to test that the player can be created; the instance is then
                    // discarded.
                    MPlayerCore MPC = new MPlayerCore();

                }
                catch
                {
                    MessageBox.Show ("Windows Media Player is not found. Please install Windows Media Player version 9 or higher.", "Error");
                    DoExit =true;
                }
                // Still runs after a failed player check; DoExit makes the form close later
                // anyway.
                StartServer();
            }
            catch
            {
                DoExit = true;
            }
		}

        private void StartServer()
        {
            // Both objects are kept in fields so that Exit and Options can later stop and restart
            // the server.
            XPServer = new ComunicatorSXClass();
            XPEventsManager = new EventsManager(XPServer);
            XPEventsManager.StartServer();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HidenForm));
            this.XPSIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.XPSCMenu = new System.Windows.Forms.ContextMenu();
            this.mitAbout = new System.Windows.Forms.MenuItem();
            this.mitActivation = new System.Windows.Forms.MenuItem();
            this.mitOptionsSeparator = new System.Windows.Forms.MenuItem();
            this.mitOptions = new System.Windows.Forms.MenuItem();
            this.mitExitSeparator = new System.Windows.Forms.MenuItem();
            this.mitExit = new System.Windows.Forms.MenuItem();
            // 
            // XPSIcon
            // 
            this.XPSIcon.ContextMenu = this.XPSCMenu;
            this.XPSIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("XPSIcon.Icon")));
            this.XPSIcon.Text = "X-Play Studio";
            this.XPSIcon.Visible = true;
            // 
            // XPSCMenu
            // 
            this.XPSCMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mitAbout,
            this.mitActivation,
            this.mitOptionsSeparator,
            this.mitOptions,
            this.mitExitSeparator,
            this.mitExit});
            // 
            // mitAbout
            // 
            this.mitAbout.Index = 0;
            this.mitAbout.Text = "About";
            this.mitAbout.Click += new System.EventHandler(this.mitAbout_Click);
            // 
            // mitActivation
            // 
            this.mitActivation.Index = 1;
            this.mitActivation.Text = "Activation";
            this.mitActivation.Click += new System.EventHandler(this.mitActivation_Click);
            // 
            // mitOptionsSeparator
            // 
            this.mitOptionsSeparator.Index = 2;
            this.mitOptionsSeparator.Text = "-";
            // 
            // mitOptions
            // 
            this.mitOptions.Index = 3;
            this.mitOptions.Text = "Options";
            this.mitOptions.Click += new System.EventHandler(this.mitOptions_Click);
            // 
            // mitExitSeparator
            // 
            this.mitExitSeparator.Index = 4;
            this.mitExitSeparator.Text = "-";
            // 
            // mitExit
            // 
            this.mitExit.Index = 5;
            this.mitExit.Text = "Exit";
            this.mitExit.Click += new System.EventHandler(this.mitExit_Click);
            // 
            // HidenForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(128, 38);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "HidenForm";
            this.Text = "XPS";
            this.Activated += new System.EventHandler(this.HidenForm_Activated);

        }
        #endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form hides itself each time it is activated, leaving the tray icon as the user's
			// entry point.
			Application.Run(new HidenForm());
		}

		private void HidenForm_Activated(object sender, System.EventArgs e)
		{
			if (DoExit)
			{
				Close();
			}
			Hide();
		}

		private void mitExit_Click(object sender, System.EventArgs e)
		{
			// Hidden first so the tray icon does not stay in the notification area after the form
			// closes.
			XPSIcon.Visible = false;
			// Close runs whether or not StopServer throws.
			try
			{
                XPEventsManager.StopServer();
                Close();
			}
			catch
			{
				Close();
			}
		}

		private void mitOptions_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Creating the encoder serves as an availability check. Any exception in this
				// block, including one from the dialog or the restart, shows the encoder message.
				WMEncoderLib.WMEncoder WME = new WMEncoderLib.WMEncoderClass();
				Options O = new Options();
				O.ShowDialog();
				if (O.IsRestartServer)
				{
					XPEventsManager.StopServer();
					// Lets pending window messages run between stopping and restarting the server.
					Application.DoEvents();
                    XPEventsManager.StartServer();
				}
			}
			catch
			{
				MessageBox.Show ("Microsoft Media Encoder is not found. Please install Microsoft Media Encoder.","Error",
					MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

		}

		private void mitAbout_Click(object sender, System.EventArgs e)
		{
			About A = new About();
			A.ShowDialog();
		}

		private void mitActivation_Click(object sender, System.EventArgs e)
		{
			Activation A = new Activation();
			A.ShowDialog();
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			Test T = new Test();
			T.ShowDialog();
		}

	}
}
