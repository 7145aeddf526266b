/*
 * Shows a modal dialog whose serial box is prefilled from the same registry key that its OK
 * handler writes to. On OK, the handler reads the numbered key slots in turn and writes the serial
 * and the typed key together into the first usable slot. If every slot holds some other key,
 * nothing is written, a message is shown and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Com.Beltetro.RD.Core.CommonUtils;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// Stores the serial number and an activation key where GlobalDeclarations.ValidateIsTrial
	/// reads them: SERIAL_NUMBER, and the key in the first of KEY1 to KEY5 that is free or holds it.
	/// </summary>
	public class Activation : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblSerial;
		private System.Windows.Forms.Label lblKey;
		/// <summary>
		/// These controls are public, so code that holds the form can read or set the typed serial
		/// and key directly.
		/// </summary>
		public System.Windows.Forms.TextBox txtSerial;
		public System.Windows.Forms.TextBox txtKey;
		public System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public Activation()
		{
			this.lblSerial = new System.Windows.Forms.Label();
			this.lblKey = new System.Windows.Forms.Label();
			this.txtSerial = new System.Windows.Forms.TextBox();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblSerial.Location = new System.Drawing.Point(12, 15);
			this.lblSerial.Text = "Serial number";
			this.txtSerial.Location = new System.Drawing.Point(120, 12);
			this.txtSerial.Size = new System.Drawing.Size(260, 20);
			this.lblKey.Location = new System.Drawing.Point(12, 45);
			this.lblKey.Text = "Activation key";
			this.txtKey.Location = new System.Drawing.Point(120, 42);
			this.txtKey.Size = new System.Drawing.Size(260, 20);
			this.btnOK.Location = new System.Drawing.Point(224, 75);
			this.btnOK.Text = "OK";
			// OK carries no DialogResult of its own, so the form stays open unless btnOK_Click
			// sets one; Cancel closes the form with DialogResult.Cancel.
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(305, 75);
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(392, 110);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblSerial, this.txtSerial, this.lblKey, this.txtKey, this.btnOK, this.btnCancel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Activation";

			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = GlobalDeclarations.AUTOSTART_KEY;
			// The serial is read from the same key and value name that btnOK_Click saves to, so
			// reopening the dialog shows the last saved serial.
			this.txtSerial.Text = CU.ReadReg(GlobalDeclarations.REG_SERIAL_NUMBER, (object)string.Empty).ToString();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			CommonUtilsClass CU = new CommonUtilsClass();
			CU.REG_KEY = GlobalDeclarations.AUTOSTART_KEY;
			// Slots run from 1 to 5. For example, if slots 1 and 2 hold other keys and slot 3 is
			// empty, i = 3 is used. Typing a key already stored in slot 2 reuses slot 2 instead of
			// taking another slot.
			for (int i = 1; i < 6; i++)
			{
				object Stored = CU.ReadReg(GlobalDeclarations.REG_KEY + i.ToString());
				if (Stored == null || Stored.ToString() == this.txtKey.Text)
				{
					// The serial is saved only once a slot is found, so when all slots are full
					// both the stored serial and the keys stay unchanged.
					CU.SaveReg(GlobalDeclarations.REG_SERIAL_NUMBER, this.txtSerial.Text);
					CU.SaveReg(GlobalDeclarations.REG_KEY + i.ToString(), this.txtKey.Text);
					// Setting DialogResult closes the modal dialog with OK, and the return skips
					// the "in use" message.
					this.DialogResult = System.Windows.Forms.DialogResult.OK;
					return;
				}
			}
			MessageBox.Show("All five activation keys are in use.", "Activation");
		}
	}
}
