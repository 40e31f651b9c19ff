/*
 * Wires a player, a multi-server back-channel client and a stream id retriever. Setting a genre or
 * moving makes the retriever publish ids, and the first id goes to TuneTo. The back channel
 * answers a room change with streams, and OnStreams plays the first one when Autoplay is on.
 * Initialize must run before anything that touches the retriever or client. The stopping and
 * playAfterStop flags, guarded by a lock on player, let a play asked for during a stop run from
 * OnPlayerStopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using JalsaRio;
using StreamLib.Effects;
using StreamLib.Mp3;

namespace StreamLib.Tuna
{
	/// <summary>
	/// Joins the parts for the window: the id retriever picks station ids of a genre, the back
	/// channel announces each station's streams and songs, and the player plays the stream.
	/// </summary>
	public class Tuner : IDisposable, INotifyPropertyChanged
	{
		private readonly Presets presets;
		private readonly AudioSettings audioSettings = new AudioSettings();
		private readonly Player player;
		private AudioStreamIdRetriever retriever;
		private MultiServerTunaClient tunaClient;
		private StreamInfo currentStream;
		private bool autoplay = true;
		private bool stopping;
		private bool playAfterStop;

		public Tuner(int numPresets)
		{
			presets = new Presets(numPresets);
			player = new Player(audioSettings);
			player.PropertyChanged += (s, e) => NotifyPropertyChanged(e.PropertyName);
			player.PlaybackStopped += OnPlayerStopped;
			player.PlaybackFailed += (s, e) => { var h = PlaybackFailed; if (h != null) h(this, e); };
			player.ConnectionError += (s, e) => { var h = ConnectionError; if (h != null) h(this, e); };

			// -1 means no stream tuned yet.
			CurrentStreamId = -1;
			// The first argument that is a stream id (a non-negative integer) asks for that stream.
			ExplicitStreamId = -1;
			// Skip(1) passes over the program path; for arguments "-x 42 7" the result is 42.
			foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
			{
				int id;
				if (int.TryParse(arg, out id) && id >= 0)
				{
					ExplicitStreamId = id;
					break;
				}
			}
		}

		public event EventHandler Ready;
		public event Action<string> Station;
		public event Action<SongInfo> SongChanged;
		public event EventHandler PlaybackStopped;
		public event EventHandler<ExceptionEventArgs> PlaybackFailed;
		public event EventHandler<ConnectionErrorEventArgs> ConnectionError;
		public event EventHandler TunaConnectionStatusChange;
		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsReady { get; private set; }
		public int ExplicitStreamId { get; private set; }
		public int CurrentStreamId { get; private set; }
		public string CurrentStationName { get; private set; }
		public SongInfo Song { get; private set; }

		public AudioSettings AudioSettings { get { return audioSettings; } }
		public EffectsSettings EffectsSettings { get { return player.EffectsSettings; } }
		public IntPtr WindowHandle
		{
			get { return player.WindowHandle; }
			set { player.WindowHandle = value; }
		}

		public bool IsPlaying { get { return player.IsPlaying; } }
		public bool IsPaused { get { return player.IsPaused; } }

		public bool IsTunaConnected
		{
			// With a negative genre the retriever's connection is ignored and only the back
			// channel counts.
			get { return tunaClient != null && tunaClient.IsConnected && (retriever.Genre < 0 || retriever.IsConnected); }
		}

		public bool Autoplay
		{
			get { return autoplay; }
			set
			{
				if (autoplay == value) return;
				autoplay = value;
				NotifyPropertyChanged("Autoplay");
			}
		}

		public ReadOnlyCollection<PresetInfo> Presets { get { return presets.Values; } }

		public void Initialize()
		{
			var servers = ConfigurationManager.AppSettings["tunaServers"] ?? string.Empty;
			// Empty entries from doubled or trailing commas are dropped and each name is trimmed;
			// an absent setting gives a client with no servers.
			tunaClient = new MultiServerTunaClient(servers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => new Uri(s.Trim())));
			tunaClient.Streams += OnStreams;
			tunaClient.Song += OnSong;
			tunaClient.ConnectionStatusChange += (s, e) => Raise(TunaConnectionStatusChange);

			retriever = new AudioStreamIdRetriever();
			retriever.ConnectionStatusChange += (s, e) => Raise(TunaConnectionStatusChange);
			retriever.PropertyChanged += (s, e) =>
			{
				// Only a new id list tunes, to its first id; a null or empty list leaves the
				// station unchanged.
				if (e.PropertyName != "AudiostreamIds") return;
				var ids = retriever.AudiostreamIds;
				if (ids != null && ids.Any())
					TuneTo(ids.First());
			};
			retriever.Init();

			// Stop throws NotReadyException until this point.
			IsReady = true;
			Raise(Ready);
		}

		/// <summary>
		/// Callers always pass false for noNotify; the path without a new station list is
		/// SetGenreNoNotify.
		/// </summary>
		public void SetGenre(int genre, bool noNotify)
		{
			retriever.Genre = genre;
		}

		public void SetGenreNoNotify(int genre)
		{
			retriever.SetGenreNoNotify(genre);
		}

		public void MoveNext()
		{
			retriever.MoveNext();
		}

		public void MovePrevious()
		{
			retriever.MovePrevious();
		}

		public void TuneTo(int streamId)
		{
			CurrentStreamId = streamId;
			// The back channel answers a new room with its streams. The room it is already in
			// sends nothing again, so its stream is played from here; a stop still under way would
			// swallow that play of the same stream, so then it plays once stopped.
			if (!tunaClient.ChangeRoom(streamId) && currentStream != null && Autoplay)
			{
				lock (player)
				{
					if (stopping)
					{
						playAfterStop = true;
						return;
					}
				}
				Play();
			}
		}

		public bool Play()
		{
			var stream = currentStream;
			// With no announced stream nothing plays and false is returned.
			if (stream == null) return false;
			player.Play(stream.StreamUrl);
			return true;
		}

		public void Stop()
		{
			if (!IsReady) throw new NotReadyException();
			lock (player)
			{
				// Clearing this cancels a play deferred by an earlier stop.
				playAfterStop = false;
				// Stopping an idle player leaves stopping false, so a following TuneTo plays at
				// once instead of waiting.
				stopping = player.IsPlaying;
			}
			player.Stop();
		}

		private void OnPlayerStopped()
		{
			bool play;
			lock (player)
			{
				stopping = false;
				// Read and cleared under the same lock TuneTo uses, so a deferred play runs once.
				play = playAfterStop;
				playAfterStop = false;
			}
			if (play)
				Play();
			// Listeners hear of the stop after any deferred play has been started.
			Raise(PlaybackStopped);
		}

		public void StoreCurrentAsPreset(int index)
		{
			// Overwrites whatever the slot held.
			presets[index] = new PresetInfo
			{
				StreamId = CurrentStreamId,
				StreamName = CurrentStationName,
				GenreId = retriever.Genre
			};
		}

		public void GoPreset(int index)
		{
			var preset = presets[index];
			// An empty slot does nothing.
			if (preset == null) return;
			// Setting the genre without notification means no new id list arrives to tune over the
			// preset's stream.
			SetGenreNoNotify(preset.GenreId);
			TuneTo(preset.StreamId);
		}

		private void OnStreams(IEnumerable<StreamInfo> streams)
		{
			// Only the first stream is used; an empty list clears currentStream but keeps the old
			// station name, and Play then returns false.
			currentStream = streams.FirstOrDefault();
			if (currentStream == null) return;
			CurrentStationName = currentStream.StreamName;
			var handler = Station;
			if (handler != null) handler(CurrentStationName);
			if (Autoplay)
				Play();
		}

		private void OnSong(SongInfo song)
		{
			Song = song;
			var handler = SongChanged;
			if (handler != null) handler(song);
		}

		private void Raise(EventHandler handler)
		{
			if (handler != null) handler(this, EventArgs.Empty);
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Dispose()
		{
			player.Dispose();
		}
	}
}
