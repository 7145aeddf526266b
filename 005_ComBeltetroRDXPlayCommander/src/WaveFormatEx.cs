namespace Com.Beltetro.RD.XPlayCommander
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The WAVEFORMATEX layout that waveOutOpen takes: 16-bit PCM at 44.1 kHz, mono unless
    /// Channels is set; setting Channels sets BlockAlign and AvgBytesPerSec to match, as PCM needs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class WaveFormatEx
    {
        public short FormatTag = 1;
        private short channels = 1;
        public int SamplesPerSec = 44100;
        public int AvgBytesPerSec = 88200;
        public short BlockAlign = 2;
        public short BitsPerSample = 16;
        public short Size = 0;

        public short Channels {
            get { return channels; }
            set {
                channels = value;
                BlockAlign = (short)(value * BitsPerSample / 8);
                AvgBytesPerSec = SamplesPerSec * BlockAlign;
            }
        }
    }
}
