// Stand-in for the web service, the back-channel servers and the radio stream servers, all on one
// port of localhost and answered from the data folder. Usage: mono StationServer.exe [port]
// (port 0 picks a free one). The back channel's three host forms (id., send., <connectionId>. before
// localhost) are told apart by the Host header.
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace StationServer
{
    class Program
    {
        static StationData data;
        static BackChannel backChannel;
        static string root;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8780;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            root = "http://localhost:" + port + "/";
            data = new StationData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            backChannel = new BackChannel(data, root);

            var listener = new HttpListener();
            // '*' takes any Host header (id.localhost, send.localhost, ...).
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Ipv6Loopback.Start(port);
            Console.WriteLine("StationServer listening on " + root);
            Console.Out.Flush();

            while (true)
            {
                var context = listener.GetContext();
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.TrimStart('/');
            var query = request.QueryString;
            try
            {
                // '*' listens on every interface; only this machine is served.
                if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address))
                    Answer(response, 403, "Only localhost is served.");
                else if (path.StartsWith("backpassage/"))
                    BackPassage(request.Url.Host, path, query, response);
                else if (path == "StyleSearch/GetStationForStyle")
                    StationsForStyle(int.Parse(query["styleId"]), int.Parse(query["index"]), response);
                else if (path == "StationSearch/GetStationsForName")
                    StationsForName(query["name"] ?? "", response);
                else if (path.StartsWith("stream/") && path.EndsWith(".mp3"))
                    Stream(Station(path.Substring(7, path.Length - 11)), response);
                else if (path == "OnlineRadioPlayer/DesktopPlayerEmail" && request.HttpMethod == "POST")
                    Email(ReadBody(request), response);
                else if (path == "desktopservices/bugs" && request.HttpMethod == "POST")
                    BugReport(ReadBody(request), response);
                else if (path == "" || path == "OnlineRadioPlayer/Intro")
                    Intro(response);
                else if (path.StartsWith("s/"))
                    StationPage(Station(path.Substring(2)), response);
                else if (path.StartsWith("art/") && !path.Contains(".."))
                    Answer(response, 200, "image/png", File.ReadAllBytes(Path.Combine(data.Folder, path.Substring(4))));
                else if (path.StartsWith("buy/"))
                    Shop(path, response);
                else
                    Answer(response, 404, "Not found: " + path);
            }
            catch (FileNotFoundException)
            {
                Answer(response, 404, "Not found: " + path);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException || e is OverflowException)
            {
                Answer(response, 400, "Bad request: " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed " + request.Url + ": " + e);
                try { Answer(response, 500, e.Message); } catch (Exception) { }
            }
        }

        static Station Station(string id)
        {
            var station = data.Find(int.Parse(id));
            if (station == null)
                throw new FileNotFoundException("station " + id);
            return station;
        }

        static void BackPassage(string host, string path, NameValueCollection query, HttpListenerResponse response)
        {
            var label = host.Split('.')[0].ToLowerInvariant();
            string answer;
            if (label == "id" && path == "backpassage/backchannel.ashx")
                answer = backChannel.Open(int.Parse(query["roomId"]));
            else if (label == "send" && path == "backpassage/changeroom.ashx")
                answer = backChannel.ChangeRoom(query["connectionId"], int.Parse(query["roomId"]));
            else if (path == "backpassage/backchannel.ashx")
                answer = backChannel.Poll(label);
            else
            {
                Answer(response, 404, "Not found: " + host + "/" + path);
                return;
            }
            if (answer == null)
                Answer(response, 500, BackChannel.NoConnection);
            else
                Answer(response, 200, answer);
        }

        /// <summary>The genre's station ids, starting with the one at index (modulo their count).</summary>
        static void StationsForStyle(int genre, int index, HttpListenerResponse response)
        {
            var ids = data.Stations.Where(s => s.Genre == genre).Select(s => s.Id).ToList();
            var start = ids.Count == 0 ? 0 : (index % ids.Count + ids.Count) % ids.Count;
            Json(ids.Skip(start).Concat(ids.Take(start)).ToArray(), response);
        }

        static void StationsForName(string name, HttpListenerResponse response)
        {
            Json(data.Stations.Where(s => s.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(s => new { s.Id, s.Name }).ToArray(), response);
        }

        static void Json(object value, HttpListenerResponse response)
        {
            Answer(response, 200, new JavaScriptSerializer().Serialize(value), "application/json");
        }

        /// <summary>The station's MP3 file over and over, two seconds ahead and then at its bit rate.</summary>
        static void Stream(Station station, HttpListenerResponse response)
        {
            response.ContentType = "audio/mpeg";
            response.KeepAlive = false;
            var bytesPerSecond = station.Bitrate * 1000 / 8;
            var clock = Stopwatch.StartNew();
            long sent = 0;
            try
            {
                var output = response.OutputStream;
                while (true)
                {
                    if (sent > bytesPerSecond * (clock.Elapsed.TotalSeconds + 2))
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    var offset = (int)(sent % station.Mp3.Length);
                    var count = Math.Min(4096, station.Mp3.Length - offset);
                    output.Write(station.Mp3, offset, count);
                    sent += count;
                }
            }
            catch (Exception e) when (e is IOException || e is HttpListenerException || e is ObjectDisposedException)
            {
                // The listener went away.
            }
            try { response.Abort(); } catch (Exception) { }
        }

        /// <summary>An empty post gets the templates; a share form "sends" the mail by printing it.</summary>
        static void Email(string body, HttpListenerResponse response)
        {
            if (body.Length == 0)
            {
                Answer(response, 200, new XElement(data.MailTemplates).ToString(), "text/xml");
                return;
            }
            var form = HttpUtility.ParseQueryString(body);
            var type = form["shareType"];
            var template = data.MailTemplates.Elements("template").FirstOrDefault(t => (string)t.Attribute("type") == type);
            var missing = new[] { "senderName", "emailAddress", "shareType" }.Concat(type == "station" ? new[] { "link" } : new string[0])
                .FirstOrDefault(f => string.IsNullOrWhiteSpace(form[f]));
            if (missing != null || template == null)
            {
                Answer(response, 200, missing != null ? "Missing " + missing + "." : "Unknown share type.");
                return;
            }
            Func<string, string> fill = s => s.Replace("{$name$}", form["senderName"]).Replace("{$slink$}", form["link"]);
            Console.WriteLine("Mail to " + form["emailAddress"] + ": " + fill((string)template.Element("subject")) +
                              "\n" + fill((string)template.Element("body")));
            Answer(response, 200, "Email sent.");
        }

        static void BugReport(string body, HttpListenerResponse response)
        {
            var form = HttpUtility.ParseQueryString(body);
            Console.WriteLine("Crash report from " + form["appName"] + " " + form["assemblyVersion"] + ":\n" + form["exceptionData"]);
            Answer(response, 200, "Thank you.");
        }

        static void Intro(HttpListenerResponse response)
        {
            Page(response, "ObmeVik desktop radio",
                data.Stations.Count + " stations in " + data.Genres.Count + " genres: " + string.Join(", ", data.Genres.Values) + ".");
        }

        static void StationPage(Station station, HttpListenerResponse response)
        {
            var song = data.CurrentSong(station);
            string genre;
            data.Genres.TryGetValue(station.Genre, out genre);
            Page(response, station.Name, (genre ?? "Radio") + " at " + station.Bitrate + " kbps. Now playing: " +
                song.Artist + " - " + song.Track + ".");
        }

        static void Shop(string path, HttpListenerResponse response)
        {
            var song = data.Stations.SelectMany(s => s.Songs).FirstOrDefault(s => s.Purchase == path);
            if (song == null)
                Answer(response, 404, "Not found: " + path);
            else
                Page(response, "Buy " + song.Track, song.Track + " by " + song.Artist + " (stand-in shop, nothing is sold).");
        }

        static void Page(HttpListenerResponse response, string title, string description)
        {
            title = WebUtility.HtmlEncode(title);
            description = WebUtility.HtmlEncode(description);
            Answer(response, 200,
                "<!DOCTYPE html>\n<html><head><title>" + title + "</title>\n" +
                "<meta property=\"og:title\" content=\"" + title + "\" />\n" +
                "<meta property=\"og:description\" content=\"" + description + "\" />\n" +
                "</head><body><h1>" + title + "</h1><p>" + description + "</p></body></html>\n", "text/html");
        }

        static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static void Answer(HttpListenerResponse response, int status, string text, string contentType = "text/plain")
        {
            Answer(response, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        static void Answer(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
