// Stand-in for the NAudio library (no Windows audio here): a description of an audio format
// (encoding, sample rate, channels, bits per sample and the sizes that follow from them).
namespace NAudio.Wave
{
    public enum WaveFormatEncoding
    {
        Pcm = 1,
        IeeeFloat = 3,
        MpegLayer3 = 0x55
    }

    public class WaveFormat
    {
        /// <summary>44.1 kHz, 16-bit, stereo PCM.</summary>
        public WaveFormat()
            : this(44100, 16, 2)
        {
        }

        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
            : this(WaveFormatEncoding.Pcm, sampleRate, bitsPerSample, channels,
                   channels * bitsPerSample / 8, sampleRate * (channels * bitsPerSample / 8))
        {
        }

        protected WaveFormat(WaveFormatEncoding encoding, int sampleRate, int bitsPerSample, int channels,
                             int blockAlign, int averageBytesPerSecond)
        {
            Encoding = encoding;
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
            BlockAlign = blockAlign;
            AverageBytesPerSecond = averageBytesPerSecond;
        }

        /// <summary>32-bit IEEE float samples.</summary>
        public static WaveFormat CreateIeeeFloatWaveFormat(int sampleRate, int channels)
        {
            return new WaveFormat(WaveFormatEncoding.IeeeFloat, sampleRate, 32, channels,
                                  channels * 4, sampleRate * channels * 4);
        }

        public WaveFormatEncoding Encoding { get; }

        public int SampleRate { get; }

        public int Channels { get; }

        public int BitsPerSample { get; }

        /// <summary>Bytes of one sample frame (all channels).</summary>
        public int BlockAlign { get; }

        public int AverageBytesPerSecond { get; }
    }
}
