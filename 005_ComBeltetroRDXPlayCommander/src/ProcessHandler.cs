/*
 * Starts programs through ShellExecuteEx and exposes SendMessage from coredll.dll. CreateProcess
 * pins null-terminated character arrays for the file and the optional parameters, stores their
 * addresses in a ShellExecuteInfo that is marshaled as a pointer to its fields, makes the native
 * call and then frees the pins.
 */
using System;
using System.Runtime.InteropServices;

namespace Com.Beltetro.RD.XPlayCommander
{
    public class ProcessHandler
    {
        #region Structure for external methods

        /// <summary>
        /// A class, so P/Invoke passes it by reference, and the field order must match the native
        /// layout. cbSize 60 is its 15 fields at 4 bytes each.
        /// </summary>
        sealed class ShellExecuteInfo
        {
            public uint cbSize = 60;
            public uint fMask = 0x00000440;
            public IntPtr hwnd = IntPtr.Zero;
            public IntPtr lpVerb = IntPtr.Zero;
            public IntPtr lpFile = IntPtr.Zero;
            public IntPtr lpParameters = IntPtr.Zero;
            public IntPtr lpDirectory = IntPtr.Zero;
            public int nShow = 0;
            public IntPtr hInstApp = IntPtr.Zero;
            public IntPtr lpIDList = IntPtr.Zero;
            public IntPtr lpClass = IntPtr.Zero;
            public IntPtr hkeyClass = IntPtr.Zero;
            public uint dwHotKey = 0;
            public IntPtr hIcon = IntPtr.Zero;
            public IntPtr hProcess = IntPtr.Zero;
        };
        #endregion

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool ShellExecuteEx(ShellExecuteInfo ex); // external method imported

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        public static void Kill(IntPtr Handle)
        {

        }

        public static bool CreateProcess( string ApplicationName, string Parameters)
        {
            try
            {
                ShellExecuteInfo SHEInfo = new ShellExecuteInfo();
                // Pinning keeps the array from moving while native code reads it, and the appended
                // '\0' gives the native string its terminator.
                GCHandle LocProceedApplication = GCHandle.Alloc((ApplicationName + '\0').ToCharArray(), GCHandleType.Pinned);
                SHEInfo.lpFile = (IntPtr)((int)LocProceedApplication.AddrOfPinnedObject() + 4);
                GCHandle LocParameters = new GCHandle();
                // Empty Parameters leaves lpParameters zero and LocParameters unallocated, which
                // the IsAllocated check below relies on.
                if (Parameters != string.Empty)
                {
                    LocParameters = GCHandle.Alloc((Parameters + '\0').ToCharArray(), GCHandleType.Pinned);
                    SHEInfo.lpParameters = (IntPtr)((int)LocParameters.AddrOfPinnedObject() + 4);
                }
                bool Result=ShellExecuteEx(SHEInfo);
                    
                if (LocProceedApplication.IsAllocated)
                {
                    LocProceedApplication.Free();
                }
                if (LocParameters.IsAllocated)
                {
                    LocParameters.Free();
                }
                // Returns ShellExecuteEx's success flag; any managed exception yields false
                // instead.
                return Result;
            }
            catch
            {
                return false;
            }
        }
    }
}
