/*
 * Event arguments for OnNewSourceStart that carry the source state, media type and source index
 * given by the encoder callback; the constructor sets them once and read-only properties expose
 * them.
 */
using System;
namespace Com.Beltetro.RD.XPlayStudio
{
	public class EncoderStatus : System.EventArgs
	{
		WMEncoderLib.WMENC_SOURCE_STATE enumState;
		WMEncoderLib.WMENC_SOURCE_TYPE enumType;
		int iIndex;
		public EncoderStatus( WMEncoderLib.WMENC_SOURCE_STATE enumState, WMEncoderLib.WMENC_SOURCE_TYPE enumType,int iIndex)
		{
			this.enumState = enumState;
			this.enumType = enumType;
			this.iIndex = iIndex;
		}
		public WMEncoderLib.WMENC_SOURCE_STATE State
		{
			get
			{
				return enumState;
			}
		}
		public WMEncoderLib.WMENC_SOURCE_TYPE Type
		{
			get
			{
				return enumType;
			}
		}
		public int Index
		{
			get
			{
				return iIndex;
			}
		}
	}
}
