using System;
using System.Security.Cryptography;

namespace Com.Beltetro.Security.Cryptography {
  /// <summary>
  /// DES in CBC mode with PKCS7 padding. Key and IV keep the arrays they are given, so a caller
  /// may change them in place; only their first 8 bytes are used.
  /// </summary>
  public class DESCryptoServiceProvider {
    public byte[] Key { get; set; }
    public byte[] IV { get; set; }

    public byte[] EncryptValue(byte[] Value) {
      return Transform(Value, true);
    }

    public byte[] DecryptValue(byte[] Value) {
      return Transform(Value, false);
    }

    private byte[] Transform(byte[] Value, bool Encrypt) {
      byte[] key = new byte[8];
      byte[] iv = new byte[8];
      Array.Copy(Key, key, 8);
      Array.Copy(IV, iv, 8);
      using (DES des = DES.Create()) {
        ICryptoTransform transform = Encrypt ? des.CreateEncryptor(key, iv) : des.CreateDecryptor(key, iv);
        return transform.TransformFinalBlock(Value, 0, Value.Length);
      }
    }
  }

  /// <summary>
  /// An RSA key pair made for this instance; EncryptValue encrypts with its public key (OAEP).
  /// </summary>
  public class RSACryptoServiceProvider {
    private readonly System.Security.Cryptography.RSACryptoServiceProvider rsa;

    public RSACryptoServiceProvider(bNb.Sec.KeySpec KeySpec, bool NewKey) {
      rsa = new System.Security.Cryptography.RSACryptoServiceProvider(new CspParameters { KeyNumber = (int)KeySpec });
    }

    public byte[] EncryptValue(byte[] Value) {
      return rsa.Encrypt(Value, true);
    }
  }
}
