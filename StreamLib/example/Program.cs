/*
 * Drives a Tuner from the console through a fixed script. It reads a genre id from the single
 * argument and prints the tuner's station, song, failure and ready events. It then runs five steps
 * with a pause after each, reporting the tuned stream every time. Every step that changes station
 * calls Stop first, and a last Stop with a short wait comes before the tuner is disposed.
 */
using System;
using System.Threading;
using StreamLib.Tuna;

namespace StreamLibExample
{
    /// <summary>
    /// Does the window's part with the real classes: picks a genre, listens, steps to the next
    /// station, stores it as a preset and goes back to it.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int genre;
            // A missing, extra or non-numeric argument ends with exit code 1 before any tuner is
            // created.
            if (args.Length != 1 || !int.TryParse(args[0], out genre))
            {
                Console.Error.WriteLine("usage: StreamLibExample.exe <genre id>");
                return 1;
            }

            using (var tuner = new Tuner(10))
            {
                // Handlers go on before Initialize, which raises Ready itself and may already
                // start tuning.
                tuner.Station += name => Console.WriteLine("  station: " + name);
                tuner.SongChanged += song => Console.WriteLine("  song: " + song.FullTrackName);
                tuner.PlaybackFailed += (s, e) => Console.WriteLine("  playback failed: " + e.Exception.Message);
                tuner.Ready += (s, e) => Console.WriteLine("ready");
                tuner.Initialize();

                Step("genre " + genre, tuner, () => tuner.SetGenre(genre, false));
                Step("next station", tuner, () => { tuner.Stop(); tuner.MoveNext(); });
                Step("store as preset 0", tuner, () => tuner.StoreCurrentAsPreset(0));
                Step("next station", tuner, () => { tuner.Stop(); tuner.MoveNext(); });
                Step("go to preset 0", tuner, () => { tuner.Stop(); tuner.GoPreset(0); });

                tuner.Stop();
                Thread.Sleep(500);
            }
            return 0;
        }

        private static void Step(string name, Tuner tuner, Action action)
        {
            Console.WriteLine(name);
            action();
            // The four-second wait gives the tuner's events time to arrive before its state is
            // printed.
            Thread.Sleep(4000);
            Console.WriteLine("  now: stream {0} ({1}), {2}", tuner.CurrentStreamId, tuner.CurrentStationName,
                tuner.IsPlaying ? "playing" : "not playing");
        }
    }
}
