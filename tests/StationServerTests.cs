/*
 * Integration tests for the stream player, the back-channel client and the station id retriever.
 * They run against one station server process that the StationServer collection fixture shares,
 * and they get its addresses from Root and StreamUrl. xUnit runs the tests of one collection one
 * after another. That matters here because several tests write the static Settings, and one points
 * the configuration at another port and restores it in a finally block. Some tests start their own
 * StationServerProcess on a port from FreePort, or a raw TcpListener, so they control exactly what
 * the client sees.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalsaRio;
using NAudio.Wave;
using StreamLib.Effects;
using StreamLib.Mp3;
using StreamLib.Tuna;
using Xunit;
using Settings = StreamLib.Properties.Settings;

namespace Tests
{
    [Collection("StationServer")]
    public class PlayerTests
    {
        /// <summary>
        /// Taken from the collection fixture, so every test in the class talks to the same running
        /// server.
        /// </summary>
        private readonly StationServerProcess server;

        public PlayerTests(StationServerFixture fixture)
        {
            server = fixture.Server;
        }

        [Fact]
        public void PlaysTheStationsToneAndStopEndsWithPlaybackStopped()
        {
            // The result of Listen is only examined at the very end, after the player has been
            // disposed.
            var wav = SpeakerWav.Listen();
            var started = new ManualResetEventSlim();
            var stopped = new ManualResetEventSlim();
            using (var player = new Player(new AudioSettings()))
            {
                player.PlaybackStarted += (s, e) => started.Set();
                // PlaybackStopped takes a handler with no arguments, so Set is subscribed
                // directly, unlike PlaybackStarted.
                player.PlaybackStopped += stopped.Set;
                player.Play(server.StreamUrl(103));
                // Waits up to ten seconds for playback to start; the pause that follows keeps the
                // stream running so IsPlaying is checked mid-stream.
                Assert.True(started.Wait(10000));
                Thread.Sleep(1500);
                Assert.True(player.IsPlaying);

                player.Stop();
                // Stop must raise PlaybackStopped within five seconds and leave IsPlaying false.
                Assert.True(stopped.Wait(5000));
                Assert.False(player.IsPlaying);
            }

            // Station 103 plays a 659 Hz tone.
            Assert.InRange(SpeakerWav.LoudFrequency(SpeakerWav.LeftChannel(wav)), 640, 680);
        }

        [Fact]
        public void AnAnswerThatIsNotMp3FailsPlayback()
        {
            SpeakerWav.Listen();
            var failed = new ManualResetEventSlim();
            using (var player = new Player(new AudioSettings()))
            {
                player.PlaybackFailed += (s, e) => failed.Set();
                // The search endpoint answers, but not with MP3 data, so PlaybackFailed must come
                // within five seconds instead of playback hanging.
                player.Play(server.Root + "StationSearch/GetStationsForName?name=a");
                Assert.True(failed.Wait(5000));

                // So does an address that cannot be parsed, and the player is then not playing.
                failed.Reset();
                // The event was reset just above, so the wait below succeeds only on a new failure
                // from this unparsable address.
                player.Play("no address");
                Assert.True(failed.Wait(5000));
                Assert.False(player.IsPlaying);
            }
        }

        [Fact]
        public void DisposingAPlayingStreamPlayerStopsItsOutputFirst()
        {
            // The output only records its state, so after Dispose the test can see whether the
            // player stopped it.
            var output = new StateOnlyWavePlayer();
            var playing = new ManualResetEventSlim();
            var player = new Mp3StreamPlayer(new AudioSettings(), new EffectsSettings(), output);
            // StateChange passes the old and new states; only entering PlayingState releases the
            // wait.
            player.StateChange += (old, state) => { if (state is Mp3StreamPlayer.PlayingState) playing.Set(); };
            player.Play(server.StreamUrl(103));
            Assert.True(playing.Wait(10000));

            // Dispose is called while the player is in PlayingState; by the time it returns, the
            // output must already be stopped.
            player.Dispose();
            Assert.Equal(PlaybackState.Stopped, output.PlaybackState);
        }
    }

    [Collection("StationServer")]
    public class BackChannelTests
    {
        private readonly StationServerProcess server;

        public BackChannelTests(StationServerFixture fixture)
        {
            server = fixture.Server;
        }

        [Fact]
        public void JoiningARoomGivesItsStreamsAndSongAndChangeRoomMovesIt()
        {
            // The client is given a list holding only the fixture's root.
            var client = new MultiServerTunaClient(new[] { new Uri(server.Root) });
            var streams = new BlockingCollection<StreamInfo>();
            var songs = new BlockingCollection<SongInfo>();
            // Each Streams event delivers a collection; every stream is queued so the test can
            // take them one at a time with a timeout.
            client.Streams += s => { foreach (var stream in s) streams.Add(stream); };
            client.Song += songs.Add;

            // Joining room 101 must bring its stream, with the server's URL and name for station
            // 101, then a song with artist and track, and leave the client connected.
            client.ChangeRoom(101);
            StreamInfo first, second;
            SongInfo song;
            Assert.True(streams.TryTake(out first, 10000));
            Assert.Equal(server.StreamUrl(101), first.StreamUrl);
            Assert.Equal("Cobalt Alternative", first.StreamName);
            Assert.True(songs.TryTake(out song, 10000));
            Assert.True(song.HasArtistAndTrack);
            Assert.True(client.IsConnected);

            // After the change, the next stream queued must be room 105's, with no further stream
            // from room 101 ahead of it.
            client.ChangeRoom(105);
            Assert.True(streams.TryTake(out second, 10000));
            Assert.Equal(server.StreamUrl(105), second.StreamUrl);
        }

        [Fact]
        public void ARoomAskedForBeforeTheConnectionHasAnIdIsJoinedOnceItHasOne()
        {
            var streams = new BlockingCollection<StreamInfo>();
            using (var client = new TunaClient(new Uri(server.Root)))
            {
                // Only the first stream of each event is queued.
                client.Streams += s => streams.Add(s.First());
                // Both rooms are asked for at once, before the connection can have an id; only the
                // last one has to end up joined.
                client.ChangeRoom(101);
                client.ChangeRoom(105);

                StreamInfo stream;
                // Streams from room 101 may arrive first and are skipped; the loop ends on room
                // 105's stream, or after fifteen seconds with nothing new.
                while (streams.TryTake(out stream, 15000) && stream.StreamUrl != server.StreamUrl(105))
                {
                }
                // On timeout TryTake leaves stream null, so the null-conditional makes the
                // assertion fail with a message instead of throwing.
                Assert.Equal(server.StreamUrl(105), stream?.StreamUrl);
            }
        }

        [Fact]
        public void ALineThatIsNotAWholeElementIsSkipped()
        {
            // A back channel whose every answer has a broken line between two good ones.
            var listener = new TcpListener(IPAddress.IPv6Any, 0);
            // Port 0 lets the system choose a free port; dual mode lets the IPv6 any-address
            // listener also accept IPv4, so localhost works whichever way it resolves.
            listener.Server.DualMode = true;
            listener.Start();
            // A background thread, so it cannot keep the test process alive.
            new Thread(() =>
            {
                // Every request gets this body: a connection id, a song line cut off inside its
                // attribute, and a complete streams element, each on its own line.
                var body = "<connectionId>c1</connectionId>\n<song artistName=\n<streams><stream streamUrl=\"u\" streamName=\"After\" bitrate=\"128\"/></streams>\n";
                try
                {
                    // Accepts connections one after another, so every request the client makes
                    // gets the same answer, not just the first.
                    while (true)
                        using (var connection = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(connection.GetStream()))
                        using (var writer = new StreamWriter(connection.GetStream()))
                        {
                            // Reads the request headers up to the blank line; a null at end of
                            // stream also stops the loop.
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            // Content-Length uses the character count, which equals the byte count
                            // because the body is ASCII; the writer is disposed first among the
                            // usings, flushing the response before the connection closes.
                            writer.Write("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                        }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();

            var streams = new BlockingCollection<StreamInfo>();
            using (var client = new TunaClient(new Uri("http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/")))
            {
                client.Streams += s => streams.Add(s.First());
                client.ChangeRoom(101);
                StreamInfo stream;
                // The stream named After arrives, so the broken song line did not stop the lines
                // after it from being read.
                Assert.True(streams.TryTake(out stream, 10000));
                Assert.Equal("After", stream.StreamName);
            }
            listener.Stop();
        }

        [Fact]
        public void AClientReconnectsByItselfWhenTheServerForgetsIt()
        {
            var port = FreePort();
            var streams = new BlockingCollection<StreamInfo>();
            // The client is created before any server listens on the port.
            using (var client = new TunaClient(new Uri("http://localhost:" + port + "/")))
            {
                client.Streams += s => streams.Add(s.First());
                StreamInfo stream;
                // This server is disposed once the first stream arrives, and its record of the
                // connection goes with it.
                using (new StationServerProcess(port))
                {
                    client.ChangeRoom(104);
                    Assert.True(streams.TryTake(out stream, 10000));
                }

                // A new server on the same port knows no connections.
                using (new StationServerProcess(port))
                {
                    // No ChangeRoom is called here, so this stream can only come from the client
                    // reconnecting by itself within twenty seconds.
                    Assert.True(streams.TryTake(out stream, 20000));
                    Assert.Equal("Night Pulse", stream.StreamName);
                }
            }
        }

        /// <summary>
        /// Binds port 0 on loopback so the system picks an unused port, reads it, then releases it
        /// for a StationServerProcess to take.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [Collection("StationServer")]
    public class AudioStreamIdRetrieverTests
    {
        private readonly StationServerProcess server;

        public AudioStreamIdRetrieverTests(StationServerFixture fixture)
        {
            server = fixture.Server;
        }

        [Fact]
        public void SettingTheGenreFetchesItsStationIdsAndMoveNextMovesTheIndex()
        {
            // The ordering is checked below against a RandomSequence, which reads its seed and
            // position from the static Settings, so both are set first.
            Settings.Default.RandomSequenceSeed = 7;
            Settings.Default.RandomSequenceIndex = 0;
            var retriever = new AudioStreamIdRetriever();
            var lists = new BlockingCollection<int[]>();
            // Snapshots the ids on each change so a list already queued cannot change afterwards.
            retriever.PropertyChanged += (s, e) => lists.Add(retriever.AudiostreamIds.ToArray());

            retriever.Genre = 178;
            int[] ids;
            Assert.True(lists.TryTake(out ids, 5000));
            // Sorted before comparing, since only membership is checked: genre 178 holds stations
            // 105 and 106.
            Assert.Equal(new[] { 105, 106 }, ids.OrderBy(i => i));
            Assert.True(retriever.IsConnected);

            retriever.MoveNext();
            Assert.True(lists.TryTake(out ids, 5000));
            // The list starts at the genre's station at the new index, modulo its count.
            var index = new RandomSequence(10).Current;
            Assert.Equal(index % 2 == 0 ? 105 : 106, ids[0]);
        }

        [Fact]
        public void AnUnreachableServiceLeavesItDisconnectedAndItRetries()
        {
            var port = BackChannelTests.FreePort();
            // Points the configuration at a port where nothing listens, so the first fetch cannot
            // connect.
            StationServerProcess.PointConfigAt("http://localhost:" + port + "/");
            try
            {
                var retriever = new AudioStreamIdRetriever();
                var lists = new BlockingCollection<int[]>();
                retriever.PropertyChanged += (s, e) => lists.Add(retriever.AudiostreamIds.ToArray());
                retriever.Genre = 10;
                // One second of failed attempts before checking that it reports not connected.
                Thread.Sleep(1000);
                Assert.False(retriever.IsConnected);

                // The genre chosen while the first one is being retried is the one whose list comes.
                retriever.Genre = 178;
                // A server appearing on the port lets the ongoing retries succeed within ten
                // seconds.
                using (new StationServerProcess(port))
                {
                    int[] ids;
                    Assert.True(lists.TryTake(out ids, 10000));
                    Assert.True(retriever.IsConnected);
                    Assert.Equal(new[] { 105, 106 }, ids.OrderBy(i => i));
                }
            }
            finally
            {
                // Restores the fixture server's address for the other tests in the collection,
                // even when an assertion above failed.
                StationServerProcess.PointConfigAt(server.Root);
            }
        }
    }
}
