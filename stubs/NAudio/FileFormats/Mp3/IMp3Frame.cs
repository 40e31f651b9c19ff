// Stand-in for the NAudio library (no Windows audio here): one whole MP3 frame, header bytes
// included, as handed to the frame decompressor.
namespace NAudio.FileFormats.Mp3
{
    public interface IMp3Frame
    {
        /// <summary>The frame's bytes, starting with its 4-byte header.</summary>
        byte[] RawData { get; }

        /// <summary>How many bytes of RawData belong to the frame.</summary>
        int FrameLength { get; }
    }
}
