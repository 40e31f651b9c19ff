// Stand-in for the NAudio library (no Windows audio here): the MP3 frame decompressor. Instead of
// the Windows ACM codec it hands each frame's bytes to the managed NLayer decoder and gives 16-bit
// PCM at the frame's sample rate and channel count.
using System;
using NAudio.FileFormats.Mp3;
using NLayer;

namespace NAudio.Wave
{
    public class AcmMp3FrameDecompressor : IMp3FrameDecompressor
    {
        private readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
        private float[] samples = new float[1152 * 2];

        public AcmMp3FrameDecompressor(WaveFormat sourceFormat)
        {
            OutputFormat = new WaveFormat(sourceFormat.SampleRate, 16, sourceFormat.Channels);
        }

        public WaveFormat OutputFormat { get; }

        /// <summary>
        /// Throws MmException for a frame that cannot be decoded or does not match the output
        /// format (other sample rate or channel count).
        /// </summary>
        public int DecompressFrame(IMp3Frame frame, byte[] dest, int destOffset)
        {
            var mpegFrame = new FrameData(frame.RawData, frame.FrameLength);
            if (!mpegFrame.IsValid || mpegFrame.SampleRate != OutputFormat.SampleRate
                || mpegFrame.Channels != OutputFormat.Channels)
            {
                throw new MmException("Not a frame of this stream's format");
            }

            int count;
            try
            {
                count = decoder.DecodeFrame(mpegFrame, samples, 0);
            }
            catch (Exception e)
            {
                throw new MmException("MP3 frame could not be decoded", e);
            }

            for (int i = 0; i < count; i++)
            {
                var s = (int)Math.Round(samples[i] * 32767f);
                s = Math.Max(short.MinValue, Math.Min(short.MaxValue, s));
                dest[destOffset + 2 * i] = (byte)s;
                dest[destOffset + 2 * i + 1] = (byte)(s >> 8);
            }
            return count * 2;
        }

        /// <summary>
        /// This stub's Dispose has an empty body, so it releases nothing. NAudio's decompressor
        /// frees its ACM conversion stream at this point.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>One frame as NLayer reads it: the header fields and a bit reader over the rest.</summary>
        private sealed class FrameData : IMpegFrame
        {
            // kbit/s by [row, index]: MPEG-1 layers I, II, III, then MPEG-2/2.5 layer I, layers II and III.
            private static readonly int[,] BitRates =
            {
                { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
                { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
                { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
                { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
                { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }
            };

            private static readonly int[] BaseRates = { 44100, 48000, 32000 };

            private readonly byte[] data;
            private readonly int length;
            private readonly int header;
            private readonly int dataStart;
            private int bitPosition;

            public FrameData(byte[] data, int length)
            {
                this.data = data;
                this.length = Math.Min(length, data.Length);
                if (this.length >= 4)
                {
                    header = data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
                }
                dataStart = HasCrc ? 6 : 4;
                Reset();
            }

            public bool IsValid
            {
                get
                {
                    return length > dataStart && (header >> 21 & 0x7FF) == 0x7FF && Version != MpegVersion.Unknown
                           && Layer != MpegLayer.Unknown && BitRateIndex > 0 && BitRateIndex < 15
                           && SampleRateIndex < 3;
                }
            }

            public int Channels
            {
                get { return ChannelMode == MpegChannelMode.Mono ? 1 : 2; }
            }

            public int SampleRate
            {
                get
                {
                    var rate = BaseRates[SampleRateIndex];
                    return Version == MpegVersion.Version1 ? rate : Version == MpegVersion.Version2 ? rate / 2 : rate / 4;
                }
            }

            public int SampleRateIndex
            {
                get { return header >> 10 & 3; }
            }

            public int FrameLength
            {
                get { return length; }
            }

            public int BitRate
            {
                get
                {
                    var row = Version == MpegVersion.Version1 ? (int)Layer - 1 : Layer == MpegLayer.LayerI ? 3 : 4;
                    return BitRates[row, BitRateIndex] * 1000;
                }
            }

            public MpegVersion Version
            {
                get
                {
                    switch (header >> 19 & 3)
                    {
                        case 0: return MpegVersion.Version25;
                        case 2: return MpegVersion.Version2;
                        case 3: return MpegVersion.Version1;
                        default: return MpegVersion.Unknown;
                    }
                }
            }

            public MpegLayer Layer
            {
                get
                {
                    var bits = header >> 17 & 3;
                    return bits == 0 ? MpegLayer.Unknown : (MpegLayer)(4 - bits);
                }
            }

            public MpegChannelMode ChannelMode
            {
                get { return (MpegChannelMode)(header >> 6 & 3); }
            }

            public int ChannelModeExtension
            {
                get { return header >> 4 & 3; }
            }

            public int SampleCount
            {
                get
                {
                    if (Layer == MpegLayer.LayerI)
                        return 384;
                    return Layer == MpegLayer.LayerIII && Version != MpegVersion.Version1 ? 576 : 1152;
                }
            }

            public int BitRateIndex
            {
                get { return header >> 12 & 15; }
            }

            public bool IsCopyrighted
            {
                get { return (header >> 3 & 1) == 1; }
            }

            public bool HasCrc
            {
                get { return (header >> 16 & 1) == 0; }
            }

            /// <summary>The CRC is not checked.</summary>
            public bool IsCorrupted
            {
                get { return false; }
            }

            public void Reset()
            {
                bitPosition = dataStart * 8;
            }

            /// <summary>The next bitCount bits after header and CRC, or -1 past the frame's end.</summary>
            public int ReadBits(int bitCount)
            {
                if (bitPosition + bitCount > length * 8)
                {
                    return -1;
                }
                int value = 0;
                for (int i = 0; i < bitCount; i++, bitPosition++)
                {
                    value = value << 1 | data[bitPosition >> 3] >> (7 - (bitPosition & 7)) & 1;
                }
                return value;
            }
        }
    }
}
