using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the stand-in server (stubs/StationServer) as a child process and points this test
    /// assembly's webRoot and tunaServers at it.
    /// </summary>
    public sealed class StationServerProcess : IDisposable
    {
        private readonly Process process;

        public StationServerProcess(int port = 0)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(StationServerProcess).Assembly.Location), "StationServer.exe");
            var onMono = Type.GetType("Mono.Runtime") != null;
            process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, (onMono ? "\"" + exe + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening on "))
            {
            }
            if (line == null)
                throw new InvalidOperationException("StationServer did not start");
            Root = line.Substring(line.IndexOf("http://", StringComparison.Ordinal));
            Port = new Uri(Root).Port;
            // The server keeps printing (mail, crash reports); its output is drained so it never blocks.
            new System.Threading.Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        public string Root { get; private set; }
        public int Port { get; private set; }

        public string StreamUrl(int stationId)
        {
            return Root + "stream/" + stationId + ".mp3";
        }

        /// <summary>
        /// Points webRoot and tunaServers at the given root. The tests run in the test host's own
        /// application domain (xunit.runner.json), so that the entry assembly is there as in the
        /// program; its configuration is the host's, which is changed in memory only, through
        /// Mono's client configuration system.
        /// </summary>
        public static void PointConfigAt(string root)
        {
            ConfigurationManager.GetSection("appSettings");
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var config = (Configuration)system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
            foreach (var key in new[] { "webRoot", "tunaServers" })
            {
                config.AppSettings.Settings.Remove(key);
                config.AppSettings.Settings.Add(key, root);
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>
    /// One server for the tests that share it, with the configuration pointed at it.
    /// </summary>
    public sealed class StationServerFixture : IDisposable
    {
        public StationServerFixture()
        {
            Server = new StationServerProcess();
            StationServerProcess.PointConfigAt(Server.Root);
        }

        public StationServerProcess Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("StationServer")]
    public class StationServerCollection : ICollectionFixture<StationServerFixture>
    {
    }

    /// <summary>
    /// Reads what the device stand-in wrote to its NAUDIO_STANDIN_WAV file.
    /// </summary>
    public static class SpeakerWav
    {
        /// <summary>
        /// Gives a fresh file name and makes the devices created after this call write there.
        /// </summary>
        public static string Listen()
        {
            var path = Path.Combine(Path.GetTempPath(), "speaker-" + Guid.NewGuid().ToString("N") + ".wav");
            Environment.SetEnvironmentVariable("NAUDIO_STANDIN_WAV", path);
            return path;
        }

        /// <summary>
        /// The left channel of a 32-bit float or 16-bit PCM WAV, as floats.
        /// </summary>
        public static float[] LeftChannel(string path)
        {
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            var channels = BitConverter.ToInt16(bytes, 22);
            var bits = BitConverter.ToInt16(bytes, 34);
            var pos = 12;
            while (System.Text.Encoding.ASCII.GetString(bytes, pos, 4) != "data")
                pos += 8 + BitConverter.ToInt32(bytes, pos + 4);
            var start = pos + 8;
            var frame = channels * bits / 8;
            var frames = (bytes.Length - start) / frame;
            return Enumerable.Range(0, frames).Select(i => bits == 32
                ? BitConverter.ToSingle(bytes, start + i * frame)
                : BitConverter.ToInt16(bytes, start + i * frame) / 32768f).ToArray();
        }

        /// <summary>
        /// The tone's frequency at 44.1 kHz: swings from below -0.05 to above 0.05, counted in the
        /// tenths of a second that are loud throughout.
        /// </summary>
        public static double LoudFrequency(float[] samples)
        {
            int swings = 0, loudBlocks = 0;
            for (var start = 0; start + 4410 <= samples.Length; start += 4410)
            {
                if (samples.Skip(start).Take(4410).Average(x => Math.Abs(x)) < 0.2)
                    continue;
                loudBlocks++;
                var low = false;
                for (var i = start; i < start + 4410; i++)
                {
                    if (samples[i] < -0.05f)
                        low = true;
                    else if (samples[i] > 0.05f && low)
                    {
                        low = false;
                        swings++;
                    }
                }
            }
            return loudBlocks == 0 ? 0 : swings / (loudBlocks * 0.1);
        }
    }
}
