// Stand-in for the NAudio library (no Windows audio here): the state of an output device.
namespace NAudio.Wave
{
    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused
    }
}
