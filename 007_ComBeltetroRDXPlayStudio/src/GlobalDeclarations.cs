/*
 * Holds the registry names, XML element names and identifiers shared across the application, and
 * decides whether this copy runs as a trial. ValidateIsTrial reads a serial number from the
 * registry and builds a decryption key from it and the caller's device ID. It then checks up to
 * five stored encrypted entries for one that decrypts back to that same device ID.
 */
using System;
using System.Net.Sockets;
using Microsoft.Win32;
using Com.Beltetro.RD.Core;

using Com.Beltetro.RD.Core.CommonUtils;
using Com.Beltetro.RD.Core.CommonUtils.Security;
namespace Com.Beltetro.RD.XPlayStudio
{
	/// <summary>
	/// Summary description for GlobalDeclarations.
	/// </summary>
	public class GlobalDeclarations
	{
        /// <summary>
        /// ValidateIsTrial builds slot names as REG_KEY plus a digit from 1 to 5, which gives the
        /// same names as KEY1 to KEY5 below.
        /// </summary>
        public const string REG_KEY = "KEY";
        public const string REG_KEY1 = "KEY1";
        public const string REG_KEY2 = "KEY2";
        public const string REG_KEY3 = "KEY3";
        public const string REG_KEY4 = "KEY4";
        public const string REG_KEY5 = "KEY5";
        public const string REG_DEVICEID = "DEVICEID";
        public const string REG_SERIAL_NUMBER = "SERIAL_NUMBER";

        public const string REG_PATH = "SOFTWARE\\BELTETRO\\XPlayStudio";

        public const string CD_KEY = "CDDrive";

        //Application
        public const string SERVER_NAME_KEY = "ServerName";
        public const string SERVER_PORT_KEY = "ServerPort";
        public const string SERVER_SECURITY_KEY = "SecureKey";
        public const string ISIP_KEY = "ISIP";
        public const string AUTOSTART_KEY = "XPlayStudio";

        public const string AUTOSTART_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        public const string XML_PLLIST  = "PLLIST";
        public const string XML_PLPAR   = "PLPAR";
        public const string XML_PLCHIL  = "PLCHIL";


        public const string ITEM_TYPE_VIDEO = "{6f5f981d-f5ff-429d-9f42-8664ce8f2561}";
        public const string ITEM_TYPE_AUDIO = "{36269d3b-7922-4a11-be2a-ebcee0e27523}";

        //X-Play Studio
        public const string X_PLAY_STUDIO_UDP_SEARCH_ID = "{7A05EF1C-F487-4BF4-8656-BF96C73BA88E}";


        public GlobalDeclarations()
		{
		}

        /// <summary>
        /// Returns false only when a stored slot decrypts to DeviceID. A missing serial number, a
        /// malformed serial or any exception outside the per-slot decrypt gives true.
        /// </summary>
        public bool ValidateIsTrial(Guid DeviceID)
        {
            try
            {
                CommonUtilsClass CU = new CommonUtilsClass();
                CU.REG_KEY = GlobalDeclarations.AUTOSTART_KEY;
                if (CU.RegExists(GlobalDeclarations.REG_SERIAL_NUMBER))
                {
                    // Braces are stripped and the first 36 characters kept, the length of a
                    // hyphenated GUID. A shorter or malformed value throws into the outer catch,
                    // which returns true.
                    Guid MainID = new Guid(((string)CU.ReadReg(GlobalDeclarations.REG_SERIAL_NUMBER)).Replace("{", "").Replace("}", "").Substring(0, 36));
                    string IIVKey = MainID.ToString().Replace("-", "");
                    String SDeviceID = DeviceID.ToString().Replace("-", "");
                    // The key string is 11 characters from position 4 of the serial's 32 hex
                    // digits, then 13 characters from position 7 of the device ID's digits, 24
                    // characters in all. A different serial or device ID therefore gives a
                    // different key.
                    IIVKey = IIVKey.Substring(4, 11) + SDeviceID.Substring(7, 13);
                    XSecurityManagerClass SM = new XSecurityManagerClass(false);
                    SM.KeyIVSTR = IIVKey;

                    bool IsTrialTmp = true;
                    // Checks slots KEY1 through KEY5 in order and stops at the first one whose
                    // decrypted GUID equals DeviceID.
                    for (int i = 1; i < 6; i++)
                    {
                        object ISecureKey = CU.ReadReg(GlobalDeclarations.REG_KEY + i.ToString());
                        if (ISecureKey != null)
                        {
                            Guid R_DeviceID = Guid.Empty;
                            // A slot that fails to decrypt, or that does not decrypt to a GUID, is
                            // skipped instead of ending the search.
                            try
                            {
                                R_DeviceID = new Guid(SM.DecryptToString(ISecureKey.ToString()));
                            }
                            catch
                            {
                                R_DeviceID = Guid.Empty;
                                continue;
                            }

                            if (DeviceID == R_DeviceID)
                            {
                                IsTrialTmp = false;
                                break;
                            }
                        }

                    }
                    return IsTrialTmp;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }


    }
}
