// Stand-in for the NAudio library (no Windows audio here): an output device that pulls from an
// IWaveProvider. PlaybackStopped is a plain EventHandler, as the code using it expects.
using System;

namespace NAudio.Wave
{
    public interface IWavePlayer : IDisposable
    {
        void Play();

        void Stop();

        void Pause();

        void Init(IWaveProvider waveProvider);

        PlaybackState PlaybackState { get; }

        float Volume { get; set; }

        event EventHandler PlaybackStopped;
    }
}
