/*
 * Wraps a Microsoft.Win32 registry key and keeps a path name beside it. A root wrapper is built
 * from a RootKeys handle. OpenSubKey returns new wrappers whose name is the parent's name plus the
 * subkey, and ToString gives that name back.
 */
using System;

namespace Com.Beltetro.RD.XPlayCommander
{
    /// <summary>
    /// A registry key, over Microsoft.Win32: a root is named by its RootKeys handle.
    /// </summary>
    public sealed class RegistryKey
    {
        private Microsoft.Win32.RegistryKey Key;
        private readonly string Name;

        internal RegistryKey(uint Handle, string Name, bool Writable, bool IsRoot)
        {
            // Only these four roots are mapped; any other handle leaves Key null.
            switch ((RootKeys)Handle)
            {
                case RootKeys.ClassesRoot:
                    Key = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case RootKeys.CurrentUser:
                    Key = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case RootKeys.LocalMachine:
                    Key = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case RootKeys.Users:
                    Key = Microsoft.Win32.Registry.Users;
                    break;
            }
            this.Name = Name;
        }

        private RegistryKey(Microsoft.Win32.RegistryKey Key, string Name)
        {
            this.Key = Key;
            this.Name = Name;
        }

        /// <summary>
        /// Null when there is no such key.
        /// </summary>
        public RegistryKey OpenSubKey(string SubKey, bool Writable)
        {
            Microsoft.Win32.RegistryKey Found = Key.OpenSubKey(SubKey, Writable);
            // For example, opening A\B under a key named Root gives a key named Root\A\B. A
            // missing subkey gives null rather than a wrapper.
            return Found == null ? null : new RegistryKey(Found, Name + "\\" + SubKey);
        }

        public string[] GetSubKeyNames()
        {
            return Key.GetSubKeyNames();
        }

        public int SubKeyCount
        {
            get { return Key.SubKeyCount; }
        }

        public void Close()
        {
            Key.Close();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
