// Stand-in for the web service, the back-channel servers and the radio stream servers:
// the back channel. A connection sits in one room (room = station id); its long poll is answered
// when it joins a room or the room's song changes, or empty after PollSeconds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace StationServer
{
    class BackChannel
    {
        public const string NoConnection = "Exception :Connection does not exist";
        const int PollSeconds = 8;

        class Connection
        {
            public int Room;
            public bool Joined;
            public int SentSong = -1;
        }

        readonly StationData data;
        readonly string root;
        readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();

        public BackChannel(StationData data, string root)
        {
            this.data = data;
            this.root = root;
        }

        /// <summary>id. host: opens a connection in the room and answers its id and the room's state.</summary>
        public string Open(int room)
        {
            var id = Guid.NewGuid().ToString("N");
            var connection = new Connection { Room = room };
            lock (connections)
            {
                connections[id] = connection;
                var lines = Pending(connection);
                lines.Insert(0, new XElement("connectionId", id));
                return Join(lines);
            }
        }

        /// <summary>send. host: moves the connection to another room and wakes its poll. Null if unknown.</summary>
        public string ChangeRoom(string id, int room)
        {
            lock (connections)
            {
                Connection connection;
                if (!connections.TryGetValue(id ?? "", out connection))
                    return null;
                connection.Room = room;
                connection.Joined = false;
                connection.SentSong = -1;
                Monitor.PulseAll(connections);
                return "";
            }
        }

        /// <summary>&lt;connectionId&gt;. host: waits for something to tell, up to PollSeconds. Null if unknown.</summary>
        public string Poll(string id)
        {
            var deadline = data.Clock.Elapsed + TimeSpan.FromSeconds(PollSeconds);
            lock (connections)
            {
                Connection connection;
                if (!connections.TryGetValue(id, out connection))
                    return null;
                while (true)
                {
                    var lines = Pending(connection);
                    var now = data.Clock.Elapsed;
                    if (lines.Count > 0 || now >= deadline)
                        return Join(lines);
                    var wake = deadline;
                    var station = data.Find(connection.Room);
                    if (station != null && station.NextSongChange(now) < wake)
                        wake = station.NextSongChange(now);
                    Monitor.Wait(connections, wake - now + TimeSpan.FromMilliseconds(20));
                }
            }
        }

        /// <summary>The elements the connection has not been told yet; marks them told.</summary>
        List<XElement> Pending(Connection connection)
        {
            var lines = new List<XElement>();
            var station = data.Find(connection.Room);
            if (!connection.Joined)
            {
                connection.Joined = true;
                lines.Add(new XElement("streams", station == null ? null :
                    new XElement("stream",
                        new XAttribute("streamUrl", root + "stream/" + station.Id + ".mp3"),
                        new XAttribute("streamName", station.Name),
                        new XAttribute("bitrate", station.Bitrate))));
            }
            if (station != null)
            {
                var index = station.SongIndex(data.Clock.Elapsed);
                if (index != connection.SentSong)
                {
                    connection.SentSong = index;
                    var song = station.Songs[index];
                    lines.Add(new XElement("song",
                        new XAttribute("artistName", song.Artist),
                        new XAttribute("trackName", song.Track),
                        new XAttribute("imageUrl", root + song.Image),
                        new XAttribute("purchaseUrl", root + song.Purchase)));
                }
            }
            return lines;
        }

        static string Join(IEnumerable<XElement> lines)
        {
            return string.Join("\n", lines.Select(l => l.ToString(SaveOptions.DisableFormatting)));
        }
    }
}
