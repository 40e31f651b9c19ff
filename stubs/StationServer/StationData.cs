// Stand-in for the web service, the back-channel servers and the radio stream servers:
// the genres, stations and songs they serve, read from data/stations.xml.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace StationServer
{
    class Song
    {
        public string Artist, Track, Image, Purchase;
    }

    class Station
    {
        public int Id, Genre, Bitrate, SongSeconds;
        public string Name;
        public byte[] Mp3;
        public List<Song> Songs;

        /// <summary>The song playing now: songs take turns every SongSeconds since the server started.</summary>
        public int SongIndex(TimeSpan sinceStart)
        {
            return (int)((long)sinceStart.TotalSeconds / SongSeconds % Songs.Count);
        }

        /// <summary>Time (since start) at which the song after the current one begins.</summary>
        public TimeSpan NextSongChange(TimeSpan sinceStart)
        {
            return TimeSpan.FromSeconds(((long)sinceStart.TotalSeconds / SongSeconds + 1) * SongSeconds);
        }
    }

    class StationData
    {
        public readonly string Folder;
        public readonly Dictionary<int, string> Genres;
        public readonly List<Station> Stations;
        public readonly XElement MailTemplates;
        public readonly Stopwatch Clock = Stopwatch.StartNew();

        public StationData(string folder)
        {
            Folder = folder;
            var doc = XDocument.Load(Path.Combine(folder, "stations.xml")).Root;
            Genres = doc.Elements("genre").ToDictionary(g => (int)g.Attribute("id"), g => (string)g.Attribute("name"));
            Stations = doc.Elements("station").Select(s => new Station
            {
                Id = (int)s.Attribute("id"),
                Name = (string)s.Attribute("name"),
                Genre = (int)s.Attribute("genre"),
                Bitrate = (int)s.Attribute("bitrate"),
                SongSeconds = (int)s.Attribute("songSeconds"),
                Mp3 = File.ReadAllBytes(Path.Combine(folder, (string)s.Attribute("file"))),
                Songs = s.Elements("song").Select(x => new Song
                {
                    Artist = (string)x.Attribute("artist"),
                    Track = (string)x.Attribute("track"),
                    Image = (string)x.Attribute("image"),
                    Purchase = (string)x.Attribute("purchase"),
                }).ToList(),
            }).ToList();
            MailTemplates = XDocument.Load(Path.Combine(folder, "mailtemplates.xml")).Root;
        }

        public Station Find(int id)
        {
            return Stations.FirstOrDefault(s => s.Id == id);
        }

        public Song CurrentSong(Station station)
        {
            return station.Songs[station.SongIndex(Clock.Elapsed)];
        }
    }
}
