/*
 * Runs the sharing window, which has three panels: Twitter, Facebook and mail. Each panel can
 * share the player, the current station or, on Twitter only, the current track. Two fields hold
 * the state all handlers share: panelState records the panel on screen, and buttonState records
 * the share choice. Each Show*Panel method first calls SyncState, which disables choices the tuner
 * cannot yet support and may reset buttonState. It then fills in that panel's content. Mail
 * templates are fetched in the background when the dialog is built. Closing the window only hides
 * it, so the same instance is reused and refreshed each time it is shown again.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using StreamLib.Scheduling;
using StreamLib.Tuna;
using TunaDesktop.Controls.MarqueeSearch.SubControls;
using TunaDesktop.Controls;
using System.Configuration;

namespace TunaDesktop
{
    /// <summary>
    /// Interaction logic for ShareDialog.xaml
    /// </summary>
    public partial class ShareDialog
    {
        /// <summary>
        /// The tweet length cap, passed to TwitterHelper and enforced by OnTwitterMessageChanged.
        /// The character counter turns red once the text reaches this length.
        /// </summary>
        const int MAX_CHARACTERS = 140;
        /// <summary>
        /// Opacity given to share buttons that SyncState disables; enabled buttons get 1.0.
        /// </summary>
        const double DISABLED_OPACITY = 0.4;

        /// <summary>
        /// Supplies the station name, stream id and song that decide which share choices are
        /// enabled and which links are built.
        /// </summary>
        Tuner tuner;

        TwitterHelper twitterHelper;

        /// <summary>
        /// Which panel is on screen. The mouse-leave handlers read it to keep that panel's hover
        /// animation running, and the template callback reads it to refresh an open mail panel.
        /// </summary>
        PanelState panelState;
        /// <summary>
        /// The share choice is kept across panel switches. Panels that cannot show the current
        /// choice reset it: Facebook and mail turn Track into Player, and SyncState turns anything
        /// into Player while no station name is known.
        /// </summary>
        ButtonState buttonState;

        enum PanelState
        {
            Twitter,
            Facebook,
            Mail
        }

        enum ButtonState
        {
            Player,
            Station,
            Track
        }

        /// <summary>
        /// These stay null until the asynchronous template request succeeds and parses;
        /// UpdateMailMessage treats null as the feature being unavailable.
        /// </summary>
        MailTemplate playerMailTemplate;
        MailTemplate stationMailTemplate;

        /// <summary>
        /// Read from the AppSettings key "webRoot". Paths such as "s/" are appended to it directly,
        /// so it must end with its own separator.
        /// </summary>
        string webRoot;

        /// <summary>
        /// Hover storyboards for the three panel buttons. Each is started as controllable so the
        /// matching mouse-leave handler can stop it.
        /// </summary>
        Storyboard twitterSb;
        Storyboard facebookSb;
        Storyboard mailSb;

        /// <summary>
        /// Spinner storyboards come from the TunaSpinner element's resources. They are started
        /// while a Facebook preview loads and removed once the hide animation completes.
        /// </summary>
        Storyboard tunaSpinnerSb;
        Storyboard tunaAppearSb;
        Storyboard tunaHideSb;

        /// <summary>
        /// Wiring order matters: the completion handler is attached before the upload starts, and
        /// webRoot is read before the request URL is built from it.
        /// </summary>
        public ShareDialog(Tuner tuner)
        {
            InitializeComponent();

            var webClient = new WebClient();

            // The mail templates arrive asynchronously. Until both parse, the templates stay null
            // and UpdateMailMessage disables the mail panel; an open mail panel is refreshed when
            // they arrive. The client is disposed here because this callback is the last use of it.
            webClient.UploadStringCompleted += (s, e) =>
                                                   {
                                                       if (e.Error == null)
                                                       {
                                                           var result = e.Result;
                                                           try
                                                           {
                                                               var xml = XDocument.Parse(result);
                                                               playerMailTemplate = MailTemplate.Create(xml, "player");
                                                               stationMailTemplate = MailTemplate.Create(xml, "station");
                                                           }
                                                           catch (Exception)
                                                           {
                                                               AlertWindow.Alert("Error: Could not parse email templates");
                                                           }
                                                           if (panelState == PanelState.Mail) UpdateMailMessage();
                                                       }
                                                       else
                                                       {
                                                           AlertWindow.Alert("Error: Could not connect to ObmeVik");
                                                       }
                                                       webClient.Dispose();
                                                   };

            // Read here, before the request below, because that request's URL and every later
            // share link are built from this value.
            webRoot = ConfigurationManager.AppSettings["webRoot"];
            webClient.UploadStringAsync(new Uri(webRoot + "OnlineRadioPlayer/DesktopPlayerEmail"), "POST",
                String.Empty);


            this.tuner = tuner;
            twitterHelper = new TwitterHelper(tuner, MAX_CHARACTERS);

            // Opens on the Twitter panel with the default Player choice. The buttonState
            // assignment after it keeps that default, because Player is the enum's first value.
            ShowTwitterPanel(null, null);
            buttonState = ButtonState.Player;

            // Because closing only collapses the window, showing it again re-runs the current
            // panel's Show method. This refreshes messages and enabled states from the tuner's
            // latest station and song.
            IsVisibleChanged += (s, e) =>
                                {
                                    if (!IsVisible) return;

                                    switch (panelState)
                                    {
                                        case PanelState.Twitter:
                                            ShowTwitterPanel(null, null);
                                            break;
                                        case PanelState.Facebook:
                                            ShowFacebookPanel(null, null);
                                            break;
                                        case PanelState.Mail:
                                            ShowMailPanel(null, null);
                                            break;
                                    }
                                };

            // TryFindResource yields null if a key is missing; the hover handlers use these fields
            // without checking for that.
            twitterSb = TryFindResource("MouseEnterTwitterSb") as Storyboard;
            facebookSb = TryFindResource("MouseEnterFacebookSb") as Storyboard;
            mailSb = TryFindResource("MouseEnterMailSb") as Storyboard;

            tunaSpinnerSb = TunaSpinner.TryFindResource("TunaSpinnerSb") as Storyboard;
            tunaAppearSb = TunaSpinner.TryFindResource("TunaAppearSb") as Storyboard;
            tunaHideSb = TunaSpinner.TryFindResource("TunaHideSb") as Storyboard;

            // The spinner starts hidden and becomes visible only while ScrapeMetaAsFacebookCrawler
            // waits for a result.
            TunaSpinner.Visibility = Visibility.Hidden;
            // When the hide animation ends, the spinner is hidden and all three storyboards are
            // removed from it, so the next scrape starts them fresh.
            tunaHideSb.Completed += (_, __) =>
            {
                TunaSpinner.Visibility = Visibility.Hidden;
                tunaSpinnerSb.Remove(TunaSpinner);
                tunaAppearSb.Remove(TunaSpinner);
                tunaHideSb.Remove(TunaSpinner);
            };
        }

        /// <summary>
        /// Used only to put the mail send button back after a successful send.
        /// </summary>
        SimpleScheduler scheduler = new SimpleScheduler();

        /// <summary>
        /// Cancelling the close and collapsing instead keeps this instance alive, so the
        /// constructor's fetched templates and wiring are reused.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            e.Cancel = true;
        }

        /// <summary>
        /// Hides the window the same way OnClosing does, without going through the close path.
        /// </summary>
        private void CloseSharingHandler(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Mouse-event adapter for the public ShowTwitterPanel. The constructor and the visibility
        /// handler call it with nulls.
        /// </summary>
        private void ShowTwitterPanel(object sender, MouseButtonEventArgs e)
        {
            ShowTwitterPanel();
        }

        public void ShowTwitterPanel()
        {
            // The visual state is named after the panel; the XAML must define states "Twitter",
            // "Facebook" and "Mail".
            VisualStateManager.GoToElementState(LayoutRoot, "Twitter", true);

            panelState = PanelState.Twitter;
            // SyncState runs before the switch below so a forced reset to Player is applied before
            // the message is chosen. For example, with no station name, a Station choice becomes
            // Player and the player message is shown.
            SyncState("twitter");

            switch (buttonState)
            {
                case ButtonState.Player:
                    TwitterMessageBox.Text = twitterHelper.PlayerMessage();
                    TwitterSharePlayerButton.IsChecked = true;
                    break;
                case ButtonState.Station:
                    TwitterMessageBox.Text = twitterHelper.StationMessage();
                    TwitterShareStationButton.IsChecked = true;
                    break;
                case ButtonState.Track:
                    TwitterMessageBox.Text = twitterHelper.TrackMessage();
                    TwitterShareTrackButton.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Enables or disables the station button of the given panel, and on Twitter also the track
        /// button. A missing or empty station name counts as still loading. In that case the
        /// station button is dimmed and the share choice is forced back to Player. An unknown panel
        /// name changes nothing.
        /// </summary>
        void SyncState(string panel)
        {
            // Starts as loading so that a null tuner behaves like a stream that has not started.
            var isStreamLoading = true;

            if (tuner != null)
            {
                isStreamLoading = String.IsNullOrEmpty(tuner.CurrentStationName);
            }

            switch (panel)
            {
                case "twitter":
                    if (isStreamLoading)
                        buttonState = ButtonState.Player;

                    if (isStreamLoading)
                    {
                        TwitterShareStationButton.IsEnabled = false;
                        TwitterShareStationButton.Opacity = DISABLED_OPACITY;
                    }
                    else
                    {
                        TwitterShareStationButton.IsEnabled = true;
                        TwitterShareStationButton.Opacity = 1.0;
                    }

                    // The track choice needs a tuner, a song and a non-empty full track name; any
                    // one missing dims the button.
                    var trackEnabled = tuner != null && tuner.Song != null && !String.IsNullOrEmpty(tuner.Song.FullTrackName);
                    TwitterShareTrackButton.IsEnabled = trackEnabled;
                    TwitterShareTrackButton.Opacity = trackEnabled ? 1.0 : DISABLED_OPACITY;

                    break;

                case "facebook":
                    if (isStreamLoading)
                        buttonState = ButtonState.Player;

                    if (isStreamLoading)
                    {
                        FacebookShareStationButton.IsEnabled = false;
                        FacebookShareStationButton.Opacity = DISABLED_OPACITY;
                    }
                    else
                    {
                        FacebookShareStationButton.IsEnabled = true;
                        FacebookShareStationButton.Opacity = 1.0;
                    }

                    break;

                case "mail":
                    if (isStreamLoading)
                        buttonState = ButtonState.Player;

                    if (isStreamLoading)
                    {
                        MailShareStationButton.IsEnabled = false;
                        MailShareStationButton.Opacity = DISABLED_OPACITY;
                    }
                    else
                    {
                        MailShareStationButton.IsEnabled = true;
                        MailShareStationButton.Opacity = 1.0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each Twitter choice handler replaces whatever the user typed with a fresh helper message
        /// and records the choice for later panel switches.
        /// </summary>
        private void OnTweetPlayer(object sender, RoutedEventArgs e)
        {
            TwitterMessageBox.Text = twitterHelper.PlayerMessage();
            buttonState = ButtonState.Player;
        }

        private void OnTweetStation(object sender, RoutedEventArgs e)
        {
            TwitterMessageBox.Text = twitterHelper.StationMessage();
            buttonState = ButtonState.Station;
        }

        private void OnTweetTrack(object sender, RoutedEventArgs e)
        {
            TwitterMessageBox.Text = twitterHelper.TrackMessage();
            buttonState = ButtonState.Track;
        }

        /// <summary>
        /// Caps the tweet at MAX_CHARACTERS by deleting the excess just before the caret, which
        /// is normally the text just typed. For example, typing a 141st character with the caret at
        /// 141 gives index 140, so the character at position 140 is removed and the caret stays at
        /// 140.
        /// </summary>
        private void OnTwitterMessageChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The caret position is read before anything changes, because the trimming below is
            // measured back from it.
            var index = TwitterMessageBox.SelectionStart;
            var text = TwitterMessageBox.Text;

            var length = text.Length;
            if (length > MAX_CHARACTERS)
            {
                // Moves back from the caret by the excess and cuts exactly that much. For example,
                // pasting 5 characters at the start of a 138-character tweet leaves the caret at 5
                // and the length at 143. The index becomes 2, and characters 2 to 4, the last
                // three pasted, are removed.
                index -= length - MAX_CHARACTERS;
                text = text.Remove(index, length - MAX_CHARACTERS);
            }

            // The text is written back even when nothing was trimmed; the caret is restored right
            // after because replacing Text moves it.
            TwitterMessageBox.Text = text;
            TwitterMessageBox.SelectionStart = (index > length) ? MAX_CHARACTERS : index;
            
            NumChars.Text = text.Length.ToString();
            // Colour is based on the length before trimming, so text at or over the cap shows red.
            NumChars.Foreground = length >= MAX_CHARACTERS ? Brushes.Red : Brushes.DarkGray;
        }

        private void OnSendTweet(object sender, RoutedEventArgs e)
        {
            // Only the message text is escaped and sent as the share query; the web page handles
            // the rest, and Process.Start opens it in the default browser.
            var url = new Uri("http://twitter.com/share?text=" + Uri.EscapeDataString(TwitterMessageBox.Text));
            Process.Start(url.ToString());
        }

        public void OnMouseEnterTwitter(object sender, RoutedEventArgs e)
        {
            // Started as controllable with this window as the scope, which the Stop call in the
            // leave handler relies on.
            twitterSb.Begin(this, true);
        }

        public void OnMouseLeaveTwitter(object sender, RoutedEventArgs e)
        {
            // The animation keeps running on the active panel's button so it stays highlighted.
            if (panelState != PanelState.Twitter)
                twitterSb.Stop(this);
        }

        private void ShowFacebookPanel(object sender, MouseButtonEventArgs e)
        {
            ShowFacebookPanel();
        }

        public void ShowFacebookPanel()
        {
            // Facebook has no Track choice, so only the Player and Station buttons are touched
            // here.
            VisualStateManager.GoToElementState(LayoutRoot, "Facebook", true);
            
            panelState = PanelState.Facebook;
            SyncState("facebook");

            // Only Player and Station have Facebook equivalents; Track falls back to Player.
            switch (buttonState)
            {
                case ButtonState.Player:
                default:
                    buttonState = ButtonState.Player;
                    FacebookSharePlayerButton.IsChecked = true;
                    ScrapeMetaAsFacebookCrawler(new Uri(webRoot + "OnlineRadioPlayer/Intro"));
                    break;
                case ButtonState.Station:
                    FacebookShareStationButton.IsChecked = true;
                    ScrapeMetaAsFacebookCrawler(new Uri(webRoot + "s/" + tuner.CurrentStreamId));
                    break;
            }
        }

        /// <summary>
        /// Shows and starts the spinner, clears the preview and starts a scrape of the given page.
        /// A new scraper and handler are created on each call. When its Scraped event fires, that
        /// scraper's Meta text becomes the preview and the hide storyboard starts. The hide
        /// storyboard's Completed handler, set in the constructor, then hides the spinner.
        /// </summary>
        void ScrapeMetaAsFacebookCrawler(Uri uri)
        {
            TunaSpinner.Visibility = Visibility.Visible;
            tunaSpinnerSb.Begin(TunaSpinner, true);
            tunaAppearSb.Begin(TunaSpinner, true);

            FacebookPreviewBox.Text = "";
            var scraper = new FacebookMetaScraper(uri);

            // The handler captures this call's scraper, so it shows the Meta text from the scrape
            // it started.
            scraper.Scraped += (_, __) =>
            {
                FacebookPreviewBox.Text = scraper.Meta;
                tunaHideSb.Begin(TunaSpinner, true);
            };

            scraper.Scrape();
        }

        private void OnFacebookPlayer(object sender, RoutedEventArgs e)
        {
            buttonState = ButtonState.Player;
            ScrapeMetaAsFacebookCrawler(new Uri(webRoot + "OnlineRadioPlayer/Intro"));
        }

        private void OnFacebookStation(object sender, RoutedEventArgs e)
        {
            buttonState = ButtonState.Station;
            ScrapeMetaAsFacebookCrawler(new Uri(webRoot + "s/" + tuner.CurrentStreamId));
        }

        private void OnSendFacebook(object sender, RoutedEventArgs e)
        {
            // Builds the same page URL the preview was scraped from. The whole URL is escaped
            // because it travels as the sharer's u parameter.
            var url = webRoot;
            switch (buttonState)
            {
                case ButtonState.Player:
                    url += "OnlineRadioPlayer/Intro";
                    break;
                case ButtonState.Station:
                    url += "s/" + tuner.CurrentStreamId;
                    break;
            }

            var facebookUri = new Uri("http://facebook.com/sharer.php?u=" + Uri.EscapeDataString(url));
            Process.Start(facebookUri.ToString());
        }

        public void OnMouseEnterFacebook(object sender, RoutedEventArgs e)
        {
            facebookSb.Begin(this, true);
        }

        public void OnMouseLeaveFacebook(object sender, RoutedEventArgs e)
        {
            if (panelState != PanelState.Facebook)
                facebookSb.Stop(this);
        }

        private void ShowMailPanel(object sender, MouseButtonEventArgs e)
        {
            ShowMailPanel();
        }

        public void ShowMailPanel()
        {
            // Unlike the other panels, state and button sync happen before the visual state
            // change, and the message is built last, once buttonState is settled.
            panelState = PanelState.Mail;
            SyncState("mail");

            switch (buttonState)
            {
                case ButtonState.Player:
                    MailSharePlayerButton.IsChecked = true;
                    break;
                case ButtonState.Station:
                    MailShareStationButton.IsChecked = true;
                    break;
                default:
                    MailSharePlayerButton.IsChecked = true;
                    buttonState = ButtonState.Player;
                    break;
            }

            // UpdateMailMessage runs after buttonState has been normalised to Player or Station,
            // since it throws for any other value.
            VisualStateManager.GoToElementState(LayoutRoot, "Mail", true);
            UpdateMailMessage();
        }

        private void OnMailNameFieldChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateMailMessage();
        }

        /// <summary>
        /// Builds the preview from the template for the current choice. The template's subject has
        /// {$name$} replaced and is shown bold on its own line. The body has {$name$} and {$slink$}
        /// replaced and follows it as plain text. Callers include the template callback, both mail
        /// choice handlers and each keystroke in the name field.
        /// </summary>
        private void UpdateMailMessage()
        {
            MailTemplate template;
            switch (buttonState)
            {
                case ButtonState.Player:
                    template = playerMailTemplate;
                    break;

                case ButtonState.Station:
                    template = stationMailTemplate;
                    break;

                // Track reaches here only if buttonState was not normalised first; ShowMailPanel
                // does that before calling this method.
                default:
                    throw new Exception();
            }

            // While a template is missing, the mail controls are disabled, and re-enabled once it
            // is there. Checking IsEnabled means the alert appears only the first time, not on
            // every keystroke in the name field.
            if(template == null)
            {
                if (MailControls.IsEnabled)
                {
                    MailControls.IsEnabled = false;
                    MailSendButton.Opacity = 0.30;
                    MailButtons.Opacity = 0.30;
                    AlertWindow.Alert("No templates available. This feature is disabled.");
                }
                return;
            }
            MailControls.IsEnabled = true;
            MailSendButton.Opacity = 1.0;
            MailButtons.Opacity = 1.0;

            // Station links take the form webRoot + "s/" + stream id, as in the Facebook and send
            // code.
            var stationUrl = webRoot + "s/" + tuner.CurrentStreamId;
            var yourName = YourNameField.Text;

            // The subject gets only the name placeholder; the "\r\n" added next keeps the body on
            // a separate line from the bold subject.
            var subject = template.Subject.Replace("{$name$}", yourName);
            subject = subject.RemoveDoubleSpaces() + "\r\n";
            var boldPart = new Bold(new Run(subject));

            var body = template.Body.
                Replace("{$name$}", yourName).
                Replace("{$slink$}", stationUrl);
            body = body.RemoveDoubleSpaces().RemoveDoubleLineBreaks();

            var textPart = new Run(body);

            // Replacing all inlines at once means each refresh shows exactly one subject and one
            // body, never an accumulation.
            Inline[] inlines = { boldPart, textPart };

            MailMessageBox.Inlines.Clear();
            MailMessageBox.Inlines.AddRange(inlines);

        }

        private void OnMailPlayer(object sender, RoutedEventArgs e)
        {
            buttonState = ButtonState.Player;
            UpdateMailMessage();
        }

        private void OnMailStation(object sender, RoutedEventArgs e)
        {
            buttonState = ButtonState.Station;
            UpdateMailMessage();
        }

        public void OnMouseEnterMail(object sender, RoutedEventArgs e)
        {
            mailSb.Begin(this, true);
        }

        public void OnMouseLeaveMail(object sender, RoutedEventArgs e)
        {
            if (panelState != PanelState.Mail)
                mailSb.Stop(this);
        }

        /// <summary>
        /// Checks the fields, then posts the sender name, email, share type and, for stations, the
        /// link to the same endpoint that serves the templates. The button label shows progress,
        /// and the outcome is reported through alerts.
        /// </summary>
        private void OnSendMail(object s, RoutedEventArgs e)
        {
            const string senderName = "senderName";
            const string emailAddress = "emailAddress";
            const string shareType = "shareType";
            const string link = "link";

            var stationUrl = webRoot + "s/" + tuner.CurrentStreamId;
            var yourName = YourNameField.Text;
            var yourEmail = EmailField.Text;

            // The email is checked before the name, so with both invalid only the email alert
            // appears; either failure returns before any request is made.
            if (!EmailValidator.IsValidAddress(yourEmail))
            {
                AlertWindow.Alert("Please enter a valid email address");
                return;
            }
            if (String.IsNullOrWhiteSpace(yourName))
            {
                AlertWindow.Alert("Please enter your name");
                return;
            }

            // Set only after validation passes. Every completion path below sets the label back to
            // "Sent!" or "Send!".
            MailSendButton.Content = "Sending";

            // Form field names are the constants above; the player share sends no link, and the
            // station share adds one.
            var postNameValues = new NameValueCollection { { senderName, yourName }, { emailAddress, yourEmail } };
          
            switch (buttonState)
            {
                case ButtonState.Player:
                    postNameValues.Add(shareType, "player");
                    break;

                case ButtonState.Station:
                    postNameValues.Add(shareType, "station");
                    postNameValues.Add(link, stationUrl);
                    break;

                default:
                    throw new Exception("Bad button state");
            }

            var webClient = new WebClient();
            // The reply body is decoded as UTF-8, and a transport error is replaced by its
            // message. Both end up in sendStatus, so one comparison decides the outcome.
            webClient.UploadValuesCompleted += (s1, e1) =>
                                                   {
                                                       var sendStatus = e1.Error == null
                                                                            ? Encoding.UTF8.GetString(e1.Result)
                                                                            : e1.Error.Message;
                                                       // Success is recognised only by an exact reply of
                                                       // "Email sent."; any other reply text, including an
                                                       // error message, is shown to the user as a send
                                                       // error.
                                                       if (sendStatus == "Email sent.")
                                                       {
                                                           Dispatcher.InvokeOrExecute(() =>
                                                                                          {
                                                                                              MailSendButton.Content =
                                                                                                  "Sent!";
                                                                                              MailSendButton.IsEnabled =
                                                                                                  false;
                                                                                              // After a success, the button stays disabled as
                                                                                              // "Sent!" and is re-enabled as "Send!" once the
                                                                                              // scheduler fires 1500 later, which blocks immediate
                                                                                              // resends.
                                                                                              scheduler.In(1500,
                                                                                                           () => Dispatcher
                                                                                                                     .InvokeOrExecute
                                                                                                                     (() =>
                                                                                                                          {
                                                                                                                              MailSendButton
                                                                                                                                  .Content
                                                                                                                                  =
                                                                                                                                  "Send!";
                                                                                                                              MailSendButton
                                                                                                                                  .IsEnabled
                                                                                                                                  =
                                                                                                                                  true;
                                                                                                                          }));
                                                                                              AlertWindow.Alert(
                                                                                                  "Message sent!");
                                                                                          });
                                                       }
                                                       else
                                                       {
                                                           // On failure, the button is re-enabled at once so
                                                           // the user can retry.
                                                           Dispatcher.InvokeOrExecute(() =>
                                                                                          {
                                                                                              MailSendButton.Content =
                                                                                                  "Send!";
                                                                                              MailSendButton.IsEnabled =
                                                                                                  true;
                                                                                              AlertWindow.Alert(
                                                                                                  "Send error: " +
                                                                                                  sendStatus);
                                                                                          });
                                                       }
                                                       webClient.Dispose();
                                                   };
            // The client is disposed in its own completion handler, after the result has been
            // read.
            webClient.UploadValuesAsync(new Uri(webRoot + "OnlineRadioPlayer/DesktopPlayerEmail"), "POST", postNameValues);
        }
    }
}
