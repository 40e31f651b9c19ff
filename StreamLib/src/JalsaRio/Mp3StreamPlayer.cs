/*
 * Plays an MP3 stream from a URL through an NAudio output device, using nested state objects that
 * decide what Play and Stop do at each point. Play in the not-started state opens a UriStream,
 * connects it on a thread-pool thread, then lets Mp3StreamReader buffer frames. The reader's ready
 * callback builds the chain reader, resampler, WaveChannel32, fader and equaliser, and hands the
 * last one to waveOut. Every stream created goes onto one stack that CleanUp empties, and stopLock
 * guards that stack, the state field and disposal against the background callbacks.
 */
namespace JalsaRio
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	using NAudio.Wave;

        using StreamLib.Effects;
        using StreamLib.Tuna;

    /// <summary>
    /// A simple streaming MP3 player. Pass in a stream of MP3 data and it
    /// will play it until the stream is exhausted. Can call Dispose to kill
    /// it earlier or you can call Stop to stop at the end of the current
    /// playing frame (in which case don't forget to Dispose in the
    /// PlaybackStopped callback)
    /// </summary>
    public class Mp3StreamPlayer : IDisposable
    {
	    private const int LATENCY = 100; // 100ms

		public delegate void StateChangeHandler(
			Mp3StreamPlayerState oldState,
			Mp3StreamPlayerState newState);

		/// <summary>
		/// Each state answers Play and Stop for the player, and a false result means the call was
		/// ignored in that state. HasStarted is true in every state except NotStartedState.
		/// </summary>
		public abstract class Mp3StreamPlayerState
		{
			protected readonly Mp3StreamPlayer player;

			protected Mp3StreamPlayerState(Mp3StreamPlayer player)
			{
				this.player = player;
			}

			public virtual bool IsPlaying
			{
				get { return false; }
			}

			public virtual bool HasStarted
			{
				get { return true; }
			}

			public abstract bool Play(string url);
			public abstract bool Stop();
		}

		public class NotStartedState : Mp3StreamPlayerState
		{
			public NotStartedState(Mp3StreamPlayer player)
				: base(player)
			{
			}

			public override bool HasStarted
			{
				get { return false; }
			}

			public override bool Play(string url)
			{
				player.PlayInternal(url);
				return true;
			}

			public override bool Stop()
			{
				return false;
			}
		}

		/// <summary>
		/// Entered after the fader is switched off. It lasts until waveOut raises PlaybackStopped,
		/// which OnPlaybackStopped turns into StoppedState, and it ignores Play and Stop meanwhile.
		/// </summary>
		public class StoppingState : Mp3StreamPlayerState
		{
			public StoppingState(Mp3StreamPlayer player) : base(player)
			{
			}

			public override bool IsPlaying
			{
				get { return true; }
			}

			public override bool Play(string url)
			{
				return false;
			}

			public override bool Stop()
			{
				return false;
			}
		}

		public class PlayingState : Mp3StreamPlayerState
		{
			public PlayingState(Mp3StreamPlayer player) : base(player)
			{
			}

			public override bool IsPlaying
			{
				get { return true; }
			}

			public override bool Play(string url)
			{
				return false;
			}

			public override bool Stop()
			{
				player.StopInternal();
				return true;
			}
		}

		public class StoppedState : Mp3StreamPlayerState
		{
			public StoppedState(Mp3StreamPlayer player)
				: base(player)
			{
			}

			/// <summary>
			/// A player runs once, so playing again after a stop needs a new Mp3StreamPlayer.
			/// </summary>
			public override bool Play(string url)
			{
				throw new Exception("Stopped state cannot play again");
			}

			public override bool Stop()
			{
				return false;
			}
		}

		public class FailedState : StoppedState
		{
			public FailedState(Mp3StreamPlayer player)
				: base(player)
			{
			}
		}

		/// <summary>
		/// Covers the time from Play until waveOut.Play. IsPlaying is already true here, and a Stop
		/// goes through StopInternal, which finds no fader yet and so stops at once.
		/// </summary>
		public class WaitingToPlayState : Mp3StreamPlayerState
		{
			public WaitingToPlayState(Mp3StreamPlayer player)
				: base(player)
			{
			}

			public override bool IsPlaying
			{
				get { return true; }
			}

			public override bool Play(string url)
			{
				return false;
			}

			public override bool Stop()
			{
				player.StopInternal();
				return true;
			}
		}

        private EqStream eqStream;
        private FaderStream faderStream;

        private readonly object stopLock = new object();
        private volatile bool disposed;

		private readonly AudioSettings audioSettings;
		private readonly EffectsSettings effectsSettings;

        private UriStream srcStream;
        /// <summary>
        /// Each stream built for playback is pushed here as it is created. CleanUp pops them, so
        /// the last one pushed (the equaliser) is disposed first and the UriStream last.
        /// </summary>
        private Stack<IDisposable> disposables = new Stack<IDisposable>();

        private WaveChannel32 inputStream;
        private Mp3StreamReader mp3Reader;

        private Mp3StreamPlayerState state;
        /// <summary>
        /// Only StopInternal sets this, and it is never cleared. The connect thread and the
        /// reader's ready callback check it to abandon start-up.
        /// </summary>
        private volatile bool stopping;

        private IWavePlayer waveOut;
		private WaveFormatConversionStream resamplerStream;

        public Mp3StreamPlayer(AudioSettings audioSettings, EffectsSettings effectsSettings, IWavePlayer waveOut)
        {
	        this.waveOut = waveOut;
	        this.audioSettings = audioSettings;
	        this.effectsSettings = effectsSettings;
	        state = new NotStartedState(this);
        }

        /// <summary>
        /// Hooked just before waveOut.Init and unhooked by Dispose, so only device stops during
        /// this player's life reach ChangeState.
        /// </summary>
        private void OnPlaybackStopped(object sender, EventArgs e)
        {
	        ChangeState(new StoppedState(this));
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Whether it is currently playing
        /// </summary>
        public bool IsPlaying
        {
            get { return state.IsPlaying; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fires when playback stops normally (as the result of stopping when
        /// the stream is exhausted)
        /// </summary>
        public event EventHandler PlaybackStopped;

        /// <summary>
        /// Fires when playback fails (for example because the WaveOut device refuses to play our format)
        /// </summary>
        /// 
        public event EventHandler<ExceptionEventArgs> PlaybackFailed;

        public event StateChangeHandler StateChange;

        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;

		/// <summary>
		/// The current state decides what happens. The bool result is dropped, so an ignored call
		/// does nothing visible, while StoppedState throws.
		/// </summary>
		public void Play(string url)
		{
			state.Play(url);
		}

        /// <summary>
        /// Reached only from NotStartedState.Play. The state becomes WaitingToPlay before anything
        /// is opened, so a second Play finds a started player and is ignored.
        /// </summary>
        private void PlayInternal(string url)
        {
	        UriStream stream;
	        if (state.HasStarted) { throw new Exception("This Mp3StreamPlayer has already started."); }
			if (disposed) { throw new ObjectDisposedException("Mp3StreamPlayer");}

			ChangeState(new WaitingToPlayState(this));

	        // A failure creating the UriStream is reported before Play returns: the state goes to
	        // Stopped, which raises PlaybackStopped, and then PlaybackFailed fires.
	        lock (stopLock)
	        {
		        // If Dispose got the lock first, this returns without opening a stream.
		        if (disposed) {return;}

		        try
		        {
			        stream = new UriStream(url);
			        disposables.Push(stream);
		        }
		        catch (Exception e)
		        {
			        CleanUp();
			        ChangeState(new StoppedState(this));
			        var handler = PlaybackFailed;
			        if (handler != null)
				        handler(this, new ExceptionEventArgs(e));
			        return;
		        }
	        }

            // Connect on background thread
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // On any connect failure the player stops and PlaybackFailed fires. A
                    // WebException also raises ConnectionError, after PlaybackFailed.
                    stream.Connect();
                }
                catch (Exception e)
                {
                    CleanUp();
					ChangeState(new StoppedState(this));

                    var handler = PlaybackFailed;
                    if (handler != null)
                        handler(this, new ExceptionEventArgs(e));

                    var webExc = e as System.Net.WebException;
                    if (webExc == null)
                        return;

                    var webHandler = ConnectionError;
                    if (webHandler != null)
                        webHandler(this, new ConnectionErrorEventArgs(webExc));
                    return;
                }
            	// Dispose has already emptied the stack, this stream included, so nothing is left
            	// to release.
            	if (disposed) { return; }
				// A Stop during Connect already ran StopInternal, which found no fader and cleaned
				// up. This ends the abandoned start.
				if (stopping)
				{
					CleanUp();
					ChangeState(new StoppedState(this));
					return;
				}

                // Create the Mp3 reader
                lock (stopLock)
                {
                    if (disposed) {return;}

                    srcStream = stream;
                    mp3Reader = new Mp3StreamReader(srcStream);

                    disposables.Push(mp3Reader);		// so it gets disposed when we clean up

                }

                // The reader's disconnected callback sets this flag. The underrun callback stops
                // playback only once it is true, so a gap while still connected plays the reader's
                // silence instead of stopping.
                bool disconnected = false;
                mp3Reader.Start(ex =>
                {
					if (stopping)
					{
						CleanUp();
						ChangeState(new StoppedState(this));
						return;
					}

                    if (ex != null || disposed || stopping)
                    {
                        CleanUp();
						ChangeState(new StoppedState(this));

						if (ex != null)
						{
							var handler = PlaybackFailed;
							if (handler != null)
								handler(this, new ExceptionEventArgs(ex));
						}

                        return;
                    }

	                lock (stopLock)
	                {
		                if (disposed) { return; }

		                // Converts the decoded MP3 to the parameterless WaveFormat, NAudio's 44.1
		                // kHz 16-bit stereo. WaveChannel32 then turns it into 32-bit float for the
		                // fader and equaliser.
		                var wf = new WaveFormat();
						resamplerStream = new WaveFormatConversionStream(wf, mp3Reader);
                        disposables.Push(resamplerStream);       // so it gets disposed when we clean up 
               
		                inputStream = new WaveChannel32(resamplerStream);
		                disposables.Push(inputStream);       // so it gets disposed when we clean up        
      
		                faderStream = new FaderStream(inputStream);
						disposables.Push(faderStream);       // so it gets disposed when we clean up  
               
		                eqStream = new EqStream(faderStream, effectsSettings) { Enabled = true };
		                disposables.Push(eqStream);       // so it gets disposed when we clean up                

		                // Hooked before Init so device stops are seen from the start. The catch
		                // unhooks it again so a failed Init leaves no handler behind.
		                waveOut.PlaybackStopped += OnPlaybackStopped;
                try                
		                {
			                waveOut.Init(eqStream);
		                }
						catch (Exception e)
						{
							waveOut.PlaybackStopped -= OnPlaybackStopped;
	                        CleanUp();

							ChangeState(new StoppedState(this));
							var handler = PlaybackFailed;
							if (handler != null)
								handler(this, new ExceptionEventArgs(e));

	                        return;
						}
		                
		                // The state becomes Playing before waveOut.Play, so a PlaybackStopped
		                // raised by the device comes after it and moves the player to Stopped.
		                ChangeState(new PlayingState(this));

		                waveOut.Play();
	                }
                },
                () => disconnected = true,
                () =>
                {
                    if (disconnected)
                        StopInternal();
                }
                );
            });
        }

        /// <summary>
        /// Takes stopLock, which Dispose and StopInternal already hold. The Monitor lock is
        /// re-entrant, so this does not block them. An empty stack makes it do nothing, so it can
        /// run more than once.
        /// </summary>
        private void CleanUp()
        {
            lock (stopLock)
            {
                while (disposables.Count > 0)
                {
                    IDisposable d = disposables.Pop();
                    d.Dispose();
                }
            }
        }

        /// <summary>
        /// The state is swapped under stopLock, but events fire outside it. Entering StoppedState
        /// raises PlaybackStopped, then StateChange with the old and new states.
        /// </summary>
        private void ChangeState(Mp3StreamPlayerState newState)
        {
	        Mp3StreamPlayerState oldState;
	        lock (stopLock)
	        {
		        oldState = state;
		        state = newState;
	        }
			if (!newState.IsPlaying)
			{
				var handler = PlaybackStopped;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}

			var stateChangeHandler = StateChange;
	        if(stateChangeHandler != null)
				stateChangeHandler(oldState, newState);
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~Mp3StreamPlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// disposed is set first so that background callbacks checking it return early. Unhooking
        /// OnPlaybackStopped keeps a later device stop from raising events. A playing output is
        /// stopped before the streams it reads are disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (stopLock)               // just to ensure properly syncronized...
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                
                if (waveOut != null)
                {
	                waveOut.PlaybackStopped -= OnPlaybackStopped;
	                // IsPlaying is true in the WaitingToPlay, Playing and Stopping states.
	                if (IsPlaying)
		                waveOut.Stop();
                }

                CleanUp();
            }
        }

        /// <summary>
        /// Stop playing
        /// </summary>
        public bool Stop()
        {
            // Returns false when the current state ignores the stop, as NotStarted, Stopping and
            // Stopped do.
            return state.Stop();
        }

	    private void StopInternal()
	    {
		    // Throws ObjectDisposedException once the player is disposed, also when reached from
		    // the reader's underrun callback.
		    if (disposed) { throw new ObjectDisposedException("Mp3StreamPlayer"); }
		    // A connect still under way sees this and stops instead of starting playback.
		    stopping = true;

			lock (stopLock)
			{
				// With a fader in place the stop is gradual: switching the fader off and entering
				// StoppingState leaves the device running until it raises PlaybackStopped. Before
				// the chain exists, as with a Stop while waiting for Connect, everything is
				// released and the state goes straight to Stopped.
				if (IsPlaying && faderStream != null)
				{
					faderStream.On = false;
					ChangeState(new StoppingState(this));
				}
				else
				{
					CleanUp();
					ChangeState(new StoppedState(this));
				}

			}
		}
    }
}
