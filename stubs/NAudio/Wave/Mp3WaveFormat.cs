// Stand-in for the NAudio library (no Windows audio here): the format of an MP3 stream, taken
// from its first frame header and handed to the frame decompressor.
namespace NAudio.Wave
{
    public class Mp3WaveFormat : WaveFormat
    {
        /// <param name="blockSize">Bytes of one frame (the stream's block).</param>
        /// <param name="bitRate">Bits per second.</param>
        public Mp3WaveFormat(int sampleRate, int channels, int blockSize, int bitRate)
            : base(WaveFormatEncoding.MpegLayer3, sampleRate, 0, channels, blockSize, bitRate / 8)
        {
        }
    }
}
