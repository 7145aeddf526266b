/*
 * Holds shared enums, a status structure, skin and configuration key names, and small helpers used
 * across the commander. The helpers read a device identifier from the kernel through an I/O
 * control call and format it as GUID-style text, test whether the custom RSA provider can encrypt,
 * find the application's folder, and turn image bytes into a Bitmap. GetAppPath is static and
 * feeds ConfigClass in LocalCommunications. GetDeviceID is an instance method that
 * GetSecureKeyFromServer calls on a fresh instance. The helpers share no instance state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Com.Beltetro.RD.XPlayCommander
{
    public class GlobalDeclarations
    {
        #region Enumerator
        /// <summary>
        /// Kind of media session; None is first, so it is the enum's default (zero) value.
        /// </summary>
        public enum SessionType
        {
            None
            , CD
            , File
            , TV
            , AUX
            , Radio
        }
        /// <summary>
        /// One value per screen or skin state; declaration order fixes the numeric values, so
        /// inserting an entry renumbers every entry after it.
        /// </summary>
        public enum Skins
        {
            Connect
            , AppSelection
            , MediaSelection
            , TVPanel
            , CDPanel
            , Options1
            , Options2
            , AUX
            , Files
            , About
            , Keydown
            , FilesStopEvent
        }
        #endregion

        #region Structures
        /// <summary>
        /// Mutable value type: assigning or passing it copies all fields, so an update made to a
        /// copy does not reach the original.
        /// </summary>
        public struct AppStatuses
        {
            public bool OPT2IsCboxInitialized;
            public Guid SYSConReminderID;
            public string CurrentMediaInfo;
            public bool SYSConIsResponseReceived;
            public bool SYSConIsConnected;
            public string CurrentChannel;
            public string OldChannel;
        }
        #endregion

        #region Constant values
        public const string SKIN_PICTURE = "SKIN_PICTURE";
        public const string KEY_SKIN_FILE = "SKIN_FILE";
        public const string SKIN_MAIN = "XFMAIN";
        public const string X_PLAY_STUDIO_UDP_SEARCH_ID = "{7A05EF1C-F487-4BF4-8656-BF96C73BA88E}";
        /// <summary>
        /// These values are the key texts that LocalCommunications passes to ConfigClass.GetValue
        /// and SetValue. Their spelling, including SecuretyKey and DesfaultCD, must stay as is, or
        /// settings already stored under them are no longer found.
        /// </summary>
        public const string CONFIG_SECURETY_KEY = "SecuretyKey";
        public const string CONFIG_DEFAULT_CD = "DesfaultCD";
        public const string CONFIG_DEFAULT_PROFILE = "DefaultProfile";
        public const string CONFIG_STREAMING_PORT = "StreamingPortNumber";
        public const string CONFIG_SERVER_NAME = "ServerName";
        public const string CONFIG_PORT_NUMBER = "PortNumber";
        public const string FILE_START_PLAYER = "XPlayStartPlayer.ASX";


        #region CONNECT
        /// <summary>
        /// Each screen has a skin name starting with XF plus button names. Buttons here and in
        /// several later sections come in pairs whose second name adds a KD suffix to the first.
        /// </summary>
        public const string SKIN_CONNECT="XFCONNECT";
        public const string SKIN_BUTTON_CNCONNECT="CNBTNCONNECT";
        public const string SKIN_BUTTON_CNCONNECTKD="CNBTNCONNECTKD";
        public const string SKIN_BUTTON_CNABOUT="CNBTNABOUT";
        public const string SKIN_BUTTON_CNABOUTKD="CNBTNABOUTKD";
        public const string SKIN_BUTTON_CNOPTIONS="CNBTNOPTIONS";
        public const string SKIN_BUTTON_CNOPTIONSKD="CNBTNOPTIONSKD";
        #endregion

        #region ABOUT
        public const string SKIN_ABOUT="XFABOUT";
        public const string SKIN_BUTTON_ABCLOSE="ABCLOSE";
        public const string SKIN_BUTTON_ABCLOSEKD="ABCLOSEKD";
        #endregion
        
        #region OPTIONS 2
        public const string SKIN_OPTION2="XFOPTION2";
        public const string SKIN_BUTTON_OP2NEXT="OP2NEXT";
        public const string SKIN_BUTTON_OP2NEXTKD="OP2NEXTKD";
        public const string SKIN_BUTTON_OP2SEARCH="OP2SEARCH";
        public const string SKIN_BUTTON_OP2SEARCHKD="OP2SEARCHKD";
        public const string SKIN_BUTTON_OP2OK="OP2OK";
        public const string SKIN_BUTTON_OP2OKKD="OP2OKKD";
        public const string SKIN_BUTTON_OP2CANCEL="OP2CANCEL";
        public const string SKIN_BUTTON_OP2CANCELKD="OP2CANCELKD";
        #endregion

        #region OPTIONS 1
        public const string SKIN_OPTION1="XFOPTION1";
        public const string SKIN_BUTTON_OP1NEXT="OP1NEXT";
        public const string SKIN_BUTTON_OP1NEXTKD = "OP1NEXTKD";
        public const string SKIN_BUTTON_OP1OK = "OP1OK";
        public const string SKIN_BUTTON_OP1OKKD = "OP1OKKD";
        public const string SKIN_BUTTON_OP1CANCEL = "OP1CANCEL";
        public const string SKIN_BUTTON_OP1CANCELKD = "OP1CANCELKD";
        #endregion

        #region APP SELECTION
        public const string SKIN_APPSEL="XFAPPSEL";
        public const string SKIN_BUTTON_ASDISCON="ASDISCON";
        public const string SKIN_BUTTON_ASDISCONKD="ASDISCONKD";
        public const string SKIN_BUTTON_ASTOTALIN="ASTOTALIN";
        public const string SKIN_BUTTON_ASTOTALINKD="ASTOTALINKD";
        public const string SKIN_BUTTON_ASXPLAY="ASXPLAY";
        public const string SKIN_BUTTON_ASXPLAYKD="ASXPLAYKD";
        #endregion

        #region MPLAYER
        public const string SKIN_MPSEL="XFMPLAYER";
        public const string SKIN_BUTTON_MPPLAY="MPPLAY";
        public const string SKIN_BUTTON_MPPLAYKD="MPPLAYKD";
         public const string SKIN_BUTTON_MPCANCEL= "MPCANCEL";
        public const string SKIN_BUTTON_MPCANCELKD = "MPCANCELKD";
        public const string SKIN_BUTTON_MPMPLAYER = "MPMPLAYER";
        public const string SKIN_BUTTON_MPMPLAYERKD = "MPMPLAYERKD";
        public const string SKIN_BUTTON_MPFILES="MPFILES";
        public const string SKIN_BUTTON_MPFILESKD = "MPFILESKD";
        #endregion 

        #region MEDIA SELECTION
        public const string SKIN_MEDIASELECTION="XFMEDIASELECTION";
        public const string SKIN_BUTTON_MSTV="MSTV";
        public const string SKIN_BUTTON_MSTVKD = "MSTVKD";
        public const string SKIN_BUTTON_MSCD = "MSCD";
        public const string SKIN_BUTTON_MSCDKD = "MSCDKD";
        public const string SKIN_BUTTON_MSFILES = "MSFILES";
        public const string SKIN_BUTTON_MSFILESKD = "MSFILESKD";
        public const string SKIN_BUTTON_MSAUX = "MSAUX";
        public const string SKIN_BUTTON_MSAUXKD = "MSAUXKD";
        public const string SKIN_BUTTON_MSOPTIONS = "MSOPTIONS";
        public const string SKIN_BUTTON_MSOPTIONSKD = "MSOPTIONSKD";
        public const string SKIN_BUTTON_MSBACK = "MSBACK";
        public const string SKIN_BUTTON_MSBACKKD = "MSBACKKD";
        #endregion

        #region CD CONTROLPANEL
        /// <summary>
        /// Unlike the screens above, CD panel buttons, and TV panel buttons below, have one name
        /// each and no KD counterpart.
        /// </summary>
        public const string SKIN_XFCDCONTROL="XFCDCONTROL";
        public const string SKIN_BUTTON_CDCVOLUMEUP="CDCVOLUMEUP";
        public const string SKIN_BUTTON_CDCVOLUMEDOWN="CDCVOLUMEDOWN";
        public const string SKIN_BUTTON_CDCPLAY="CDCPLAY";
        public const string SKIN_BUTTON_CDCSTOP="CDCSTOP";
        public const string SKIN_BUTTON_CDCNEXTTR="CDCNEXTTR";
        public const string SKIN_BUTTON_CDCPREVTR="CDCPREVTR";
        public const string SKIN_BUTTON_CDCPAUSE="CDCPAUSE";
        public const string SKIN_BUTTON_CDCHIDEPANEL="CDCHIDEPANEL";
        #endregion

        #region TV CONTROLPANEL
        public const string SKIN_XFTVCONTROL = "XFTVCONTROL";
        public const string SKIN_BUTTON_TVCCHNEXT = "TVCCHNEXT";
        public const string SKIN_BUTTON_TVCCHPREV = "TVCCHPREV";
        public const string SKIN_BUTTON_TVCVOLUMEUP = "TVCVOLUMEUP";
        public const string SKIN_BUTTON_TVCVOLUMEDOWN = "TVCVOLUMEDOWN";
        public const string SKIN_BUTTON_TVCHIDEPANEL = "TVCHIDEPANEL";
        public const string SKIN_BUTTON_TVCSTOPSESSION = "TVCSTOPSESSION";
        public const string SKIN_BUTTON_TVC1 = "TVC1";
        public const string SKIN_BUTTON_TVC2 = "TVC2";
        public const string SKIN_BUTTON_TVC3 = "TVC3";
        public const string SKIN_BUTTON_TVC4 = "TVC4";
        public const string SKIN_BUTTON_TVC5 = "TVC5";
        public const string SKIN_BUTTON_TVC6 = "TVC6";
        public const string SKIN_BUTTON_TVC7 = "TVC7";
        public const string SKIN_BUTTON_TVC8 = "TVC8";
        public const string SKIN_BUTTON_TVC9 = "TVC9";
        public const string SKIN_BUTTON_TVC0 = "TVC0";
        #endregion

        #region AUX
        public const string SKIN_XFAUX = "XFAUX";
        public const string SKIN_BUTTON_AUXPLAY = "AUXPLAY";
        public const string SKIN_BUTTON_AUXPLAYKD = "AUXPLAYKD";
        public const string SKIN_BUTTON_AUXCANCEL = "AUXCANCEL";
        public const string SKIN_BUTTON_AUXCANCELKD = "AUXCANCELKD";
        #endregion


        #region Elements
        /// <summary>
        /// Element kinds are identified by braced GUID strings rather than by names; each constant
        /// has a distinct value.
        /// </summary>
        public const string ELEMENT_BUTTON = "{B4BAA8CB-45A1-4E26-AFF0-27E8E67E6FB3}";
        public const string ELEMENT_CBOX = "{E6E0FC58-601C-4C39-A825-120DD13105B1}";
        public const string ELEMENT_EDITBOX = "{2D24E57A-C06E-4728-837C-91E1B9DD71C1}";
        public const string ELEMENT_CHECKBOX = "{0BE5ADF8-B2FD-4664-B57D-830647E7A626}";
        public const string ELEMENT_RADIOBUTTON = "{21FC8768-0E00-4FBE-9552-1B7BDA8D0047}";
        public const string ELEMENT_TREEVIEW="{66FA5DD9-6F0B-49C4-AC28-23450994005F}";
        public const string ELEMENT_LISTVIEW="{F448A592-CC32-4947-AE51-4F29F8BF1F43}";
        public const string ELEMENT_DATAGRID="{1BB88E5B-62ED-44B2-AFCD-601E5229D61B}";
        public const string ELEMENT_NUMERICUPDOWN = "{56749D7D-814D-4A69-BA11-185EA9156139}";
        #endregion

        #endregion

        #region API

        /// <summary>
        /// Native coredll.dll call: it sends IoControlCode with an optional input buffer, fills
        /// OutputBuffer up to OutputBufferSize, reports the written byte count through
        /// BytesReturned and returns false on failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="KernelIoControl")]
        static extern bool KernelIoControl(Int32 IoControlCode, IntPtr InputBuffer, Int32 InputBufferSize, byte[] OutputBuffer, Int32 OutputBufferSize, ref Int32 BytesReturned);
        #endregion

        /// <summary>
        /// Parts of the control code. They are static but not readonly; IOCTL_HAL_GET_DEVICEID is
        /// computed from them once, in declaration order, when the class initializes, so changing
        /// them later does not change it.
        /// </summary>
        static int FILE_DEVICE_HAL = 0x00000101;
        static int FILE_ANY_ACCESS = 0x00000000;
        static int METHOD_BUFFERED = 0x00000000;
        /// <summary>
        /// Shift binds tighter than OR: 0x101 &lt;&lt; 16 gives 0x01010000, the access and method
        /// parts add zero, and OR with 0x54 yields 0x01010054.
        /// </summary>
        static int IOCTL_HAL_GET_DEVICEID = FILE_DEVICE_HAL << 16 | FILE_ANY_ACCESS << 14 | 0x00000054 | METHOD_BUFFERED;

        /// <summary>
        /// Returns true when building the custom RSA provider and encrypting a short Unicode test
        /// value both succeed, and false on any exception. The encrypted output is discarded.
        /// LocalCommunications.Connect uses the result to choose the win2k3 path.
        /// </summary>
        public static bool IsWin2003()
        {
            try
            {
                Com.Beltetro.Security.Cryptography.RSACryptoServiceProvider RSA = new Com.Beltetro.Security.Cryptography.RSACryptoServiceProvider(bNb.Sec.KeySpec.Exchange, true);
                byte [] TestData = Encoding.Unicode.GetBytes("Test");
                RSA.EncryptValue(TestData);
                return true;
            }
            catch{ return false; }
        }
        /// <summary>
        /// Parses GetDeviceID's text as a Guid. This works only when the platform part adds exactly
        /// 12 hex digits (6 bytes), completing the 8-4-4-4-12 layout. Other lengths make the Guid
        /// constructor throw FormatException, which is not caught here. GetDeviceID's failure text
        /// is itself GUID text and parses.
        /// </summary>
        public Guid GetGuidDeviceID()
        {
            return new Guid(GetDeviceID());
        }
        public string GetDeviceID()
        {
            // 256-byte output buffer; the call fills a header, and the header points to the ID
            // sections that follow it in the same buffer.
            byte[] data = new byte[256];
            int dataLength = data.Length;
            int lpBytesReturned = 0;
            bool result = KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, data, dataLength, ref lpBytesReturned);
            // When the control call fails, this branch returns Guid.Empty's text instead of
            // throwing, so the result keeps the GUID shape.
            if (!result)
            {
                return Guid.Empty.ToString();
            }
            // Header fields at byte offsets 4, 12 and 16 give where the preset ID starts, where
            // the platform ID starts and how many bytes the platform ID has. These values come
            // from the buffer and must lie inside its 256 bytes. Otherwise BitConverter or the
            // indexer throws, and nothing in this method catches it.
            int dwPresetIDOffset = BitConverter.ToInt32(data, 4);
            int dwPlatformIDOffset = BitConverter.ToInt32(data, 12);
            int dwPlatformIDSize = BitConverter.ToInt32(data, 16);
            // The first 10 preset bytes become hex groups of 8, 4, 4 and 4 digits with a trailing
            // hyphen, read as little-endian Int32 and Int16 values. For example, leading bytes 01
            // 00 00 00 print as 00000001. Negative Int16 values still print as four digits,
            // because hex formatting uses the type's width.
            StringBuilder deviceId = new StringBuilder();
            // Format the first section
            deviceId.Append(String.Format("{0:X8}-{1:X4}-{2:X4}-{3:X4}-",
             (BitConverter.ToInt32(data, dwPresetIDOffset + 0)),
             (BitConverter.ToInt16(data, dwPresetIDOffset + 4)),
             (BitConverter.ToInt16(data, dwPresetIDOffset + 6)),
             (BitConverter.ToInt16(data, dwPresetIDOffset + 8))));
            // Append each byte of the second section
            for (int i = dwPlatformIDOffset; i < (dwPlatformIDOffset + dwPlatformIDSize); i++)
            {
                // Each platform ID byte adds two uppercase hex digits, so a 6-byte section adds 12
                // digits.
                deviceId.Append(String.Format("{0:X2}", data[i]));
            }
            return deviceId.ToString();
        }
        public static string GetAppPath()
        {
            // Directory of the running assembly's first module with a trailing backslash, so
            // callers such as ConfigClass in LocalCommunications can append a file name directly.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + @"\";
        }

        public GlobalDeclarations()
        { 
        }

        /// <summary>
        /// Decodes image bytes into a Bitmap. Null input, unreadable data or any other exception
        /// yields null, so callers must check the result.
        /// </summary>
        public Bitmap ToBitmap(byte[] PictureData)
        {
            MemoryStream MS;
            try
            {
                MS = new MemoryStream(PictureData);
                return new Bitmap(MS);
            }
            catch
            {
                return null;
            }
        }
    }
}
