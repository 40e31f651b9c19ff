/*
 * Holds the connection flag and the two change events shared by stream id retrievers, leaving the
 * genre, the id list and navigation to subclasses. Setting IsConnected raises
 * ConnectionStatusChange only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace StreamLib.Tuna
{
	/// <summary>
	/// What every stream id retriever shares: the connection state and property change events.
	/// </summary>
	internal abstract class AbstractAudioStreamIdRetriever : IAudioStreamIdRetriever
	{
		private bool isConnected;

		public bool IsConnected
		{
			get { return isConnected; }
			protected set
			{
				if (isConnected == value) return;
				isConnected = value;
				var handler = ConnectionStatusChange;
				if (handler != null) handler(this, EventArgs.Empty);
			}
		}

		public event EventHandler ConnectionStatusChange;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Tuner reacts only when this is raised with "AudiostreamIds".
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public abstract IEnumerable<int> AudiostreamIds { get; }
		public abstract int Genre { get; set; }
		public abstract void SetGenreNoNotify(int genreId);
		public abstract void MoveNext();
		public abstract void MovePrevious();
		public abstract void Init();
	}
}
