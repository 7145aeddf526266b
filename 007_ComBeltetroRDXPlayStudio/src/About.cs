/*
 * Builds a fixed-size About dialog that shows the program name and the version of the running
 * assembly, with an OK button that closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// The program's name and version.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Button btnOK;

		public About()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblName.Location = new System.Drawing.Point(12, 12);
			this.lblName.Size = new System.Drawing.Size(260, 40);
			this.lblName.Text = "X-Play Studio\r\nVersion " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(197, 60);
			this.btnOK.Text = "OK";
			// btnOK is both the AcceptButton and an OK DialogResult button, so pressing Enter or
			// clicking it closes a ShowDialog call with DialogResult.OK.
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(284, 95);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblName, this.btnOK });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About X-Play Studio";
		}
	}
}
