/*
 * Wraps a DES provider around an 8-byte key and IV, either supplied or randomly generated, and
 * turns any failure during encryption, decryption or random generation into an empty result
 * instead of an exception. Strings pass through UTF-16 (Encoding.Unicode) in both directions.
 */
using System;
using System.Security.Cryptography;
using bNb.Sec;

namespace Com.Beltetro.RD.Common.CryptoUtil {
  public class DESBaseSecurityClass {
    private Com.Beltetro.Security.Cryptography.DESCryptoServiceProvider DESP;

    public DESBaseSecurityClass() : this(null, null) {
    }

    public DESBaseSecurityClass(byte[] Key, byte[] IV) {
      DESP = new Com.Beltetro.Security.Cryptography.DESCryptoServiceProvider();
      // Both values must be non-null to be used; if either is null, both are replaced with random
      // bytes.
      if (Key != null && IV != null) {
        DESP.Key = Key;
        DESP.IV = IV;
      } else {
        DESP.Key = GetRandomBytes(8);
        DESP.IV = GetRandomBytes(8);
      }
    }  

    public byte[] KeyIV {
      get {
        // The layout is bytes 0–7 for the key and bytes 8–15 for the IV.
        byte[] keyIV = new byte[16];
        DESP.Key.CopyTo(keyIV, 0);
        Array.Copy(DESP.IV, 0, keyIV, 8, 8);
        return keyIV;
      }
      set {
        // The value needs at least 8 plus the IV length bytes, or this throws.
        Array.Copy(value, 0, DESP.Key, 0, DESP.Key.Length);
        Array.Copy(value, 8, DESP.IV, 0, DESP.IV.Length);
      }
    }

    public byte[] Encrypt(byte[] Message) {
      try {
        return DESP.EncryptValue(Message);
      } catch {
        return new byte[0];
      }
    }

    public byte[] Encrypt(string Message) {
      return Encrypt(System.Text.Encoding.Unicode.GetBytes(Message));
    }

    public byte[] Decrypt(byte[] Message) {
      try {
        return DESP.DecryptValue(Message);
      } catch {
        return new byte[0];
      }
    }

    public string DecryptToString(byte[] Message) {
      try {
        byte[] retBytes = Decrypt(Message);
        return System.Text.Encoding.Unicode.GetString(retBytes, 0, retBytes.Length);
      } catch {
        return string.Empty;
      }
    }

    public static byte[] GetRandomBytes(int length) {
      byte[] seed = new byte[length];
      return GetRandomBytes(seed);
    }

    /// <summary>
    /// The seed array is filled in place and returned. If anything throws, an empty array is
    /// returned instead.
    /// </summary>
    public static byte[] GetRandomBytes(byte[] seed) {
      try {
        IntPtr context = Context.AcquireContext(ProvType.RSA_FULL);
        bool retVal = Crypto.CryptGenRandom(context, seed.Length, seed);
        Error.HandleRetVal(retVal);
        Context.ReleaseContext(context);
        return seed;
      } catch {
        return new byte[0];
      }
    }
  }
}
