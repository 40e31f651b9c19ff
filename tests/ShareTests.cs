using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Xml.Linq;
using StreamLib.Tuna;
using TunaDesktop;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the StationServer collection, so the StationServerFixture (one server process, with
    /// webRoot and tunaServers pointed at it) exists before these tests run; the constructor takes
    /// the fixture only for that.
    /// </summary>
    [Collection("StationServer")]
    public class ShareTests
    {
        public ShareTests(StationServerFixture fixture)
        {
        }

        [Fact]
        public void LongStationAndTrackNamesAreShortenedToExactly140Characters()
        {
            // Makes audio devices created from here on write to a fresh WAV file; the test does
            // not read it.
            SpeakerWav.Listen();
            var stations = new BlockingCollection<string>();
            var songs = new BlockingCollection<SongInfo>();
            using (var tuner = new Tuner(10))
            {
                tuner.Station += stations.Add;
                tuner.SongChanged += songs.Add;
                tuner.Initialize();
                tuner.Autoplay = false;

                // As a station picked in the search box
                tuner.TuneTo(107);
                string station;
                SongInfo song;
                // Each TryTake waits up to 10 seconds for the tuner's first event, and a timeout
                // fails the test.
                Assert.True(stations.TryTake(out station, 10000));
                Assert.True(songs.TryTake(out song, 10000));

                // Share dialog's limit; the templates are picked at random, so each is met
                var twitterHelper = new TwitterHelper(tuner, 140);
                // Thirty rounds, so that with templates picked at random each template is likely
                // to be met at least once.
                for (var i = 0; i < 30; i++)
                {
                    var stationMessage = twitterHelper.StationMessage();
                    var trackMessage = twitterHelper.TrackMessage();
                    Assert.Equal(140, stationMessage.Length);
                    // Substring(0, 20) expects the station name and the artist to be at least 20
                    // characters long, which is what forces the shortening.
                    Assert.Contains(station.Substring(0, 20), stationMessage);
                    Assert.Contains("...", stationMessage);
                    Assert.Equal(140, trackMessage.Length);
                    Assert.Contains(song.Artist.Substring(0, 20), trackMessage);
                }
            }
        }

        [Fact]
        public void MailTemplatesOfTheServiceKeepTheirPlaceholdersAndAMissingTypeIsNull()
        {
            // As the share dialog asks for them: an empty POST
            var xml = XDocument.Parse(new WebClient().UploadString(
                new Uri(ConfigurationManager.AppSettings["webRoot"] + "OnlineRadioPlayer/DesktopPlayerEmail"), "POST", string.Empty));

            var player = MailTemplate.Create(xml, "player");
            var station = MailTemplate.Create(xml, "station");

            Assert.Contains("{$name$}", player.Subject);
            Assert.Contains("{$name$}", player.Body);
            Assert.DoesNotContain("{$slink$}", player.Body);
            Assert.Contains("{$name$}", station.Subject);
            Assert.Contains("{$slink$}", station.Body);
            // The document has no template of type "track", so Create is expected to give null,
            // not throw.
            Assert.Null(MailTemplate.Create(xml, "track"));
        }
    }
}
