/*
 * Fetches a list of audio stream ids from a web service for the current genre and a sequence
 * index, and publishes it through AudiostreamIds with a property-changed notice. The service root
 * comes from the webRoot app setting. A new request goes out when the RandomSequence's Current
 * changes, when MoveNext or MovePrevious moves it, or when a non-negative Genre is assigned.
 * Failed requests are retried and clear IsConnected; a successful one sets it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Collections;
using StreamLib.Json;
using StreamLib.Scheduling;

namespace StreamLib.Tuna
{
	internal class AudioStreamIdRetriever : AbstractAudioStreamIdRetriever, IAudioStreamIdRetriever, INotifyPropertyChanged
	{
		private readonly RandomSequence randomSequence;
		/// <summary>
		/// Stays null until the first successful response arrives.
		/// </summary>
		private IEnumerable<int> audiostreamIds = null;
        private readonly Downloader downloader = new Downloader();
        private readonly SimpleScheduler scheduler = new SimpleScheduler();

        private int genre;
		private string serviceUrlTemplate;

		public AudioStreamIdRetriever(int initialGenre = -1)
		{
			string urlBase = ConfigurationManager.AppSettings["webRoot"];
            Uri uri;
            if (urlBase==null || !Uri.TryCreate(urlBase, UriKind.Absolute, out uri))
            {
                throw new Exception("No/bad webRoot in config");
            }
            
            serviceUrlTemplate = urlBase+"StyleSearch/GetStationForStyle?styleId={0}&index={1}";
			// randomSequence is still null here, so the Genre setter's null check stops the
			// constructor from starting a download.
			Genre = initialGenre;
			this.randomSequence = new RandomSequence(10);
			randomSequence.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "Current")
				{
					var index = this.randomSequence.Current;
					UpdateAudioStream(index);
				}
			};
		}


		#region IAudioStreamIdRetriever Members

		public override IEnumerable<int> AudiostreamIds
		{
			get { return audiostreamIds; }
		}

		public override int Genre
		{
			get
			{
				return genre;
			}
			set
			{
				genre = value;
				// A negative genre is stored but starts no request; UpdateAudioStream also skips
				// while it stays negative.
				if (value < 0) return;
				if (randomSequence != null)
				{					
					var index = this.randomSequence.Current;
					UpdateAudioStream(index);
				}
			}
		}

		/// <summary>
		/// Changes the genre without fetching; the next index change fetches for it.
		/// </summary>
		public override void SetGenreNoNotify(int genreId)
		{
			genre = genreId;
		}

		private void UpdateAudioStream(int index)
		{
			if (Genre < 0) return;
			var url = String.Format(serviceUrlTemplate, Genre, index);
			var uri = new Uri(url);
            // go is declared before it is assigned so the lambda can reschedule itself on failure.
            Action go = null;
            go = () =>
            {
                downloader.FetchString(uri, (data, exception) =>
                    {                        
                        // An answer or retry for a genre or index that has since changed is dropped.
                        if (url != String.Format(serviceUrlTemplate, Genre, randomSequence.Current)) return;
                        if (exception != null)
                        {
                            // On any download failure the same request is retried every 5 seconds,
                            // with no limit, until one succeeds or the genre or index changes.
                            scheduler.In(5000, go);
                            IsConnected = false;
                            return;
                        }
                        IsConnected = true;
						// Each success replaces the whole previous list, with no merging.
						audiostreamIds = data.DeserializeJson<int[]>();
						NotifyPropertyChanged("AudiostreamIds");
                    }, null);
            };
            go();
		}
		public override void MoveNext()
		{
			randomSequence.MoveNext();
		}
		public override void MovePrevious()
		{
			randomSequence.MovePrevious();
		}
		#endregion

		public override void Init()
		{
			randomSequence.Init();
		}
	}
}
