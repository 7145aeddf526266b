/*
 * Turns polled key states into player events. Each GetKeyHookStatus call reads keys through
 * GetAsyncKeyState and updates a hold counter for key 0x27, so the caller's polling rate sets the
 * timing. A short press of 0x27 becomes Next, eight consecutive polls held become ShowPlayer, key
 * 0x25 gives Prev, and keys 0x28 and 0x26 change the volume directly. StartKeysHook and
 * StopKeyHook only set the flag that IsKeyHookON reports.
 */
using System;
using System.Runtime.InteropServices;

namespace Com.Beltetro.RD.XPlayCommander
{
    public class KeyHook
    {
        string SessionID;
        bool isKeyHookON;
        bool IsRightKeyHeld;
        int RightKeyHeldTicks;
        public enum KHEventType
        {
            ShowPlayer
            , Next
            , Prev
            , None
        }
        public KeyHook()
        {
            this.SessionID = Guid.Empty.ToString("B");
            isKeyHookON = false;
            IsRightKeyHeld = false;
            RightKeyHeldTicks = 0;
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
                // Any nonzero key state counts as pressed. While 0x27 is down, each poll sets
                // IsRightKeyHeld and adds one tick. Keys 0x25, 0x28 and 0x26 are checked only when
                // 0x27 is not down, and 0x25 takes precedence over the two volume keys.
                if (Convert.ToBoolean(GetAsyncKeyState(0x27)))
                {
                    IsRightKeyHeld = true;
                    RightKeyHeldTicks++;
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
                // Trace: for a key held three polls, ticks reach 3, and the branch below clears
                // IsRightKeyHeld on each poll, so the first poll after release returns Next and
                // resets ticks. For a key held eight polls, ShowPlayer fires and ticks restart at
                // 0, so holding on fires it again every eight polls, and release then produces no
                // Next.
                if (IsRightKeyHeld && RightKeyHeldTicks >= 8)
                {
                    RightKeyHeldTicks = 0;
                    return KHEventType.ShowPlayer;
                }
                else
                {
                    if (!IsRightKeyHeld && RightKeyHeldTicks > 0)
                    {

                        RightKeyHeldTicks = 0;
                        return KHEventType.Next;
                    }
                    else
                    {
                        IsRightKeyHeld = false;
                    }
                }
                // Key 0x86 also yields ShowPlayer, but only when no earlier branch has returned.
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
