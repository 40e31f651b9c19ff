// Stand-in for the NAudio library (no Windows audio here): converts 16-bit PCM to another sample
// rate and channel count in managed code (linear interpolation between neighbouring samples;
// mono is copied to every channel, several channels are averaged down to mono).
using System;

namespace NAudio.Wave
{
    public class WaveFormatConversionStream : WaveStream
    {
        private readonly WaveFormat targetFormat;
        private readonly int sourceChannels;
        private readonly double step;
        private readonly WaveStream sourceStream;
        private bool disposed;
        private byte[] sourceBuffer = new byte[0];
        // Source frames not yet used up, already in the target's channel count.
        private short[] pending = new short[0];
        private int pendingFrames;
        // Where the next output frame lies, in source frames counted from pending's start.
        private double position;

        public WaveFormatConversionStream(WaveFormat targetFormat, WaveStream sourceStream)
        {
            // This stub accepts less than NAudio does. NAudio's ACM-based conversion also takes
            // other encodings, such as mu-law or A-law. Here both the source and the target must
            // be 16-bit PCM, and anything else throws ArgumentException before any conversion is
            // set up.
            if (!IsPcm16(targetFormat) || !IsPcm16(sourceStream.WaveFormat))
            {
                throw new ArgumentException("Only 16-bit PCM can be converted");
            }
            this.targetFormat = targetFormat;
            this.sourceStream = sourceStream;
            sourceChannels = sourceStream.WaveFormat.Channels;
            step = (double)sourceStream.WaveFormat.SampleRate / targetFormat.SampleRate;
        }

        private static bool IsPcm16(WaveFormat format)
        {
            return format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16;
        }

        public override WaveFormat WaveFormat
        {
            get { return targetFormat; }
        }

        public override long Length
        {
            get { return ToTarget(sourceStream.Length); }
        }

        public override long Position
        {
            get { return ToTarget(sourceStream.Position); }
            set
            {
                var source = sourceStream.WaveFormat;
                var frames = (long)(value / targetFormat.BlockAlign * step);
                sourceStream.Position = frames * source.BlockAlign;
                pendingFrames = 0;
                position = 0;
            }
        }

        private long ToTarget(long sourceBytes)
        {
            var frames = (long)(sourceBytes / sourceStream.WaveFormat.BlockAlign / step);
            return frames * targetFormat.BlockAlign;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var channels = targetFormat.Channels;
            var wanted = count / targetFormat.BlockAlign;
            int written = 0;
            while (written < wanted)
            {
                if (position + 1 >= pendingFrames && !Fill(wanted - written))
                {
                    break;
                }
                while (written < wanted && position + 1 < pendingFrames)
                {
                    var index = (int)position;
                    var fraction = position - index;
                    for (int c = 0; c < channels; c++)
                    {
                        var a = pending[index * channels + c];
                        var b = pending[(index + 1) * channels + c];
                        var s = (short)Math.Round(a + (b - a) * fraction);
                        var at = offset + (written * channels + c) * 2;
                        buffer[at] = (byte)s;
                        buffer[at + 1] = (byte)(s >> 8);
                    }
                    written++;
                    position += step;
                }
            }
            return written * targetFormat.BlockAlign;
        }

        /// <summary>
        /// Drops the used-up frames and appends enough source frames for about outputFrames more
        /// output frames. False when the source has ended.
        /// </summary>
        private bool Fill(int outputFrames)
        {
            var channels = targetFormat.Channels;
            var used = Math.Min((int)position, pendingFrames);
            Array.Copy(pending, used * channels, pending, 0, (pendingFrames - used) * channels);
            pendingFrames -= used;
            position -= used;

            var sourceBlockAlign = sourceStream.WaveFormat.BlockAlign;
            var frames = (int)Math.Ceiling(outputFrames * step) + 2;
            if (sourceBuffer.Length < frames * sourceBlockAlign)
            {
                sourceBuffer = new byte[frames * sourceBlockAlign];
            }
            var read = sourceStream.Read(sourceBuffer, 0, frames * sourceBlockAlign) / sourceBlockAlign;
            if (read == 0)
            {
                return false;
            }

            if (pending.Length < (pendingFrames + read) * channels)
            {
                Array.Resize(ref pending, (pendingFrames + read) * channels);
            }
            for (int f = 0; f < read; f++)
            {
                var at = (pendingFrames + f) * channels;
                if (channels == 1)
                {
                    int sum = 0;
                    for (int c = 0; c < sourceChannels; c++)
                    {
                        sum += SourceSample(f, c);
                    }
                    pending[at] = (short)(sum / sourceChannels);
                }
                else
                {
                    for (int c = 0; c < channels; c++)
                    {
                        pending[at + c] = SourceSample(f, c % sourceChannels);
                    }
                }
            }
            pendingFrames += read;
            return true;
        }

        private short SourceSample(int frame, int channel)
        {
            return BitConverter.ToInt16(sourceBuffer, (frame * sourceChannels + channel) * 2);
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
