// Stand-in for the NAudio library (no Windows audio here): turns a 16-bit PCM stream (mono or
// stereo) into 32-bit IEEE float stereo at the same sample rate; mono goes to both sides.
using System;

namespace NAudio.Wave
{
    public class WaveChannel32 : WaveStream
    {
        private readonly WaveStream sourceStream;
        private readonly WaveFormat waveFormat;
        private readonly int sourceChannels;
        private byte[] sourceBuffer = new byte[0];
        private bool disposed;

        public WaveChannel32(WaveStream sourceStream)
        {
            var source = sourceStream.WaveFormat;
            if (source.Encoding != WaveFormatEncoding.Pcm || source.BitsPerSample != 16 || source.Channels > 2)
            {
                throw new ArgumentException("Only 16-bit mono or stereo PCM is supported");
            }
            this.sourceStream = sourceStream;
            sourceChannels = source.Channels;
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.SampleRate, 2);
        }

        public override WaveFormat WaveFormat
        {
            get { return waveFormat; }
        }

        public override long Length
        {
            get { return sourceStream.Length / (2 * sourceChannels) * 8; }
        }

        public override long Position
        {
            get { return sourceStream.Position / (2 * sourceChannels) * 8; }
            set { sourceStream.Position = value / 8 * (2 * sourceChannels); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var sourceBlockAlign = 2 * sourceChannels;
            var wanted = count / 8 * sourceBlockAlign;
            if (sourceBuffer.Length < wanted)
            {
                sourceBuffer = new byte[wanted];
            }
            // Whole frames only: the source may hand out fewer bytes per call than asked for.
            int read = 0;
            while (read < wanted)
            {
                var r = sourceStream.Read(sourceBuffer, read, wanted - read);
                if (r == 0)
                    break;
                read += r;
            }
            var frames = read / sourceBlockAlign;
            for (int f = 0; f < frames; f++)
            {
                var left = BitConverter.ToInt16(sourceBuffer, f * sourceBlockAlign) / 32768f;
                var right = sourceChannels == 2 ? BitConverter.ToInt16(sourceBuffer, f * sourceBlockAlign + 2) / 32768f : left;
                Buffer.BlockCopy(BitConverter.GetBytes(left), 0, buffer, offset + f * 8, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(right), 0, buffer, offset + f * 8 + 4, 4);
            }
            return frames * 8;
        }

        protected override void Dispose(bool disposing)
        {
            // The source is disposed once; it stays referenced so a late Read just gets its end.
            if (disposing && !disposed)
            {
                disposed = true;
                sourceStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
