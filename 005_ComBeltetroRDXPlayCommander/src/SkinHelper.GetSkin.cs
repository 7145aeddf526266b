using System;
using System.Data;
using System.Drawing;

namespace Com.Beltetro.RD.XPlayCommander
{
    public partial class SkinHelper
    {
        /// <summary>
        /// The picture of the skin with that key, with its size and SkinID; null when the skin
        /// file has no such skin.
        /// </summary>
        public Bitmap GetSkin(string Key, out int SkinWidth, out int SkinHeight, bool IsKeyUp, out Guid SkinID)
        {
            SkinWidth = 0;
            SkinHeight = 0;
            SkinID = Guid.Empty;
            DataRow[] DR = dsSkin.Tables["Skin"].Select("Key = '" + (Key ?? "").Replace("'", "''") + "'");
            if (DR.Length == 0)
            {
                return null;
            }
            SkinWidth = (int)DR[0]["Width"];
            SkinHeight = (int)DR[0]["Height"];
            SkinID = new Guid(DR[0]["SkinID"].ToString());
            return ToBitmap((byte[])DR[0]["Picture"]);
        }
    }
}
