/*
 * Pairs display text with any value. List controls show the text through ToString, while the
 * caller reads the value back through Value.
 */
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Com.Beltetro.RD.Common;
using Com.Beltetro.RD.Core;

namespace Com.Beltetro.RD.XPlayCommander
{
	public class ComboObject
	{
		private object val;
		private string display;

		public ComboObject(string disp, object myvalue)
		{
			this.display = disp;
			this.val = myvalue;
		}
		public object Value
		{
			get { return this.val; }
			set { this.val = value; }
		}
		public string Display
		{
			get { return this.display; }
			set { this.display = value; }
		}
		public override string ToString()
		{
			return this.display;
		}
	}
}
