/*
 * A picture box that takes its size and position from a skin bitmap. LoadPresentation parses
 * presentation XML, turns the first SKIN_PICTURE item's bits into a bitmap and passes it to
 * LoadSkin to size, place and display it.
 */
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;

namespace Com.Beltetro.RD.XPlayCommander
{
	public class BaseImage : PictureBox
	{
		public BaseImage()
		{
		}

		/// <summary>
		/// Returns true when parsing succeeds, even if no skin item exists; any exception,
		/// including bad XML or unusable bitmap bits, gives false.
		/// </summary>
		private bool LoadPresentation(string PresentationXML)
		{
			try
			{
				Com.Beltetro.RD.Common.dsCommand Presentation = new Com.Beltetro.RD.Common.dsCommand();
                Presentation.ReadXml(new XmlTextReader(new MemoryStream(System.Text.Encoding.Unicode.GetBytes(PresentationXML))));
				
				Com.Beltetro.RD.Common.dsCommand.ComItemRow[] CmdRow = (Com.Beltetro.RD.Common.dsCommand.ComItemRow[])Presentation.ComItem.Select("ItemName = 'SKIN_PICTURE'");
				
				if (CmdRow.Length > 0)
				{	
					GlobalDeclarations gd = new GlobalDeclarations();
					LoadSkin(gd.ToBitmap(CmdRow[0].ItemBit));
				}
				return true;			
			}
			catch
			{
				return false;
			}
			
		}
		private void LoadSkin(System.Drawing.Bitmap Skin)
		{
			
			this.Height = Skin.Height;
			this.Width = Skin.Width;
			
			// Top changes only for tall skins; otherwise the current Top stays.
			if (this.Height >= 268)
			{
				this.Top = 0;
			}
			if (this.Width >= 240)
			{
				this.Left = 0;
			}
			else
			{
				// Centers the skin on x = 120. For example, width 200 gives Left 20.
				this.Left = 120 - this.Width/2;
			}
			this.Image = Skin;
		}
	}
}
