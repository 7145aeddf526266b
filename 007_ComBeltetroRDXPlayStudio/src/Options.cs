/*
 * Builds a fixed-size dialog whose one Server tab is laid out row by row with AddRow, then fills
 * the controls from the registry through CommonUtilsClass as it is constructed. On OK it checks
 * the name and port, writes the settings back, calls SaveTV, sets IsRestartServer and closes with
 * DialogResult.OK. Cancel closes without running that handler. The controls are created and placed
 * before LoadServer and InitMedia run, because those two fill them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Com.Beltetro.RD.Core.CommonUtils;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// The server's settings: its name and port, whether the name is an IP address, start with
	/// Windows and the CD drive. OK stores them and asks for the server to restart.
	/// </summary>
	public partial class Options : System.Windows.Forms.Form
	{
		/// <summary>
		/// btnOK_Click sets this only after the name and port pass its check and every write,
		/// SaveTV included, has run.
		/// </summary>
		public bool IsRestartServer = false;

		private System.Windows.Forms.TabControl tabOptions;
		private System.Windows.Forms.TabPage tabServer;
		public System.Windows.Forms.TextBox txtServerName;
		public System.Windows.Forms.TextBox txtServerPort;
		public System.Windows.Forms.CheckBox chkIsIP;
		public System.Windows.Forms.CheckBox chkAutoStart;
		public System.Windows.Forms.ComboBox cbCDDrive;
		public System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public Options()
		{
			this.tabOptions = new System.Windows.Forms.TabControl();
			this.tabServer = new System.Windows.Forms.TabPage("Server");
			this.txtServerName = new System.Windows.Forms.TextBox();
			this.txtServerPort = new System.Windows.Forms.TextBox();
			this.chkIsIP = new System.Windows.Forms.CheckBox();
			this.chkAutoStart = new System.Windows.Forms.CheckBox();
			this.cbCDDrive = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tabOptions.Location = new System.Drawing.Point(8, 8);
			this.tabOptions.Size = new System.Drawing.Size(420, 290);
			this.tabOptions.TabPages.Add(this.tabServer);
			AddRow(this.tabServer, 0, "Server name", this.txtServerName);
			AddRow(this.tabServer, 1, "Server port", this.txtServerPort);
			this.chkIsIP.Text = "The name is an IP address";
			AddRow(this.tabServer, 2, "", this.chkIsIP);
			this.chkAutoStart.Text = "Start with Windows";
			AddRow(this.tabServer, 3, "", this.chkAutoStart);
			this.cbCDDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			AddRow(this.tabServer, 4, "CD drive", this.cbCDDrive);
			this.btnOK.Location = new System.Drawing.Point(272, 306);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(353, 306);
			this.btnCancel.Text = "Cancel";
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(436, 340);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.tabOptions, this.btnOK, this.btnCancel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Options";
			LoadServer();
			InitMedia();
		}

		/// <summary>Puts a label and its control on row Row of a page.</summary>
		private static void AddRow(Control Page, int Row, string Caption, Control Field)
		{
			Label Text = new Label();
			Text.Text = Caption;
			// Rows are 28 pixels apart and each field sits 2 pixels above its label: row 2 puts
			// the label at y 68 and the field at y 66.
			Text.Location = new System.Drawing.Point(8, 12 + Row * 28);
			Text.Size = new System.Drawing.Size(110, 20);
			Field.Location = new System.Drawing.Point(120, 10 + Row * 28);
			Field.Size = new System.Drawing.Size(280, 20);
			Page.Controls.Add(Text);
			Page.Controls.Add(Field);
		}

		private void LoadServer()
		{
			CommonUtilsClass CU = new CommonUtilsClass();
			// LoadServer and btnOK_Click both set REG_KEY to AUTOSTART_KEY before any registry
			// call, so they read and write through the same setting.
			CU.REG_KEY = GlobalDeclarations.AUTOSTART_KEY;
			this.txtServerName.Text = CU.ReadReg(GlobalDeclarations.SERVER_NAME_KEY, (object)SystemInformation.ComputerName).ToString();
			this.txtServerPort.Text = CU.ReadReg(GlobalDeclarations.SERVER_PORT_KEY, 6608).ToString();
			// StartServer takes the name as a host name while ISIP exists, else as an IP address.
			this.chkIsIP.Checked = !CU.RegExists(GlobalDeclarations.ISIP_KEY);
			// Start with Windows counts as on when a value AUTOSTART_KEY exists under
			// AUTOSTART_PATH; btnOK_Click writes the quoted executable path there or deletes it.
			this.chkAutoStart.Checked = CU.RegExists(GlobalDeclarations.AUTOSTART_PATH, GlobalDeclarations.AUTOSTART_KEY);
			this.cbCDDrive.Items.AddRange(new MPlayerCore().CDGetDrives(true).ToArray());
			int Drive = Convert.ToInt32(CU.ReadReg(GlobalDeclarations.CD_KEY, -1));
			// There is no break, so if several items share the stored number the last one is
			// selected. If none matches, the list keeps no selection and btnOK_Click writes no
			// CD_KEY. The cast needs every Value to be a boxed int.
			foreach (ComboObject CO in this.cbCDDrive.Items)
				if ((int)CO.Value == Drive)
					this.cbCDDrive.SelectedItem = CO;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			int Port;
			// A name made only of spaces fails through Trim, and port text such as "80a" fails
			// TryParse. The early return keeps the dialog open, because btnOK has no DialogResult
			// of its own.
			if (this.txtServerName.Text.Trim() == string.Empty || !int.TryParse(this.txtServerPort.Text, out Port))
			{
				MessageBox.Show("Enter the server name and a port number.", "Options");
				return;
			}
			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = GlobalDeclarations.AUTOSTART_KEY;
			CU.SaveReg(GlobalDeclarations.SERVER_NAME_KEY, this.txtServerName.Text.Trim());
			CU.SaveReg(GlobalDeclarations.SERVER_PORT_KEY, Port);
			// This is the inverse of LoadServer's read: a checked box removes ISIP_KEY and an
			// unchecked one creates it, since only whether it exists is read back.
			if (this.chkIsIP.Checked)
				CU.DeleteReg(GlobalDeclarations.ISIP_KEY);
			else
				CU.SaveReg(GlobalDeclarations.ISIP_KEY, false);
			if (this.chkAutoStart.Checked)
				CU.SaveReg(GlobalDeclarations.AUTOSTART_PATH, GlobalDeclarations.AUTOSTART_KEY, "\"" + Application.ExecutablePath + "\"");
			else
				CU.DeleteReg(GlobalDeclarations.AUTOSTART_PATH, GlobalDeclarations.AUTOSTART_KEY);
			if (this.cbCDDrive.SelectedItem != null)
				CU.SaveReg(GlobalDeclarations.CD_KEY, ((ComboObject)this.cbCDDrive.SelectedItem).Value);
			SaveTV();
			this.IsRestartServer = true;
			// Setting DialogResult closes a form shown with ShowDialog, and it happens only after
			// every write above has run.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}
	}
}
