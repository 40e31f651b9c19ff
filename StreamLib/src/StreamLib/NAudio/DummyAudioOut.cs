/*
 * Stands in for an output device without producing sound. A thread-pool timer fires every 200 ms
 * and reads, then discards, as many bytes from the source as real playback would have consumed in
 * the elapsed wall-clock time. This paces the source at its nominal rate. When the source returns
 * no data, the timer is stopped and PlaybackStopped is raised. Init must supply the source before
 * Play starts the timer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Wave;

namespace StreamLib.NAudio
{
    class DummyAudioOut : IWavePlayer
    {
        /// <summary>
        /// Timer interval in milliseconds; the number of bytes read comes from measured elapsed
        /// time, not from this value.
        /// </summary>
        private const int FETCH_PERIOD = 200;

        private volatile bool disposed;
        private TimeSpan lastFetch;
        private volatile PlaybackState playbackState;
        private byte[] readBuf;
        private Stopwatch stopwatch;
        private Timer timer;
        private IWaveProvider waveProvider;

        public DummyAudioOut()
        {
            playbackState = PlaybackState.Stopped;
            lastFetch = TimeSpan.Zero;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        public void Play()
        {
            playbackState = PlaybackState.Playing;
            stopwatch = Stopwatch.StartNew();
            // Reset along with the new stopwatch, so the first fetch measures from the start of
            // playback.
            lastFetch = TimeSpan.Zero;
            timer = new Timer(_ => GetData(), null, FETCH_PERIOD, FETCH_PERIOD);
        }

        public void Stop()
        {
            playbackState = PlaybackState.Stopped;
            if (timer != null)
                timer.Dispose();
            var h = PlaybackStopped;
            if (h != null)
                h(this, EventArgs.Empty);
        }

        public void Pause()
        {
            throw new NotSupportedException();
        }

        public void Init(IWaveProvider waveProvider)
        {
            this.waveProvider = waveProvider;
        }

        public PlaybackState PlaybackState
        {
            get { return playbackState; }
        }

        public float Volume
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public event EventHandler PlaybackStopped;

        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing; only Dispose releases the timer.
            if (!disposing || disposed)
                return;
            disposed = true;
            if (timer != null)
                timer.Dispose();
        }


        ~DummyAudioOut()
        {
            Dispose(false);
        }

        private void GetData()
        {
            var currentTime = stopwatch.Elapsed;
            // Measured rather than assumed to be 0.2 s, since timer callbacks can run late.
            var delta = (currentTime - lastFetch).TotalSeconds;
            lastFetch = currentTime;

            var fmt = waveProvider.WaveFormat;
            // For 16-bit stereo at 44100 Hz, 176400 bytes per second times a 0.213 s delta gives
            // 37573 bytes. The next line rounds this down to 37568, a multiple of BlockAlign times
            // Channels (4 × 2 = 8).
            var bytesWanted = (int)Math.Round(fmt.AverageBytesPerSecond * delta);
            bytesWanted -= bytesWanted % (fmt.BlockAlign * fmt.Channels);
            // The buffer only grows and is reused between ticks.
            if (readBuf == null || readBuf.Length < bytesWanted)
            {
                readBuf = new byte[bytesWanted];
            }

            var count = waveProvider.Read(readBuf, 0, bytesWanted);
            // A short but nonzero read is accepted; only 0 ends playback.
            if (count == 0)
            {
                timer.Dispose();
                var h = PlaybackStopped;
                if (h != null)
                    h(this, EventArgs.Empty);
            } 
        }
    }
}
