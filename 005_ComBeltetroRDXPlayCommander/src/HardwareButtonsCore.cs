/*
 * Wraps native hotkey calls so that a window, whose handle the constructor receives, gets hardware
 * button presses. Buttons are registered with no modifiers, and the key code serves as both hotkey
 * id and virtual key, which lets UnregisterHardwareButton release a button by the same code.
 * FindAndRegisterAll derives the codes from registry subkey names, while BindHardwareButton only
 * calls UnregisterFunc1 with the Windows modifier.
 */
using System;
using System.Runtime.InteropServices;

namespace Com.Beltetro.RD.XPlayCommander
{
    public class HardwareButtonsCore
    {
        #region API

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers Modifiers, int key);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("aygshell.dll", SetLastError = true)]
        static extern bool SHSetAppKeyWndAssoc(byte bVk, IntPtr hWnd);

        [DllImport("coredll.dll")]
        protected static extern bool UnregisterFunc1(uint fsModifiers, int id);
        enum KeyModifiers: int
        {
            None = 0,
            Alt = 0x0001, Control = 0x2, Shift = 0x0004, Windows = 0x0008,
            Modkeyup = 0x1000
        }
        #endregion

        IntPtr LocalWindowHandler = IntPtr.Zero;
        public HardwareButtonsCore(IntPtr WindowHandler)
        {
            LocalWindowHandler = WindowHandler;
        }

        /// <summary>
        /// Returns UnregisterFunc1's result for this key code with the Windows modifier; it
        /// registers nothing itself.
        /// </summary>
        public bool BindHardwareButton(int KeyCode)
        {
            return UnregisterFunc1((uint)KeyModifiers.Windows, KeyCode);
        }

        /// <summary>
        /// Load all hardware buttons from registry and bind them
        /// </summary>
        public void FindAndRegisterAll()
        {
            try
            {
                RegistryKey HardwareButtonsReg =
                    Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Shell\Keys", false);
                // For each subkey whose name contains "40", the text after the first "40" is read
                // as hex. A name 40C1 gives C1, that is 193, which is registered as both id and
                // key 193. The loop bound is SubKeyCount, not the array length. Any exception,
                // such as a missing key or a tail that is not hex, ends the loop silently.
                string[] keynames = HardwareButtonsReg.GetSubKeyNames();
                for (int i = 0; i < HardwareButtonsReg.SubKeyCount; i++)
                {
                    int temp = keynames[i].IndexOf("40");
                    if (temp != -1)
                    {
                        int value = int.Parse(keynames[i].Substring(temp + 2,
                                     keynames[i].Length - temp - 2),
                                     System.Globalization.NumberStyles.HexNumber);
                        RegisterHotKey(LocalWindowHandler, value, KeyModifiers.None, value);
                    }
                }
                HardwareButtonsReg.Close();
            }
            catch { }
        }

        public bool RegisterHardwareButton(int KeyCode)
        {
            try
            {
                return RegisterHotKey(LocalWindowHandler, KeyCode, KeyModifiers.None, KeyCode);
            }
            catch { return false; }
        }

        public bool UnregisterHardwareButton(int KeyCode)
        {
            try
            {
                return UnregisterHotKey(LocalWindowHandler, KeyCode);
            }
            catch { return false; }
        }
    }
}
