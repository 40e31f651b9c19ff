/*
 * Spreads rooms over several servers by room id modulo the server count. It keeps one TunaClient
 * connected to the server of the current room. A change to a room on another server disposes that
 * client and builds a new one. Song, stream and connection events of the active client are
 * forwarded to this object's own events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JalsaRio;

namespace StreamLib.Tuna
{
	public class MultiServerTunaClient
	{
		public event Action<IEnumerable<StreamInfo>> Streams;
		public event Action<SongInfo> Song;

		private readonly IList<Uri> serverUris;
		private TunaClient client;
		public MultiServerTunaClient(IEnumerable<Uri> serverUris)
		{
			this.serverUris = serverUris.ToList();
		}

		private bool isConnected;
		public bool IsConnected
		{
			get
			{
				return isConnected;
			}
			private set
			{
				// ConnectionStatusChange fires only on a real change of the flag.
				if (isConnected == value) return;
				isConnected = value;
				RaiseConnectionStatusChange();
			}
		}

		public int CurrentRoomId
		{
			get
			{
				if (client == null) return -1;
				return client.CurrentRoom;
			}
		}

		public bool ChangeRoom(int roomId)
		{
			// A negative room, or the room already joined, is refused with false.
			if (roomId < 0 || (client != null && roomId == client.CurrentRoom)) return false;
			// With 3 servers, room 7 is on server 1 and room 4 reuses that client, while room 5
			// moves to server 2. With no client, CurrentRoomId is -1. An empty server list makes
			// the modulo throw DivideByZeroException.
			var currServerIndex = CurrentRoomId % serverUris.Count;
			var newServerIndex = roomId % serverUris.Count;
			if (newServerIndex != currServerIndex || client == null)
			{
				CreateNewClient(newServerIndex);
			}
			if (client != null)
			{
				client.ChangeRoom(roomId);
				return true;
			}
			else
			{
				return false;
			}
		}

		private void CreateNewClient(int newServerIndex)
		{
			// The handlers are detached before Dispose, so late events from the old client no
			// longer reach this object.
			if (client != null)
			{
				client.Song -= OnClientSong;
				client.Streams -= OnClientStreams;
				client.ConnectFailed -= OnClientConnectFailed;
				client.ConnectionStatusChange -= OnClientConnectionStatusChange;
				client.Dispose();
				client = null;
			}
			var currServerUri = serverUris[newServerIndex];
			client = new TunaClient(currServerUri);

			client.Song += OnClientSong;
			client.Streams += OnClientStreams;
			client.ConnectFailed += OnClientConnectFailed;
			client.ConnectionStatusChange += OnClientConnectionStatusChange;
		}

		private event EventHandler _ConnectionStatusChange;
		public event EventHandler ConnectionStatusChange
		{
			add { _ConnectionStatusChange += value; }
			remove { _ConnectionStatusChange -= value; }
		}
		private void OnClientConnectionStatusChange(object sender, EventArgs e)
		{
			// Reads the flag of whichever client is current at the time of the event.
			IsConnected = client.IsConnected;
		}
		private void RaiseConnectionStatusChange(object sender=null, EventArgs e=null)
		{
			var dlg = _ConnectionStatusChange;
			if (dlg != null) dlg(sender??this, e ?? EventArgs.Empty);
		}

		private void OnClientConnectFailed()
		{
		}

		private void OnClientStreams(IEnumerable<StreamInfo> streams)
		{
			var dlg = Streams;
			if (dlg != null) dlg(streams);
		}

		private void OnClientSong(SongInfo song)
		{
			var dlg = Song;
			if (dlg != null) dlg(song);
		}

	}
}
