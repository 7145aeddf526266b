// Stand-in for the bNb.Sec crypto library (a wrapper of the Windows CryptoAPI), which this
// machine lacks: only the members the project calls, over System.Security.Cryptography.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace bNb.Sec
{
    /// <summary>
    /// Each AcquireContext call hands out a new counting handle tied to a .NET random generator,
    /// and the provider type is ignored. CryptGenRandom fills the buffer from that generator and
    /// reports failure only through its false result.
    /// </summary>
    public enum ProvType
    {
        PROV_RSA_FULL = 1,
        RSA_FULL = PROV_RSA_FULL
    }

    public enum KeySpec
    {
        Exchange = 1,
        Signature = 2
    }

    public enum ErrCode
    {
        Success = 0
    }

    public static class Context
    {
        static readonly Dictionary<IntPtr, RandomNumberGenerator> Providers = new Dictionary<IntPtr, RandomNumberGenerator>();
        static int LastHandle;

        public static IntPtr AcquireContext(ProvType Type)
        {
            lock (Providers)
            {
                IntPtr Handle = new IntPtr(++LastHandle);
                Providers.Add(Handle, RandomNumberGenerator.Create());
                return Handle;
            }
        }

        internal static RandomNumberGenerator Provider(IntPtr Handle)
        {
            lock (Providers)
            {
                RandomNumberGenerator Rng;
                return Providers.TryGetValue(Handle, out Rng) ? Rng : null;
            }
        }

        public static bool ReleaseContext(IntPtr Handle)
        {
            lock (Providers)
            {
                RandomNumberGenerator Rng = Provider(Handle);
                if (Rng == null) return false;
                Rng.Dispose();
                return Providers.Remove(Handle);
            }
        }
    }

    public static class Crypto
    {
        public static bool CryptGenRandom(IntPtr Provider, int Length, byte[] Buffer)
        {
            RandomNumberGenerator Rng = Context.Provider(Provider);
            if (Rng == null || Buffer == null || Length > Buffer.Length) return false;
            byte[] Random = new byte[Length];
            Rng.GetBytes(Random);
            Array.Copy(Random, Buffer, Length);
            return true;
        }
    }

    public static class Error
    {
        public static ErrCode HandleRetVal(bool RetVal)
        {
            if (!RetVal) throw new CryptographicException("The crypto call failed.");
            return ErrCode.Success;
        }
    }
}
