using System;
using System.Runtime.InteropServices;

namespace Com.Beltetro.RD.XPlayCommander
{
    public class KeyHook
    {
        string SessionID;
        bool isKeyHookON;
        bool IsKeyUPUP;
        int CountKeyUPUP;
        public enum KHEventType
        {
            ShowPlayer
            , Next
            , Prev
            , None
        }
        public KeyHook()
        {
            Guid SID = System.Guid.Empty;
            this.SessionID = SID.ToString("B");
            isKeyHookON = false;
            IsKeyUPUP = false;
            CountKeyUPUP = 0;
        }

        [DllImport("coredll.dll")]
        private static extern short GetAsyncKeyState(int vkey);

        public void StartKeysHook()
        {
            try
            {
                isKeyHookON = true;
            }
            catch
            {
            }
        }
        public void StopKeyHook()
        {
            try
            {
                isKeyHookON = false;
            }
            catch
            {
            }
        }

        public bool IsKeyHookON
        {
            get
            {
                return isKeyHookON;
            }
        }

        public KHEventType GetKeyHookStatus()
        {
            try
            {
                if (Convert.ToBoolean(GetAsyncKeyState(0x27)))
                {
                    IsKeyUPUP = true;
                    CountKeyUPUP++;
                }
                else
                {
                    if (Convert.ToBoolean(GetAsyncKeyState(0x25)))
                    {
                        return KHEventType.Prev;
                    }
                    if (Convert.ToBoolean(GetAsyncKeyState(0x28)))
                    {
                        WaveCore WC = new WaveCore();
                        WC.VolumeDown();
                        return KHEventType.None;
                    }
                    if (Convert.ToBoolean(GetAsyncKeyState(0x26)))
                    {
                        WaveCore WC = new WaveCore();
                        WC.VolumeUp();
                        return KHEventType.None;
                    }
                }
                if (IsKeyUPUP && CountKeyUPUP >= 8)
                {
                    CountKeyUPUP = 0;
                    return KHEventType.ShowPlayer;
                }
                else
                {
                    if (!IsKeyUPUP && CountKeyUPUP > 0)
                    {

                        CountKeyUPUP = 0;
                        return KHEventType.Next;
                    }
                    else
                    {
                        IsKeyUPUP = false;
                    }
                }
                if (Convert.ToBoolean(GetAsyncKeyState(0x86)))
                {
                    return KHEventType.ShowPlayer;
                }
                return KHEventType.None;
            }
            catch
            {
                return KHEventType.None;
            }
        }

    }
}
