// Stand-in for the NAudio library (no Windows audio here): turns MP3 frames into PCM.
using System;
using NAudio.FileFormats.Mp3;

namespace NAudio.Wave
{
    public interface IMp3FrameDecompressor : IDisposable
    {
        WaveFormat OutputFormat { get; }

        /// <summary>Decodes one frame into dest at destOffset and returns the bytes written.</summary>
        int DecompressFrame(IMp3Frame frame, byte[] dest, int destOffset);
    }
}
