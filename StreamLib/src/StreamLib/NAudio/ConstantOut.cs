/*
 * Sits between a real output device and a replaceable source, presenting itself to the device as a
 * never-ending provider. The device pulls through Read, which copies from the current source while
 * Playing and pads with silence otherwise. Read always reports the full count, so the device never
 * sees an end of stream. When the source runs dry, it is dropped, the state becomes Stopped and
 * PlaybackStopped is raised, while the device keeps running. connectLock guards the source and
 * state against the device's read thread, and Init followed by Play starts a source.
 */
using System;
using System.Threading;
using NAudio.Wave;

namespace StreamLib.NAudio
{
    class ConstantOut : IWavePlayer, IWaveProvider
    {
        private readonly WaveFormat waveFormat;
        private bool disposed;
        private volatile PlaybackState playbackState;
        private IWavePlayer realOutput;
        private IWaveProvider waveProvider;
        private readonly object connectLock = new object();

        public ConstantOut(IWavePlayer realOutput, WaveFormat waveFormat)
        {
            this.realOutput = realOutput;
            this.waveFormat = waveFormat;
            playbackState = PlaybackState.Stopped;
            // Registers itself as the device's source, so all device reads come through Read.
            realOutput.Init(this);
            // Restarts the device whenever it reports that it stopped, so it keeps pulling, until
            // this output is disposed.
            realOutput.PlaybackStopped += (_, __) => { if (!disposed) realOutput.Play(); };
            realOutput.Play();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        public void Play()
        {
            lock (connectLock)
            {
                // Only flips the state: without a source from Init, Read keeps producing silence.
                playbackState = PlaybackState.Playing;
            }
        }

        public void Stop()
        {
            lock (connectLock) { playbackState = PlaybackState.Stopped; }
            // Copied to a local so a handler removed concurrently is not invoked through a null
            // field.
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
            lock (connectLock)
            {
                this.waveProvider = waveProvider;
            }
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

        public WaveFormat WaveFormat
        {
            get { return waveFormat; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            var playbackStopped = false;
            lock (connectLock)
            {
                // Silence is written when no source is set or the state is not Playing.
                if (waveProvider == null || playbackState == PlaybackState.Stopped || playbackState == PlaybackState.Paused)
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + i] = 0;
                    }
                }
                else
                {
                    int lengthLeft = count;
                    int totalRead = 0;
                    // Loops because a source may return fewer bytes than asked, and a 0 return
                    // means it has ended. With count 4096, reads of 3000 then 0 leave 1096 bytes,
                    // which are zeroed below, and Read still returns 4096.
                    while (lengthLeft > 0)
                    {
                        int read = waveProvider.Read(buffer, offset + totalRead, lengthLeft);
                        totalRead += read;
                        lengthLeft -= read;
                        if (read == 0)
                        {
                            playbackStopped = true;
                            playbackState = PlaybackState.Stopped;
                            waveProvider = null;
                            break;
                        }
                    }

                    for (int i = 0; i < lengthLeft; i++)
                    {
                        buffer[offset + totalRead + i] = 0;
                    }
                }
            }
            // Raised after the lock is released, so handlers run without holding connectLock.
            if (playbackStopped)
            {
                var h = PlaybackStopped;
                if (h != null)
                    h(this, EventArgs.Empty);
            }

            return count;
        }

        private void Dispose(bool disposing)
        {
            lock (connectLock)
            {
                if (!disposed)
                {
                    // Set before stopping the device, so the restart handler from the constructor
                    // sees it and does not call Play again.
                    disposed = true;
                    if (realOutput.PlaybackState != PlaybackState.Stopped)
                        realOutput.Stop();
                    // Gives the device half a second to finish stopping before it is disposed.
                    Thread.Sleep(500);
                    realOutput.Dispose();
                }
            }
        }


        ~ConstantOut()
        {
            Dispose(false);
        }

        public void InitOutput(IWavePlayer realWaveOut)
        {
            lock (connectLock)
            {
                // Swaps in a new device, registers this object as its source and starts it
                // pulling.
                realOutput = realWaveOut;
                realOutput.Init(this);
                realOutput.Play();
            }
        }
    }
}
