/*
 * Wraps three ciphers. DESBaseSecurityClass drives a DESCryptoServiceProvider from the
 * Com.Beltetro.Security.Cryptography namespace. Its 8-byte key and IV are either supplied or
 * filled by CryptGenRandom through bNb.Sec, and they are exposed together as one 16-byte KeyIV
 * buffer. RSABaseSecurityClass holds an RSA key pair that can be kept in the registry through
 * CommonUtilsClass, sealed with DPAPI for the current user and replaced after a set number of
 * minutes. XSecurityManagerClass does TripleDES in ECB mode with a 24-byte key that can be read
 * from the registry.
 */
namespace Com.Beltetro.RD.Core.CommonUtils.Security
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using bNb.Sec;

	public class DESBaseSecurityClass{

        private Com.Beltetro.Security.Cryptography.DESCryptoServiceProvider DESP;
        
        public DESBaseSecurityClass()
            : this(null, null)
        {
		}
		public DESBaseSecurityClass(byte[] Key,byte[] IV) {

            DESP = new Com.Beltetro.Security.Cryptography.DESCryptoServiceProvider();
            if (Key != null && IV != null)
            {
                DESP.Key = Key;
                DESP.IV = IV;
            }
            else
            {
                // If either argument is null, both key and IV become fresh random 8-byte values,
                // so a single supplied array is discarded.
                DESP.Key = DESBaseSecurityClass.GetRandomBytes(8);
                DESP.IV = DESBaseSecurityClass.GetRandomBytes(8);
            }
		}
        public byte[] KeyIV
        {
            get
            {
                // Layout: bytes 0–7 hold the key and bytes 8–15 hold the IV, matching the 8-byte
                // lengths set in the constructor.
                byte[] KeyIVbuffer = new byte[16];
                DESP.Key.CopyTo(KeyIVbuffer, 0);
                Array.Copy(DESP.IV, 0, KeyIVbuffer, 8, 8);
                return KeyIVbuffer;
            }
            set
            {

                // Copies into the arrays returned by DESP.Key and DESP.IV rather than assigning
                // new ones. Value needs at least 8 plus the IV length bytes, so 16.
                Array.Copy(value, 0, DESP.Key, 0, DESP.Key.Length);
                Array.Copy(value, 8, DESP.IV, 0, DESP.IV.Length);


            }
        }
		public byte[] Encrypt(byte[] Message)
		{
			try{

                // Any exception becomes an empty array, so callers must check the length instead
                // of catching.
                return DESP.EncryptValue(Message);
			}
			catch{

				return new byte[0];
			}

		}
		public byte[] Encrypt(string Message) {

			return Encrypt(Encoding.ASCII.GetBytes(Message));
		}
		public byte[] Decrypt(byte[] Message) {
			
			try{
				return DESP.DecryptValue(Message);
			}
			catch{

				return new byte[0];
			}

		}
		public string DecryptToString(byte[] Message) {

			try{
				
				// Decrypt already catches its own errors, so this catch only covers the decoding
				// step.
				byte[] buffer = Decrypt(Message);
				return Encoding.ASCII.GetString(buffer,0,buffer.Length);

			}
			catch{

				return string.Empty;
			}

		}
        public static byte[] GetRandomBytes(int length)
        {
            byte[] buffer = new byte[length];
            return GetRandomBytes(buffer);
        }
        /// <summary>
        /// Fills the given array in place and returns that same array. On any failure it returns a
        /// new empty array instead.
        /// </summary>
        public static byte[] GetRandomBytes(byte[] seed)
		{
            try
            {
                IntPtr hProv = Context.AcquireContext(ProvType.PROV_RSA_FULL);
                Error.HandleRetVal(Crypto.CryptGenRandom(hProv, seed.Length, seed));

                Context.ReleaseContext(hProv);

                return seed;
            }
            catch
            {
                return new byte[0];
            }
		}

	}
	
	public class RSABaseSecurityClass{


        private const string RSA_CREATION_DATE_KEY = "RSACreationDate";
        private const string RSA_KEY = "RSAKey";

		private RSACryptoServiceProvider RSAP;

        public RSABaseSecurityClass(bool ReadKeyFromReg)
            : this(ReadKeyFromReg, 0)
        {
        }
        public RSABaseSecurityClass(bool ReadKeyFromReg, int UpdateKeyEveryMinutes) 
            : this(ReadKeyFromReg, UpdateKeyEveryMinutes, "Security")
        {
        }

        /// <summary>
        /// Field initializers run before the constructor body, so CU exists by the time REG_KEY is
        /// assigned.
        /// </summary>
        CommonUtilsClass CU = new CommonUtilsClass();
        
        public RSABaseSecurityClass(bool ReadKeyFromReg, int UpdateKeyEveryMinutes, string RegKeyName)
        {
            CU.REG_KEY = RegKeyName;
		
			RSAP = new RSACryptoServiceProvider();
            // Rotation applies only when an interval is given and registry reading is on. Example:
            // date stored 10:00, interval 60, now 11:05. Since 11:00 < 11:05, the freshly
            // generated pair and a new date are saved. Otherwise the stored pair is loaded. With
            // ReadKeyFromReg false, the new pair stays in memory only.
            if (UpdateKeyEveryMinutes != 0 && ReadKeyFromReg != false)
            {
                if (CU.RegExists(RSA_CREATION_DATE_KEY))
                {
                    // SetValue stores a DateTime as its string form (REG_SZ), and
                    // Convert.ToDateTime parses it back using the current culture.
                    if (Convert.ToDateTime(CU.ReadReg(RSA_CREATION_DATE_KEY)).AddMinutes(UpdateKeyEveryMinutes) < DateTime.Now)
                    {

                        CU.SaveReg(RSA_CREATION_DATE_KEY, DateTime.Now);
                        CU.SaveReg(RSA_KEY, Seal(RSAP.ToXmlString(true)));
                    }
                    else
                    {
                        // Unprotect with CurrentUser scope only succeeds for the same Windows user
                        // that sealed the key.
                        RSAP.FromXmlString(Unseal(CU.ReadReg(RSA_KEY).ToString()));
                    }
                }
                else
                {
                    CU.SaveReg(RSA_CREATION_DATE_KEY, DateTime.Now);
                    CU.SaveReg(RSA_KEY, Seal(RSAP.ToXmlString(true)));
                }

            }
            else
            {
                if (ReadKeyFromReg)
                {
                    if (CU.RegExists(RSA_KEY))
                        RSAP.FromXmlString(Unseal(CU.ReadReg(RSA_KEY).ToString()));
                    else
                    {
                        CU.SaveReg(RSA_CREATION_DATE_KEY, DateTime.Now);
                        CU.SaveReg(RSA_KEY, Seal(RSAP.ToXmlString(true)));
                    }
                }
            }
		}
        /// <summary>
        /// The key pair is kept in the registry sealed for the current user (DPAPI), not as
        /// plain XML.
        /// </summary>
        private static string Seal(string KeyXml)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(KeyXml), null, DataProtectionScope.CurrentUser));
        }
        private static string Unseal(string SealedKey)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(SealedKey), null, DataProtectionScope.CurrentUser));
        }
		/// <summary>
		/// Setting XML that holds only public parameters replaces the whole pair, after which
		/// Decrypt returns empty arrays.
		/// </summary>
		public string PublicKey {
			
			get{
				return RSAP.ToXmlString(false);
			}
			set{
				RSAP.FromXmlString(value);
			}
		}
		public byte[] Encrypt(string Message) {

			return Encrypt(Encoding.UTF8.GetBytes(Message));
		}
		public byte[] Encrypt(byte[] Message) {
			
			// Uses OAEP padding, so input size is bounded by the key. With a 1024-bit key and
			// SHA-1 OAEP, the limit is 128 − 42 = 86 bytes.
			return RSAP.Encrypt(Message,true);
		}
		public string EncryptToString(string Message) {

			return Convert.ToBase64String(Encrypt(Message));
		}

		public byte[] Decrypt(byte[] Message) {
			
			try{
				return RSAP.Decrypt(Message,true);
			}
			catch{

				return new byte[0];
			}

		}
		public string DecryptToString(byte[] Message) {

			return Encoding.UTF8.GetString(Decrypt(Message));
		}
		public string DecryptToString(string Message) {

			// Expects the Base64 text produced by EncryptToString and decodes it before
			// decrypting.
			return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64CharArray(Message.ToCharArray(),0,Message.Length)));
		}

	}
	
	public class XSecurityManagerClass {

        private const string DES_KEY = "DESKey";

		private TripleDES SAL;
		public XSecurityManagerClass():this(false) {
		}
		public XSecurityManagerClass(bool ReadKeyFromConfig) : this(ReadKeyFromConfig,DES_KEY) {
		}
		public XSecurityManagerClass(bool ReadKeyFromConfig, string ConfigKeyName) {
			
			CommonUtilsClass RU = new CommonUtilsClass();
			// Always reads from the fixed XPlayStudio subkey under REG_PATH, whatever
			// ConfigKeyName is.
			RU.REG_KEY = "XPlayStudio";

			SAL = new TripleDESCryptoServiceProvider();
			SAL.Mode = System.Security.Cryptography.CipherMode.ECB;

			if (ReadKeyFromConfig)
				KeyIVSTR = RU.ReadReg(ConfigKeyName,(object)"").ToString();

		}
		public byte[] KeyIV {
			get{
				return SAL.Key;
			}
			set{
				// Only exactly 24 bytes (three 8-byte DES keys) are accepted. Any other length is
				// ignored silently, keeping the random key the provider generated.
				if (value.Length == 24) SAL.Key = value;
			}
		}
		/// <summary>
		/// The getter returns the key as Base64, but the setter uses the string's raw ASCII bytes.
		/// Only a 24-character string changes the key.
		/// </summary>
		public string KeyIVSTR {
			get{
				return Convert.ToBase64String(this.SAL.Key);
			}
			set {

				KeyIV = Encoding.ASCII.GetBytes(value);
			}
		}
		public byte[] Encrypt(byte[] Message) {
			
			// Uses the default PKCS7 padding on 8-byte blocks, so a 10-byte message encrypts to 16
			// bytes. A new encryptor is created on every call.
			return SAL.CreateEncryptor().TransformFinalBlock(Message,0,Message.Length);
		}
		public string EncryptToString(string Message) {

			return Convert.ToBase64String(Encrypt(Encoding.ASCII.GetBytes(Message)));
		}
		public byte[] Encrypt(string Message) {

			return Encrypt(Encoding.ASCII.GetBytes(Message));
		}
		public string DecryptToString(byte[] Message) {

			return Encoding.ASCII.GetString(Decrypt(Message));
		}
		public string DecryptToString(string Message) {

			return Encoding.ASCII.GetString(Decrypt(Convert.FromBase64CharArray(Message.ToCharArray(),0,Message.Length)));
		}
		public byte[] Decrypt(byte[] Message) {
			
			// Unlike the other two classes, there is no catch here: a wrong key or bad padding
			// throws CryptographicException to the caller.
			return SAL.CreateDecryptor().TransformFinalBlock(Message,0,Message.Length);
		}

	}

}
