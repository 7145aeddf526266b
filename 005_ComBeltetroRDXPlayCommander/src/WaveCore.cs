/*
 * Reads and steps the wave output volume through the Windows CE coredll waveOut functions. Each
 * get or set opens device 0, acts on that handle and closes it, so no handle is kept between
 * calls. VolumeUp and VolumeDown read the level through GetVolume, move it by 10000, and write it
 * back through SetVolume with the same level in both 16-bit halves.
 */
namespace Com.Beltetro.RD.XPlayCommander
{
    using System;
    using System.Runtime.InteropServices;

    public class WaveCore
    {
        // Methods
        [DllImport("coredll.dll", SetLastError=true)]
        public static extern int waveOutClose(IntPtr hwo);
        [DllImport("coredll.dll", SetLastError=true)]
        public static extern int waveOutGetVolume(IntPtr hwo, ref int pdwVolume);
        [DllImport("coredll.dll", SetLastError=true)]
        public static extern int waveOutOpen(out IntPtr t, int id, WaveFormatEx pwfx, IntPtr dwCallback, int dwInstance, int fdwOpen);
        [DllImport("coredll.dll", SetLastError=true)]
        public static extern int waveOutSetVolume(IntPtr hwo, int dwVolume);

        /// <summary>
        /// Returns the packed reading, with the left channel in the low word and the right channel
        /// in the high word, or 0 if a call throws.
        /// </summary>
        public int GetVolume() {
            try {
                WaveFormatEx format = new WaveFormatEx();
                IntPtr phwo = IntPtr.Zero;
                int pdwVolume = 0;
                waveOutOpen(out phwo, 0, format, IntPtr.Zero, 0, 0);
                waveOutGetVolume(phwo, ref pdwVolume);
                waveOutClose(phwo);
                return pdwVolume;
            }
            catch {
                return 0;
            }
        }

        public void SetVolume(int Volume) {
            try {
                WaveFormatEx format = new WaveFormatEx {
                                                           Channels = 2
                                                       };
                IntPtr phwo = IntPtr.Zero;
                waveOutOpen(out phwo, 0, format, IntPtr.Zero, 0, 0);
                waveOutSetVolume(phwo, Volume);
                waveOutClose(phwo);
            }
            catch {
            }
        }

        public int VolumeDown() {
            try {
                // The level is the left channel's, the low word of the reading; both channels are
                // set to the new level.
                int volume = GetVolume() & 0xffff;
                // A level already at 0 is returned without writing.
                if (volume > 0) {
                    // Steps down by 10000 and clamps at 0; for example, 12288 gives 2288 and sets
                    // 0x08F008F0.
                    volume -= 0x2710;
                    if (volume < 0) volume = 0;
                    SetVolume(volume | (volume << 16));
                }
                return volume;
            }
            catch {
                return 0;
            }
        }

        public int VolumeUp() {
            try {
                int volume = GetVolume() & 0xffff;
                volume += 0x2710;
                // At or past 0xffff the level becomes -1, whose combined value is all ones, full
                // on both channels, and -1 is returned; for example, 60000 gives 70000, then -1.
                if (volume >= 0xffff) volume = -1;
                SetVolume(volume | (volume << 16));
                return volume;
            }
            catch {
                return 0;
            }
        }
    }
}
