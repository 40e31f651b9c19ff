// Stand-in for the NAudio library (no Windows audio here): a DirectSound output device without a
// sound card. Once playing, it pulls from its provider on its own thread at the real-time byte
// rate (AverageBytesPerSecond, a latency's worth ahead). When the environment variable
// NAUDIO_STANDIN_WAV names a file, everything it pulled is written there as a WAV file (16-bit PCM
// or 32-bit float, as the provider gives it): that file is the speaker.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace NAudio.Wave
{
    public class DirectSoundOut : IWavePlayer
    {
        private const string WavFileVariable = "NAUDIO_STANDIN_WAV";

        private static readonly DirectSoundDeviceInfo[] devices =
        {
            new DirectSoundDeviceInfo(Guid.Empty, "Primary Sound Driver"),
            new DirectSoundDeviceInfo(new Guid("5f1c0d4e-7a52-4d3b-9a61-2b8e4c7d9f30"), "Stand-in Speakers")
        };

        private readonly object sync = new object();
        private readonly int latency;
        private IWaveProvider waveProvider;
        private volatile PlaybackState playbackState = PlaybackState.Stopped;
        // Raised by every Play, Pause, Stop and Dispose; a pulling thread of an older generation ends.
        private int generation;
        private bool disposed;
        private FileStream wavFile;
        private int wavHeaderBytes;
        private long wavDataBytes;

        /// <param name="device">The Guid of one of Devices.</param>
        /// <param name="latency">Milliseconds pulled ahead of real time.</param>
        public DirectSoundOut(Guid device, int latency)
        {
            if (devices.All(d => d.Guid != device))
            {
                throw new ArgumentException("No such DirectSound device: " + device);
            }
            this.latency = Math.Max(latency, 1);
        }

        public static IEnumerable<DirectSoundDeviceInfo> Devices
        {
            get { return devices; }
        }

        public event EventHandler PlaybackStopped;

        public PlaybackState PlaybackState
        {
            get { return playbackState; }
        }

        public float Volume
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public void Init(IWaveProvider waveProvider)
        {
            lock (sync)
            {
                this.waveProvider = waveProvider;
            }
        }

        /// <summary>Starts pulling; does nothing while already playing.</summary>
        public void Play()
        {
            lock (sync)
            {
                if (disposed)
                    throw new ObjectDisposedException("DirectSoundOut");
                if (waveProvider == null)
                    throw new InvalidOperationException("Init must be called before Play");
                if (playbackState == PlaybackState.Playing)
                    return;
                OpenWavFile();
                playbackState = PlaybackState.Playing;
                var myGeneration = ++generation;
                var provider = waveProvider;
                new Thread(() => Pull(provider, myGeneration)) { IsBackground = true, Name = "DirectSoundOut" }.Start();
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                if (playbackState != PlaybackState.Playing)
                    return;
                playbackState = PlaybackState.Paused;
                generation++;
            }
        }

        /// <summary>Stops pulling and raises PlaybackStopped on the caller's thread, unless already stopped.</summary>
        public void Stop()
        {
            lock (sync)
            {
                if (playbackState == PlaybackState.Stopped)
                    return;
                playbackState = PlaybackState.Stopped;
                generation++;
                FixWavHeader();
            }
            RaisePlaybackStopped();
        }

        /// <summary>Stops pulling without raising PlaybackStopped and closes the WAV file.</summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (disposed)
                    return;
                disposed = true;
                playbackState = PlaybackState.Stopped;
                generation++;
                if (wavFile != null)
                {
                    FixWavHeader();
                    wavFile.Dispose();
                    wavFile = null;
                }
            }
        }

        private void RaisePlaybackStopped()
        {
            var h = PlaybackStopped;
            if (h != null)
                h(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the bytes pulled at elapsed time plus latency times the byte rate. The provider is
        /// read outside the lock, so a provider that calls Stop from inside its own lock cannot
        /// deadlock with this thread. A read of 0 bytes (the provider ended) or an exception from
        /// the provider stops the device and raises PlaybackStopped on this thread.
        /// </summary>
        private void Pull(IWaveProvider provider, int myGeneration)
        {
            var format = provider.WaveFormat;
            var buffer = new byte[Math.Max(format.BlockAlign, format.AverageBytesPerSecond / 10 / format.BlockAlign * format.BlockAlign)];
            var period = Math.Max(5, Math.Min(latency / 2, 50));
            var clock = Stopwatch.StartNew();
            long pulled = 0;
            while (true)
            {
                var due = (long)((clock.Elapsed.TotalMilliseconds + latency) * format.AverageBytesPerSecond / 1000);
                due -= due % format.BlockAlign;
                while (pulled < due)
                {
                    int read;
                    try
                    {
                        read = provider.Read(buffer, 0, (int)Math.Min(buffer.Length, due - pulled));
                    }
                    catch (Exception e) when (!(e is ThreadAbortException))
                    {
                        Console.Error.WriteLine("DirectSoundOut stand-in: the provider failed: " + e);
                        read = 0;
                    }
                    lock (sync)
                    {
                        if (myGeneration != generation)
                            return;
                        if (read == 0)
                        {
                            playbackState = PlaybackState.Stopped;
                            generation++;
                            FixWavHeader();
                        }
                        else if (wavFile != null)
                        {
                            wavFile.Write(buffer, 0, read);
                            wavDataBytes += read;
                        }
                    }
                    if (read == 0)
                    {
                        RaisePlaybackStopped();
                        return;
                    }
                    pulled += read;
                }
                lock (sync)
                {
                    if (myGeneration != generation)
                        return;
                    FixWavHeader();
                }
                Thread.Sleep(period);
            }
        }

        /// <summary>
        /// Creates the WAV file named by NAUDIO_STANDIN_WAV at this device's first Play; later
        /// Plays append to it.
        /// </summary>
        private void OpenWavFile()
        {
            var path = Environment.GetEnvironmentVariable(WavFileVariable);
            if (wavFile != null || string.IsNullOrEmpty(path))
                return;
            var format = waveProvider.WaveFormat;
            var isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat;
            wavFile = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            wavDataBytes = 0;
            var w = new BinaryWriter(wavFile);
            w.Write(new[] { 'R', 'I', 'F', 'F' });
            w.Write(0);
            w.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            // A float format's fmt chunk carries an (empty) extension.
            w.Write(isFloat ? 18 : 16);
            w.Write((short)(isFloat ? 3 : 1));
            w.Write((short)format.Channels);
            w.Write(format.SampleRate);
            w.Write(format.AverageBytesPerSecond);
            w.Write((short)format.BlockAlign);
            w.Write((short)format.BitsPerSample);
            if (isFloat)
                w.Write((short)0);
            w.Write(new[] { 'd', 'a', 't', 'a' });
            w.Write(0);
            w.Flush();
            wavHeaderBytes = (int)wavFile.Position;
        }

        /// <summary>Writes the RIFF and data sizes for the bytes written so far.</summary>
        private void FixWavHeader()
        {
            if (wavFile == null)
                return;
            wavFile.Position = 4;
            wavFile.Write(BitConverter.GetBytes((int)(wavHeaderBytes - 8 + wavDataBytes)), 0, 4);
            wavFile.Position = wavHeaderBytes - 4;
            wavFile.Write(BitConverter.GetBytes((int)wavDataBytes), 0, 4);
            wavFile.Position = wavHeaderBytes + wavDataBytes;
            wavFile.Flush();
        }
    }
}
