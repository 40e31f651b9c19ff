/*
 * Unit tests for library parts that need no station server: MP3 header parsing, the FxStream
 * sample path, the fader, the MP3 stream reader, output devices, RandomSequence, presets, the
 * scheduler and AsyncResult. Three helper types stand in for real parts. BytesWaveStream serves
 * fixed bytes and records how it was read; ScalingStream is a minimal FxStream whose Process
 * multiplies samples; StateOnlyWavePlayer records the state an output is put in. Tests that use
 * RandomSequence or Presets write the static Settings first, because those types read their
 * starting values from there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JalsaRio;
using NAudio.Wave;
using StreamLib.Async;
using StreamLib.NAudio;
using StreamLib.Scheduling;
using StreamLib.Tuna;
using Xunit;
using Settings = StreamLib.Properties.Settings;

namespace Tests
{
    /// <summary>
    /// A WaveStream over fixed bytes, standing in for the decoded audio that feeds the effects.
    /// </summary>
    internal class BytesWaveStream : WaveStream
    {
        private readonly WaveFormat format;
        private readonly MemoryStream bytes;

        public BytesWaveStream(WaveFormat format, byte[] data)
        {
            this.format = format;
            bytes = new MemoryStream(data);
        }

        /// <summary>
        /// Counts calls to Read, which lets a test show that a wrapper stopped reading its source.
        /// </summary>
        public int Reads { get; private set; }
        /// <summary>
        /// Starts at int.MaxValue and keeps the smallest count ever requested, including a negative
        /// one, which Read records before answering it with 0 bytes.
        /// </summary>
        public int SmallestCount { get; private set; } = int.MaxValue;
        public override WaveFormat WaveFormat { get { return format; } }
        public override long Length { get { return bytes.Length; } }
        public override long Position { get { return bytes.Position; } set { bytes.Position = value; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            Reads++;
            SmallestCount = Math.Min(SmallestCount, count);
            return count < 0 ? 0 : bytes.Read(buffer, offset, count);
        }

        /// <summary>
        /// new WaveFormat() is NAudio's default 44.1 kHz 16-bit stereo format; each short becomes
        /// its two BitConverter bytes.
        /// </summary>
        public static BytesWaveStream Pcm16(params short[] samples)
        {
            return new BytesWaveStream(new WaveFormat(), samples.SelectMany(BitConverter.GetBytes).ToArray());
        }

        public static BytesWaveStream Float(params float[] samples)
        {
            // Two channels unless a count is given.
            return Float(2, samples);
        }

        public static BytesWaveStream Float(int channels, params float[] samples)
        {
            return new BytesWaveStream(WaveFormat.CreateIeeeFloatWaveFormat(44100, channels),
                samples.SelectMany(BitConverter.GetBytes).ToArray());
        }
    }

    /// <summary>
    /// Scales every sample (halves it unless told otherwise); returns 0 once told to end.
    /// </summary>
    internal class ScalingStream : FxStream
    {
        private readonly float factor;

        public ScalingStream(WaveStream source, float factor = 0.5f) : base(source)
        {
            this.factor = factor;
        }

        public bool End { get; set; }

        protected override int Process(float[] buffer, int position, int sampleCount)
        {
            // Returning 0 without touching the buffer is how a test makes the effect end the
            // stream.
            if (End) return 0;
            // position and sampleCount count left/right pairs, so the loop covers twice as many
            // floats: position 0 with sampleCount 2 scales indexes 0 to 3.
            for (var i = position * 2; i < (position + sampleCount) * 2; i++)
                buffer[i] *= factor;
            return sampleCount;
        }
    }

    /// <summary>
    /// An output device that only keeps the state it is put in.
    /// </summary>
    internal class StateOnlyWavePlayer : IWavePlayer
    {
        public PlaybackState PlaybackState { get; private set; }
        public float Volume { get; set; }
        public event EventHandler PlaybackStopped;
        public void Init(IWaveProvider waveProvider) { }
        public void Play() { PlaybackState = PlaybackState.Playing; }
        public void Pause() { }
        public void Dispose() { }

        public void Stop()
        {
            PlaybackState = PlaybackState.Stopped;
            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Mp3HeaderTests
    {
        [Fact]
        public void ReadsAKnownHeaderAndRejectsABadOne()
        {
            // MPEG-1 Layer III, 128 kbit/s, 44.1 kHz, joint stereo, no padding.
            var header = unchecked((int)0xFFFB9064);
            Assert.True(MP3Header.isValidHeader(header));
            Assert.Equal(44100, MP3Header.getSampleRate(header));
            Assert.Equal(128000, MP3Header.getBitRate(header));
            // 144 × 128000 / 44100 is about 417.96, truncated to 417 because there is no padding.
            Assert.Equal(417, MP3Header.getFrameSize(header));
            Assert.Equal(2, MP3Header.getNumChannels(header));

            // MPEG-2 halves the rate.
            Assert.Equal(22050, MP3Header.getSampleRate(unchecked((int)0xFFF39064)));
            // Bit rate index 15 is not allowed.
            Assert.False(MP3Header.isValidHeader(unchecked((int)0xFFFBF064)));
        }
    }

    public class FxStreamTests
    {
        [Fact]
        public void SixteenBitSamplesAreProcessedAndWrittenAtTheCallersOffset()
        {
            // Four 16-bit samples, halved by the default factor.
            var fx = new ScalingStream(BytesWaveStream.Pcm16(16384, -16384, 8192, 2));
            var buffer = new byte[12];

            // Reads 8 bytes into the buffer starting at index 4, so the first four bytes must stay
            // zero.
            var read = fx.Read(buffer, 4, 8);

            Assert.Equal(8, read);
            Assert.Equal(new byte[4], buffer.Take(4).ToArray());
            // Each sample is halved, for example 16384 becomes 8192 and 2 becomes 1.
            Assert.Equal(new short[] { 8192, -8192, 4096, 1 },
                Enumerable.Range(0, 4).Select(i => BitConverter.ToInt16(buffer, 4 + i * 2)).ToArray());

            // Past full scale the samples clip instead of wrapping round.
            fx = new ScalingStream(BytesWaveStream.Pcm16(30000, -30000), 2f);
            // Doubling gives 60000 and -60000, outside the 16-bit range, so the results must be
            // 32767 and -32768.
            fx.Read(buffer, 0, 4);
            Assert.Equal(new short[] { 32767, -32768 }, new[] { BitConverter.ToInt16(buffer, 0), BitConverter.ToInt16(buffer, 2) });
        }

        [Fact]
        public void FloatSamplesAreProcessedInPlace()
        {
            var fx = new ScalingStream(BytesWaveStream.Float(0.5f, -1f, 0.25f, 1f));
            var buffer = new byte[24];

            // Asks for 16 bytes, the four stereo floats, at byte offset 8, so floats 0 and 1 of
            // the buffer stay zero and floats 2 to 5 hold the halved samples.
            var read = fx.Read(buffer, 8, 16);

            Assert.Equal(16, read);
            Assert.Equal(new[] { 0f, 0f, 0.25f, -0.5f, 0.125f, 0.5f },
                Enumerable.Range(0, 6).Select(i => BitConverter.ToSingle(buffer, i * 4)).ToArray());

            // Mono floats are processed as left/right pairs like mono 16-bit samples.
            fx = new ScalingStream(BytesWaveStream.Float(1, 0.5f, -1f, 0.25f));
            buffer = new byte[40];
            // Three mono floats are 12 bytes, written from byte offset 4; all three are halved,
            // and the float after them stays zero.
            Assert.Equal(12, fx.Read(buffer, 4, 12));
            Assert.Equal(new[] { 0f, 0.25f, -0.5f, 0.125f, 0f },
                Enumerable.Range(0, 5).Select(i => BitConverter.ToSingle(buffer, i * 4)).ToArray());
        }

        [Fact]
        public void DisabledPassesTheSourceThrough()
        {
            // With Enabled false, Process is not applied and the samples keep their values.
            var fx = new ScalingStream(BytesWaveStream.Pcm16(16384, -16384)) { Enabled = false };
            var buffer = new byte[4];

            fx.Read(buffer, 0, 4);

            Assert.Equal(new short[] { 16384, -16384 }, new[] { BitConverter.ToInt16(buffer, 0), BitConverter.ToInt16(buffer, 2) });
        }

        [Fact]
        public void AProcessThatReturnsZeroEndsTheStream()
        {
            var source = BytesWaveStream.Pcm16(1, 2, 3, 4, 5, 6, 7, 8);
            // Process returns 0 on the first call.
            var fx = new ScalingStream(source) { End = true };

            Assert.Equal(0, fx.Read(new byte[4], 0, 4));
            Assert.Equal(0, fx.Read(new byte[4], 0, 4));
            // Only one source read happened: once Process ended the stream, the second Read
            // returned 0 without going back to the source.
            Assert.Equal(1, source.Reads);
        }

        [Fact]
        public void FaderFadesInAndEndsTheStreamAfterFadingOut()
        {
            // 44100 stereo frames of a constant 0.5, one second of audio at 44.1 kHz.
            var fader = new FaderStream(BytesWaveStream.Float(Enumerable.Repeat(0.5f, 2 * 44100).ToArray()));
            var buffer = new byte[8 * 1024];

            Assert.Equal(buffer.Length, fader.Read(buffer, 0, buffer.Length));
            // The first sample is near silence, so the fade-in starts from zero rather than at
            // full level.
            Assert.True(BitConverter.ToSingle(buffer, 0) < 0.01f);

            // Switching the fader off starts the fade-out.
            fader.On = false;
            var reads = 0;
            int read;
            while ((read = fader.Read(buffer, 0, buffer.Length)) > 0)
            {
                reads++;
                // At most nine full reads of 73728 bytes in all may follow, far less than the
                // 344608 bytes still in the source, so the zero must come from the fade-out
                // ending, not from the source running dry.
                Assert.True(reads < 10, "the fade out never ended");
            }
            Assert.Equal(0, read);
        }
    }

    public class Mp3StreamReaderTests
    {
        [Fact]
        public void UndecodableFramesAfterADecodedOneKeepWhatWasDecoded()
        {
            // A silent 128 kbit/s 44.1 kHz frame, five frames of another sample rate, then more silence.
            Func<uint, int, IEnumerable<byte>> frame = (header, size) => BitConverter.GetBytes(header).Reverse().Concat(new byte[size - 4]);
            // The first frame uses the header checked in Mp3HeaderTests, 417 bytes long.
            var bytes = frame(0xFFFB9064, 417)
                .Concat(Enumerable.Range(0, 5).SelectMany(_ => frame(0xFFFB9464, 384)))
                .Concat(Enumerable.Range(0, 40).SelectMany(_ => frame(0xFFFB9064, 417))).ToArray();
            var reader = new Mp3StreamReader(new MemoryStream(bytes));
            var ready = new BlockingCollection<Exception>();
            // The first callback receives an exception or null; null is wrapped as an exception
            // with the message none, so the test can tell a clean start from a reported error. The
            // other two callbacks do nothing.
            reader.Start(e => ready.Add(e ?? new Exception("none")), () => { }, () => { });

            Exception error;
            Assert.True(ready.TryTake(out error, 10000));
            Assert.Equal("none", error.Message);
            // A request for two frames' worth returns 1152 × 4 bytes, so the first frame's decoded
            // audio is kept and available to read.
            Assert.Equal(1152 * 4, reader.Read(new byte[1152 * 8], 0, 1152 * 8));
        }
    }

    public class OutputTests
    {
        [Fact]
        public void DisposingTheConstantOutputLeavesTheDeviceStopped()
        {
            var device = new StateOnlyWavePlayer();
            // Disposed without Play ever being called; the device must still end up stopped.
            new ConstantOut(device, WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)).Dispose();
            Assert.Equal(PlaybackState.Stopped, device.PlaybackState);
        }

        [Fact]
        public void ADummyOutputPlayedAgainAfterAStopNeverAsksForANegativeCount()
        {
            // At the default format this is 176400 bytes per second, so the 352800 bytes last two
            // seconds, longer than the 1.1 seconds of play.
            var source = BytesWaveStream.Pcm16(new short[44100 * 4]);
            var output = new DummyAudioOut();
            output.Init(source);
            output.Play();
            Thread.Sleep(700);
            output.Stop();
            // Playing again after a Stop is the case under test; any negative count requested
            // would show up in SmallestCount.
            output.Play();
            Thread.Sleep(400);
            output.Stop();
            Assert.InRange(source.SmallestCount, 0, int.MaxValue);
        }
    }

    public class RandomSequenceTests
    {
        [Fact]
        public void WrapsBothWaysAndTheSameSeedGivesTheSameOrder()
        {
            // RandomSequence takes its seed and starting index from Settings.
            Settings.Default.RandomSequenceSeed = 42;
            Settings.Default.RandomSequenceIndex = 0;
            var first = new RandomSequence(10);
            // Records Current and then steps, ten times, giving one full pass.
            var order = Enumerable.Range(0, 10).Select(_ => { var c = first.Current; first.MoveNext(); return c; }).ToList();

            // The ten values are a permutation of 0 to 9.
            Assert.Equal(Enumerable.Range(0, 10), order.OrderBy(i => i));
            // After ten steps it is back at the start; one step back wraps to the end.
            Assert.Equal(order[0], first.Current);
            first.MovePrevious();
            Assert.Equal(order[9], first.Current);
            // Stepping writes the index back to Settings, here 9 after wrapping.
            Assert.Equal(9, Settings.Default.RandomSequenceIndex);

            // With the same seed, resetting only the index must reproduce the order.
            Settings.Default.RandomSequenceIndex = 0;
            var second = new RandomSequence(10);
            Assert.Equal(order, Enumerable.Range(0, 10).Select(_ => { var c = second.Current; second.MoveNext(); return c; }));
        }
    }

    public class PresetsTests
    {
        [Fact]
        public void AStoredListIsPaddedOrCutToTheCountAndEditsAreSaved()
        {
            var stored = new[]
            {
                new PresetInfo { StreamId = 1, StreamName = "One", GenreId = 10 },
                new PresetInfo { StreamId = 2, StreamName = "Two", GenreId = 96 },
                new PresetInfo { StreamId = 3, StreamName = "Three", GenreId = 178 }
            };
            // Presets reads its stored list from Settings.
            Settings.Default.Presets = SerializationHelper.Serialize(stored);

            // Asking for five slots pads the three stored presets with nulls.
            var padded = new Presets(5).Values;
            Assert.Equal(5, padded.Count);
            Assert.Equal(new[] { 1, 2, 3 }, padded.Take(3).Select(p => p.StreamId));
            Assert.Null(padded[4]);
            // Asking for two cuts the list to two entries.
            Assert.Equal(2, new Presets(2).Values.Count);

            // Changing a property of a returned preset is enough to rewrite Settings.Presets.
            padded[1].StreamName = "Renamed";
            Assert.Contains("Renamed", Settings.Default.Presets);
        }
    }

    public class SchedulerTests
    {
        [Fact]
        public void FiresOnceAndACancelledTokenNeverFires()
        {
            var scheduler = new SimpleScheduler();
            int fired = 0, cancelled = 0;
            // In takes a delay in milliseconds and returns a disposable token; the counters use
            // Interlocked because the actions may run on another thread.
            scheduler.In(20, () => Interlocked.Increment(ref fired));
            // Disposed straight away, well before its 100 ms delay.
            scheduler.In(100, () => Interlocked.Increment(ref cancelled)).Dispose();

            // Long enough for both delays to pass several times over.
            Thread.Sleep(400);

            Assert.Equal(1, fired);
            Assert.Equal(0, cancelled);
        }
    }

    public class AsyncResultTests
    {
        [Fact]
        public void EndInvokeWaitsAndRethrowsTheStoredException()
        {
            var result = new AsyncResult<int>();
            var failure = new InvalidOperationException("read failed");
            // Completes from a pool thread after 50 ms, storing the exception instead of a value.
            ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(50); result.SetAsCompleted(failure, false); });

            // EndInvoke must block until then and rethrow the very same exception object.
            Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => result.EndInvoke()));
        }
    }
}
