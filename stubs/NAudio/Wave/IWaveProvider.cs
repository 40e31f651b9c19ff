// Stand-in for the NAudio library (no Windows audio here): anything an output device can pull
// audio bytes from.
namespace NAudio.Wave
{
    public interface IWaveProvider
    {
        WaveFormat WaveFormat { get; }

        /// <summary>Fills buffer with up to count bytes; 0 means the source has ended.</summary>
        int Read(byte[] buffer, int offset, int count);
    }
}
