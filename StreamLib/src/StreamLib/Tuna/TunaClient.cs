/*
 * Keeps a long-polling back channel open to a server for one room and turns its replies into
 * stream-list and song events. The first request goes to the server host prefixed by "id." with
 * the room and a persistent user id; each reply is read line by line as XML, a connectionId
 * element is stored, and the next poll goes to a host prefixed by that id. Failures mark the
 * client disconnected and start over from the handshake after a delay through the scheduler.
 * ChangeRoom begins the channel on its first call and afterwards sends room changes on a separate
 * request with its own retry. Dispose stops the downloader and scheduler, and every callback
 * checks the disposed flag before going on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NLog;
using JalsaRio;
using StreamLib.Scheduling;

namespace StreamLib.Tuna
{
    public class TunaClient : IDisposable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Delay handed to the scheduler before each retry of a handshake or room change.
        /// </summary>
        private const int RETRY_PERIOD = 5000;

        private readonly Uri serverUri;
        private readonly Downloader downloader = new Downloader();
        private readonly SimpleScheduler scheduler = new SimpleScheduler();

        /// <summary>
        /// Set from a connectionId element in a reply, cleared when the channel starts over, and
        /// read by each room-change attempt.
        /// </summary>
        private string connectionId;

        /// <summary>
        /// Read by download callbacks and scheduled retries, which can still arrive after Dispose
        /// has set it.
        /// </summary>
        private volatile bool disposed = false;

        private bool isConnected;
        private int roomId;
        private bool started;

        private bool hasConnected;


        public TunaClient(Uri serverUri)
        {
            this.serverUri = serverUri;
            this.started = false;
            this.hasConnected = false;
        }


        public int CurrentRoom
        {
            get { return this.roomId; }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            // ConnectionStatusChange fires only when the value really changes, so repeated
            // successes or failures raise it once; hasConnected stays true after the first
            // success.
            private set
            {
                if (value != this.isConnected)
                {
                    this.isConnected = value;

                    if (this.isConnected)
                        this.hasConnected = true;
                                        
                    var handler = this.ConnectionStatusChange;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            } 

        }


        public event EventHandler ConnectionStatusChange;

        #region Dispose Stuff.
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        public event Action ConnectFailed;

        /// <summary>
        /// Runs once; later calls return at once, so only one poll loop is ever started.
        /// </summary>
        private void Start(int roomId)
        {
            if (started)
                return;

            started = true;
            this.roomId = roomId;
            StartConnection(null);
        }



        /// <summary>
        /// The first call opens the channel in the given room, and later calls move to another
        /// room.
        /// </summary>
        public void ChangeRoom(int roomId)
        {
            if (disposed)
                throw new ObjectDisposedException("TunaClient");

            if (!started)
            {
                Start(roomId);
            }
            else
            {
                ChangeRoomInternal(roomId);
            }
        }

        /// <summary>
        /// Asking for the current room sends nothing. The field is set before the request, so any
        /// handshake made after this point also joins the new room.
        /// </summary>
        private void ChangeRoomInternal(int roomId)
        {
            if (disposed)
                return;

            if (this.roomId == roomId)
                return;
            this.roomId = roomId;


            var uriBuilder = new UriBuilder(serverUri);
            // Room changes go to the server host prefixed by "send.".
            uriBuilder.Host = String.Format("send.{0}", uriBuilder.Host);
            uriBuilder.Path = "/backpassage/changeroom.ashx";

            Action go = null;

            
#pragma warning disable 168

            // go is declared first so that the lambda can schedule itself again for a retry.
            go = () =>
                {
                    // Each try takes the connection id of that moment, so a retry uses the id that
                    // a reconnect or the first handshake has brought since.
                    uriBuilder.Query = String.Format("connectionId={0}&roomId=" + roomId, this.connectionId);
                    this.downloader.FetchString(uriBuilder.Uri,
                                                (data, exception) =>
                                                    {
                                                        if (exception != null)
                                                        {
                                                            logger.WarnException(
                                                                "ChangeRoomInternal FetchString exception ", exception);
                                                            // A failed change marks the channel disconnected, as
                                                            // a failed poll does.
                                                            IsConnected = false;
                                                            // A change to a room that has since been left is not
                                                            // tried again.
                                                            if (!this.disposed && this.roomId == roomId)
                                                            {
                                                                logger.Info("going again");
                                                                this.scheduler.In(RETRY_PERIOD, go);
                                                                return;
                                                            }
                                                        }
                                                        else
                                                            IsConnected = true;
                                                    });
              

                }

            ;
            go();
        }


        private void StartConnection(string cId)
        {
            if (disposed)
                return;

            var uriBuilder = new UriBuilder(serverUri);
            // Without a connection id this is a fresh handshake carrying the room and user id.
            if (cId == null)
            {
                uriBuilder.Host = String.Format("id.{0}", uriBuilder.Host);
                // The user id is created once and saved, so the server sees the same id across
                // runs.
                string userGuid = Properties.Settings.Default.ClientId;
                if (string.IsNullOrWhiteSpace(userGuid))
                {
                    userGuid = Guid.NewGuid().ToString("N");
                    Properties.Settings.Default.ClientId = userGuid;
                    Properties.Settings.Default.Save();
                }
                uriBuilder.Query = String.Format("roomId={0}&userGuid={1}&clientType=desktop", roomId, userGuid);
                uriBuilder.Path = "/backpassage/backchannel.ashx";
            }
            else
            {
                
                // A follow-up poll is sent to a host prefixed by the connection id itself.
                uriBuilder.Host = String.Format("{0}.{1}", cId, uriBuilder.Host);
                uriBuilder.Query = String.Format("connectionId={0}", cId);
                uriBuilder.Path = "/backpassage/backchannel.ashx";
            }

            var uri = uriBuilder.Uri;


            Action go = null;


#pragma warning disable 168

            go = () =>
                     {
                         this.downloader.FetchString(uri,
                                                     (data, exception) =>
                                                         {
                                                             if (exception != null)
                                                             {
                                                                 IsConnected = false;
                                                                 if (this.disposed)
                                                                     return;
                                                                 logger.WarnException(
                                                                     "Start connection FetchString exception ",
                                                                     exception);
                                                                 // When the failed reply's body says the connection
                                                                 // no longer exists, the handshake restarts
                                                                 // immediately rather than after the delay.
                                                                 if (data != null &&
                                                                     data.Contains(
                                                                         "Exception :Connection does not exist"))
                                                                 {
                                                                     cId = null;
                                                                     this.connectionId = null;
                                                                     StartConnection(null);
                                                                     return;
                                                                 }

                                                                 // Any other failure drops the connection id and
                                                                 // schedules a fresh handshake after RETRY_PERIOD.
                                                                 if (!this.disposed)
                                                                 {
                                                                     logger.Info("Going again");
                                                                     cId = null;
                                                                     this.connectionId = null;
                                                                     this.scheduler.In(RETRY_PERIOD,
                                                                                       () => StartConnection(null));
                                                                 }

                                                                 return;
                                                             }

                                                             // A reply that arrives is taken as proof of
                                                             // connection, even if it later holds an error
                                                             // element.
                                                             IsConnected = true;

                                                             // The response holds one XML element per line.
                                                             using (var responseReader = new StringReader(data))
                                                             {
                                                                 string line;

                                                                 while ((line = responseReader.ReadLine()) != null)
                                                                 {
                                                                     XElement xElement;
                                                                     // A line that is not a whole element is skipped.
                                                                     try { xElement = XElement.Parse(line); }
                                                                     catch (System.Xml.XmlException) { continue; }
                                                                     var elementName = xElement.Name.LocalName;

                                                                     switch (elementName)
                                                                     {
                                                                         case "connectionId":
                                                                             this.connectionId = xElement.Value;
                                                                             // continue reads the next line without passing the
                                                                             // element on.
                                                                             continue;

                                                                         case "error":
                                                                             // An error element drops the rest of the reply and
                                                                             // ends the loop; a new handshake follows after the
                                                                             // delay, so no immediate poll is made.
                                                                             cId = null;
                                                                             this.connectionId = null;
                                                                             this.scheduler.In(RETRY_PERIOD,
                                                                                               () => StartConnection(null));
                                                                             return;

                                                                         default:
                                                                             // Every other element name is handed to
                                                                             // ProcessElement.
                                                                             ProcessElement(xElement);
                                                                             break;
                                                                     }
                                                                 }


                                                                 // After the whole reply has been read, the next poll
                                                                 // starts at once; if no connection id is stored,
                                                                 // this becomes a fresh handshake.
                                                                 StartConnection(this.connectionId);
                                                             }
                                                         });
                     }
                ;
            go();
        }


        public event Action<IEnumerable<StreamInfo>> Streams;
        public event Action<SongInfo> Song;

        /// <summary>
        /// Element names other than streams and song are ignored.
        /// </summary>
        private void ProcessElement(XElement xElement)
        {
            var elementName = xElement.Name.LocalName;
            switch (elementName)
            {
                case "streams":
                    {
                        // The query is deferred, so StreamInfo objects are built only when a
                        // handler enumerates them, and again on each enumeration; a missing
                        // attribute or a bitrate that is not a number throws at that point, inside
                        // the handler.
                        var streams = from e in xElement.Elements("stream")
                                      select new StreamInfo(e.Attribute("streamUrl").Value, e.Attribute("streamName").Value,
                                                            int.Parse(e.Attribute("bitrate").Value));

                        var handler = Streams;
                        if (handler != null)
                            handler(streams);
                        break;
                    }

                case "song":
                    {
                        var artistName = xElement.Attribute("artistName");
                        var trackName = xElement.Attribute("trackName");
                        var imageUrl = xElement.Attribute("imageUrl");
                        var purchaseUrl = xElement.Attribute("purchaseUrl");
                        // When either name attribute is missing, the song is built from the
                        // element's text instead.
                        var song = (artistName != null && trackName != null)
                                       ? new SongInfo(artistName.Value, trackName.Value)
                                       : new SongInfo(xElement.Value);
                        if (imageUrl != null)
                            song.ImageUrl = imageUrl.Value;
                        if (purchaseUrl != null)
                            song.PurchaseUrl = purchaseUrl.Value;

                        var handler = Song;
                        if (handler != null)
                            handler(song);
                        break;
                    }
            }
        }

        /// <summary>
        /// Dispose(false) does nothing, so the downloader and scheduler are released only by an
        /// explicit Dispose.
        /// </summary>
        ~TunaClient()
        {
            Dispose(false);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A second Dispose call does nothing; the flag is set before the downloader and
                // scheduler are disposed, so callbacks that arrive during disposal see it.
                if (!this.disposed)
                {
                    this.disposed = true;

                    this.downloader.Dispose();
                    this.scheduler.Dispose();
                }
            }
        }
    }
}
