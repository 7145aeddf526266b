using System;
using System.Windows.Forms;

namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// A plain form; only the unwired menuItem5_Click opens it.
	/// </summary>
	public class Test : System.Windows.Forms.Form
	{
		public Test()
		{
			this.Text = "Test";
		}
	}
}
