/*
 * Plays a stream URL through one Mp3StreamPlayer at a time. Each stream player writes into a
 * shared ConstantOut, which wraps a DirectSound device chosen from AudioSettings. Play and Stop
 * tear the current stream player down at once when it is idle; when it is still playing, they hook
 * its PlaybackStopped event and finish the switch when that fires. Stream start-up runs on a
 * thread-pool thread, and controlLock guards the current player, the queue of created players and
 * playing-state transitions. Stream player state changes become IsPlaying/IsPaused notifications
 * and PlaybackStarted, errors are relayed as PlaybackFailed and ConnectionError, and a settings
 * change rebuilds the output device once the old one has stopped.
 */
using StreamLib.Effects;
using StreamLib.NAudio;
using StreamLib.Scheduling;
using StreamLib.Tuna;
using JalsaRio;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace StreamLib.Mp3
{
    public class Player : IDisposable, INotifyPropertyChanged
    {
        #region Static Fields

        /// <summary>
        /// Shared by all instances; each constructor copies its current value into instanceIndex
        /// and then increments it, so the first Player gets 0, the next 1.
        /// </summary>
        private static int instanceCount;

        #endregion


        #region Fields

        private readonly AudioSettings audioSettings;
        /// <summary>
        /// A Monitor lock, which is re-entrant, so PlayInternal and SetupPlayer can lock it again
        /// while their caller already holds it on the same thread.
        /// </summary>
        private readonly Object controlLock = new Object();
        private readonly EffectsSettings effectsSettings;
        private readonly int instanceIndex;
        /// <summary>
        /// SetupPlayer enqueues every stream player it creates, and the queue is drained and
        /// disposed on the next SetupPlayer and in Dispose(true).
        /// </summary>
        private readonly Queue<Mp3StreamPlayer> players = new Queue<Mp3StreamPlayer>();
        private readonly SimpleScheduler scheduler = new SimpleScheduler();
        /// <summary>
        /// The one output every stream player writes to; it survives player switches and device
        /// rebuilds, while realWaveOut is the device behind it and is replaced when the audio
        /// settings change.
        /// </summary>
        private readonly ConstantOut waveOut;
        private string currentUrl;
        private volatile bool disposed;
        /// <summary>
        /// The stream player in charge; ConnectionError events from any other instance are dropped.
        /// </summary>
        private Mp3StreamPlayer mp3StreamPlayer;
        private Boolean playing;
        private IWavePlayer realWaveOut;
        private IntPtr windowHandle;

        #endregion


        #region Constructors and Destructors

        /// <summary>
        /// DeviceIndex selects from DirectSoundOut.Devices via ElementAt, which throws
        /// ArgumentOutOfRangeException when the index is past the last device. Output is fixed at
        /// 44100 Hz stereo IEEE float, and the Changed subscription is only removed by
        /// Dispose(true).
        /// </summary>
        public Player(AudioSettings audioSettings)
        {
            instanceIndex = instanceCount++;

            this.audioSettings = audioSettings;

            effectsSettings = new EffectsSettings();

            realWaveOut = new DirectSoundOut(DirectSoundOut.Devices.ElementAt(audioSettings.DeviceIndex).Guid, audioSettings.BufferSize);

            waveOut = new ConstantOut(realWaveOut, WaveFormat.CreateIeeeFloatWaveFormat(44100, 2));

            audioSettings.Changed += OnAudioSettingsChanged;
        }

        #endregion


        #region Public Properties

        public EffectsSettings EffectsSettings
        {
            get
            {
                return effectsSettings;
            }
        }

        public Boolean IsPlaying { get { return playing; } }

        /// <summary>
        /// Plain negation of playing, so it also reads true before the first Play and after Stop;
        /// SetPlaying notifies both names together.
        /// </summary>
        public Boolean IsPaused { get { return !playing; } }

        public IntPtr WindowHandle
        {
            get
            {
                return windowHandle;
            }
            set
            {
                windowHandle = value;
            }
        }

        #endregion


        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Public Methods and Operators

        /// <summary>
        /// Suppresses the finalizer, then runs the managed cleanup path of Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        public event EventHandler AudioSettingsChanged;

        /// <summary>
        /// Stops the shared output if it is not already stopped, then stops the device itself and
        /// rebuilds it from the current DeviceIndex and BufferSize in its PlaybackStopped callback.
        /// AudioSettingsChanged is raised right after the stop is requested, so listeners may run
        /// before the new device exists.
        /// </summary>
        private void OnAudioSettingsChanged(object sender, EventArgs e)
        {
            // Stop playing if playing
            PlaybackState currentPlaybackState = waveOut.PlaybackState;
            if (currentPlaybackState != PlaybackState.Stopped)
            {
                this.waveOut.Stop();
            }

            // Recreate the wave out once the old one has stopped
            this.realWaveOut.PlaybackStopped += (sender1, e1) =>
            {
                realWaveOut.Dispose();
                realWaveOut = new DirectSoundOut(DirectSoundOut.Devices.ElementAt(audioSettings.DeviceIndex).Guid, audioSettings.BufferSize);
                this.waveOut.InitOutput(this.realWaveOut);
            };


            this.realWaveOut.Stop();

            // Let our parent know the settings changed
            if (AudioSettingsChanged != null)
            {
                AudioSettingsChanged(this, EventArgs.Empty);
            }

            
        }

        /// <summary>
        ///     Indicates that the player has started playback
        /// </summary>
        public event EventHandler PlaybackStarted;

        /// <summary>
        ///     Indicated that the player failed to play a part of the stream
        /// </summary>
        public event EventHandler<ExceptionEventArgs> PlaybackFailed;

        /// <summary>
        ///     Notifies the controller of when a connection error has occurred that likely requires a full reconnect
        /// </summary>
        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;

        public event Action PlaybackStopped;

        /// <summary>
        /// Throws ObjectDisposedException after Dispose. A still-playing stream player is stopped
        /// first, and the new URL starts from its PlaybackStopped callback, so Play returns without
        /// waiting. An idle one is cleaned up and replaced at once.
        /// </summary>
        public void Play(String url)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("Player");
            }

            // Calling Play("a") twice while playing makes the second call a no-op, but Play("b")
            // goes on to switch streams.
            if (currentUrl == url && this.IsPlaying)
            {
                return;
            }

            currentUrl = url;

            lock (controlLock)
            {
                if (mp3StreamPlayer != null)
                {
                    if (mp3StreamPlayer.IsPlaying)
                    {
                        // Register with the completion event to start playback after the last one stopped
                        EventHandler handler = null;
                        // The handler unsubscribes itself first so it runs only once, and it
                        // re-takes controlLock because the event may be raised on another thread.
                        handler = (s, e) =>
                            {
                                mp3StreamPlayer.PlaybackStopped -= handler;

                                lock (controlLock)
                                {
                                    CleanUpCurrentMp3StreamPlayer();
                                    PlayInternal(url);
                                }
                            };

                        mp3StreamPlayer.PlaybackStopped += handler;
                        mp3StreamPlayer.Stop();
                        return;
                    }
                    else
                    {
                        CleanUpCurrentMp3StreamPlayer();
                        PlayInternal(url);
                    }
                }
                else
                {
                    PlayInternal(url);
                }
            }
        }

        /// <summary>
        /// Removes this Player's three handlers before Stop and Dispose so the retiring player's
        /// last events are not relayed. Callers check that mp3StreamPlayer is non-null, and the
        /// field keeps pointing at the disposed instance until SetupPlayer replaces it.
        /// </summary>
        private void CleanUpCurrentMp3StreamPlayer()
        {
            Mp3StreamPlayer mp3StreamPlayer = this.mp3StreamPlayer;

            mp3StreamPlayer.ConnectionError -= OnMp3StreamPlayerConnectionError;
            mp3StreamPlayer.StateChange -= OnMp3StreamPlayerStateChange;
            mp3StreamPlayer.PlaybackFailed -= OnMp3StreamPlayerPlaybackFailed;

            mp3StreamPlayer.Stop();
            mp3StreamPlayer.Dispose();
        }

        /// <summary>
        /// Called when you want to immediately start playing and don't care about the current state
        /// </summary>
        private void PlayInternal(String url)
        {

            lock (controlLock)
            {
                // IsPlaying turns true synchronously, before the stream has actually started on
                // the worker thread.
                SetPlaying(true);

                // Play on a separate thread because its actualy a bit slow to start
                ThreadPool.QueueUserWorkItem(
                    _ =>
                    {
                        lock (controlLock)
                        {
                            SetupPlayer();
                            try
                            {
                                mp3StreamPlayer.Play(url);
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Disposes the current player if it is not yet disposed, then drains the queue. The
        /// current player is also in the queue, so it can be disposed a second time, which is why
        /// ObjectDisposedException is caught. A new player is then created with the shared settings
        /// and output, enqueued and subscribed.
        /// </summary>
        private void SetupPlayer()
        {
            lock (controlLock)
            {
                // If there is existing construct, clean it up
                if (mp3StreamPlayer != null && !mp3StreamPlayer.IsDisposed)
                {
                    mp3StreamPlayer.Dispose();
                }

                // Clean some of them out
                while (players.Count > 0)
                {
                    try
                    {
                        Mp3StreamPlayer mp3StreamPlayer = players.Dequeue();
                        mp3StreamPlayer.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }

                // Create a new mp3 reader
                mp3StreamPlayer = new Mp3StreamPlayer(audioSettings, effectsSettings, waveOut);
                players.Enqueue(mp3StreamPlayer);

                // Register ourselves to get events
                mp3StreamPlayer.ConnectionError += OnMp3StreamPlayerConnectionError;
                mp3StreamPlayer.StateChange += OnMp3StreamPlayerStateChange;
                mp3StreamPlayer.PlaybackFailed += OnMp3StreamPlayerPlaybackFailed;
            }
        }

        /// <summary>
        /// Forwarded with the stream player as sender, from whichever stream player is still
        /// subscribed.
        /// </summary>
        private void OnMp3StreamPlayerPlaybackFailed(Object sender, ExceptionEventArgs e)
        {
            if (PlaybackFailed != null)
            {
                PlaybackFailed(sender, e);
            }
        }

        /// <summary>
        /// Copies the delegate before testing it, so the null check and the call see the same
        /// handler list.
        /// </summary>
        private void OnMp3StreamPlayerConnectionError(Object sender, ConnectionErrorEventArgs e)
        {
            EventHandler<ConnectionErrorEventArgs> handler = ConnectionError;
            if (handler != null)
            {
                // Only do the callback if we are still the player in charge
                if (sender == mp3StreamPlayer)
                {
                    handler(sender, e);
                }
            }
        }

        /// <summary>
        /// Returns early when nothing changes, so notifications fire only on real transitions; both
        /// property names are raised because IsPaused is derived from the same flag.
        /// </summary>
        private void SetPlaying(Boolean isPlaying)
        {
            if (isPlaying == playing)
            {
                return;
            }

            playing = isPlaying;

            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs("IsPlaying"));
                propertyChanged(this, new PropertyChangedEventArgs("IsPaused"));
            }
        }

        /// <summary>
        /// PlaybackStarted is raised each time a stream player enters PlayingState, not just once
        /// per Play call.
        /// </summary>
        private void OnMp3StreamPlayerStateChange(Mp3StreamPlayer.Mp3StreamPlayerState oldstate,
            Mp3StreamPlayer.Mp3StreamPlayerState newstate)
        {
            SetPlaying(newstate.IsPlaying);

            if (newstate is Mp3StreamPlayer.PlayingState)
            {
                EventHandler handler = PlaybackStarted;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Mirrors Play. With no current stream player it does nothing, and PlaybackStopped is not
        /// raised. A playing one is stopped asynchronously and finished in its callback; an idle
        /// one is cleaned up immediately.
        /// </summary>
        public void Stop()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("Player");
            }

            lock (controlLock)
            {
                if (mp3StreamPlayer != null)
                {
                    if (mp3StreamPlayer.IsPlaying)
                    {
                        // Register with the completion event to finish stopping after the current one stopped
                        EventHandler handler = null;
                        handler = (s, e) =>
                            {
                                lock (controlLock)
                                {
                                    mp3StreamPlayer.PlaybackStopped -= handler;
                                    CleanUpCurrentMp3StreamPlayer();
                                    SetPlaying(false);
                                }

                                // Raised after the lock is released, so subscriber code does not
                                // run while controlLock is held.
                                Action action = PlaybackStopped;
                                if (action != null)
                                {
                                    action();
                                }
                            };

                        mp3StreamPlayer.PlaybackStopped += handler;
                        mp3StreamPlayer.Stop();
                    }
                    else
                    {
                        CleanUpCurrentMp3StreamPlayer();
                        SetPlaying(false);

                        Action action = PlaybackStopped;
                        if (action != null)
                        {
                            action();
                        }
                    }
                }
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Only the unmanaged path runs here: the stream players and the scheduler are not touched,
        /// but waveOut is still disposed.
        /// </summary>
        ~Player()
        {
            Dispose(false);
        }

        /// <summary>
        /// The disposed flag is set before any cleanup, so repeated calls do nothing and later Play
        /// or Stop calls throw. Only disposing=true releases the stream players, cancels the
        /// scheduler and unhooks the settings event; waveOut is disposed on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                lock(controlLock)
                {
                    if (disposing)
                    {
                        if (mp3StreamPlayer != null)
                        {
                            mp3StreamPlayer.Dispose();
                        }

                        // Clean some of them out
                        while (players.Count > 0)
                        {
                            try
                            {
                                Mp3StreamPlayer mp3StreamPlayer = players.Dequeue();
                                mp3StreamPlayer.Dispose();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }

                        scheduler.CancelAll();
                        scheduler.Dispose();
                        audioSettings.Changed -= OnAudioSettingsChanged;
                    }

                    waveOut.Dispose();
                }
            }
        }

        #endregion
    }
}
