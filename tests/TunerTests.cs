/*
 * Integration tests for Tuner against the shared station server. They check that a genre's
 * stations play and a stored preset returns to the same station, that tuning by id counts as
 * connected, and that an uninitialised tuner refuses to stop or play. The first test seeds the
 * static Settings so that a single MoveNext is known to switch between a genre's two stations.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using StreamLib.Tuna;
using Xunit;
using Settings = StreamLib.Properties.Settings;

namespace Tests
{
    [Collection("StationServer")]
    public class TunerTests
    {
        /// <summary>
        /// Nothing is kept from the fixture; no test here uses its addresses.
        /// </summary>
        public TunerTests(StationServerFixture fixture)
        {
        }

        [Fact]
        public void AGenrePlaysItsStationsAndAStoredPresetComesBack()
        {
            // Sets the saved sequence position before the Tuner exists.
            StartWhereTheNextIndexIsTheOtherStation();
            var wav = SpeakerWav.Listen();
            var stations = new BlockingCollection<string>();
            var songs = new BlockingCollection<SongInfo>();
            string first, second, again;
            SongInfo song;
            using (var tuner = new Tuner(10))
            {
                tuner.Station += stations.Add;
                tuner.SongChanged += songs.Add;
                tuner.Initialize();

                tuner.SetGenre(10, false);
                Assert.True(stations.TryTake(out first, 10000));
                Assert.Contains(first, new[] { "Trance Orbit FM", "Night Pulse" });
                Assert.True(songs.TryTake(out song, 10000));
                var firstId = tuner.CurrentStreamId;
                tuner.StoreCurrentAsPreset(0);
                // Lets the first station play for two seconds before checking IsPlaying.
                Thread.Sleep(2000);
                Assert.True(tuner.IsPlaying);

                tuner.Stop();
                // The saved index was chosen so this step lands on the genre's other station.
                tuner.MoveNext();
                Assert.True(stations.TryTake(out second, 10000));
                Assert.NotEqual(first, second);

                tuner.GoPreset(0);
                Assert.True(stations.TryTake(out again, 10000));
                Assert.Equal(first, again);
                // The preset brings back the same stream id, not just the same name.
                Assert.Equal(firstId, tuner.CurrentStreamId);
                Thread.Sleep(3000);
            }

            // Trance's stations play 659 Hz and 392 Hz tones.
            Assert.InRange(SpeakerWav.LoudFrequency(SpeakerWav.LeftChannel(wav)), 380, 680);
        }

        [Fact]
        public void AStationTunedWithNoGenreCountsAsConnected()
        {
            SpeakerWav.Listen();
            var stations = new BlockingCollection<string>();
            using (var tuner = new Tuner(10))
            {
                tuner.Station += stations.Add;
                tuner.Initialize();

                tuner.TuneTo(101);
                Assert.True(stations.TryTake(out _, 10000));
                // TuneTo with a station id and no SetGenre must still report the back channel as
                // connected.
                Assert.True(tuner.IsTunaConnected);
            }
        }

        [Fact]
        public void NothingTunedDoesNotPlayAndStopNeedsInitialize()
        {
            SpeakerWav.Listen();
            using (var tuner = new Tuner(10))
            {
                // Stop before Initialize throws, while Play only returns false.
                Assert.Throws<NotReadyException>(() => tuner.Stop());
                Assert.False(tuner.Play());
            }
        }

        /// <summary>
        /// Each genre here has two stations, so the saved position is put where the next index
        /// has the other parity.
        /// </summary>
        private static void StartWhereTheNextIndexIsTheOtherStation()
        {
            Settings.Default.RandomSequenceSeed = 42;
            Settings.Default.RandomSequenceIndex = 0;
            var sequence = new RandomSequence(10);
            var order = Enumerable.Range(0, 10).Select(_ => { var c = sequence.Current; sequence.MoveNext(); return c; }).ToList();
            // Picks the first k where a value and the next one differ in parity, e.g. if the order
            // began 4, 8, 3, k would be 1. First throws if no such pair exists among the ten
            // values.
            Settings.Default.RandomSequenceIndex = Enumerable.Range(0, 9).First(k => order[k] % 2 != order[k + 1] % 2);
        }
    }
}
