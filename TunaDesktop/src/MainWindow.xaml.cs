/*
 * Connects a streaming Tuner to the main window's controls, including the genre selector, search
 * marquee, preset buttons, cover art, status indicator, tray icon and global hotkeys. The
 * constructor creates the tuner and subscribes to its events before calling Initialize, and it
 * attaches the genre handler only once the tuner reports Ready. Tuner events may arrive off the UI
 * thread, so most UI updates are marshalled through DispatcherEx.InvokeOrExecute. Dialogs are
 * created on first activation and shown through a WindowManager, whose dialog state drives a modal
 * overlay and blocks window dragging. Closing is deferred: the window hides, playback is stopped
 * on a pool thread, and the window is then closed again and the dispatcher shut down.
 */
#region Imports

using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using JalsaRio;
using StreamLib.Scheduling;
using StreamLib.Tuna;
using TunaDesktop.Controls;
using TunaDesktop.Controls.MarqueeSearch.SubControls;
using TunaDesktop.Dialogs;
using TunaDesktop.Models;
using TunaDesktop.Versioning;
using TunaDesktop.WindowsInterop;
using TunaDesktop.Windows;
using ExceptionEventArgs = StreamLib.Tuna.ExceptionEventArgs;
using Keys = System.Windows.Forms.Keys;

#endregion

namespace TunaDesktop
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Constants

        /// <summary>
        /// Preset slot count passed to the Tuner. The hotkey table in EnableHotkeys registers
        /// exactly ten preset keys, for indices 0 through 9, to match this value.
        /// </summary>
        private const int NUM_PRESETS = 10;

        #endregion

        #region Fields

        /// <summary>
        /// Shared background for the artist and track marquees when a song reports both artist and
        /// track. SongChanged swaps in light gray and white brushes otherwise.
        /// </summary>
        private readonly SolidColorBrush marqueeBackground;

        /// <summary>
        /// Used only for the one-second delayed connection check scheduled in the constructor.
        /// </summary>
        private readonly SimpleScheduler scheduler = new SimpleScheduler();
        private readonly TrayManager trayManager;
        private readonly Tuner tuner;
        private readonly VersionChecker versionChecker;
        private readonly WindowManager windowManager;
        private AboutDialog aboutDialog;
        /// <summary>
        /// Keeps the welcome prompt, the connection indicator and the version check to the first
        /// OnActivated call; later activations skip them.
        /// </summary>
        private bool activatedAtLeastOnce;
        private HotkeyManager hotkeyManager;
        private SettingsDialog settingsDialog;
        private ShareDialog shareDialog;
        /// <summary>
        /// Raised while SyncPresets changes the selected preset, so that OnPresetChanged does not
        /// treat a programmatic selection as a user request to tune.
        /// </summary>
        private bool suppressPresetContainer;
        /// <summary>
        /// Mirrors whether WindowManager has a dialog open. UpdateModalOverlay sets it, and
        /// OnWindowMouseLeftButtonDown reads it to refuse dragging under the overlay.
        /// </summary>
        private bool suppressWindowDrag;

        private UpdateDialog updateDialog;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            // Created before InitializeComponent because it is a readonly field that is only
            // assigned in the constructor.
            marqueeBackground = new SolidColorBrush
                                    {
                                        Color = Color.FromRgb(251, 251, 252)
                                    };

            // Fix animation performance
            SetWpfFrameRate(50);

            // Named controls such as genreSelector are unavailable until this call, so every
            // control access below must follow it.
            InitializeComponent();

            // Set the genre - if they've never done a search before, start off in the
            // "Choose a genre" view
            if (!Properties.Settings.Default.HasSearched)
                genreSelector.SelectedGenre = -1;

            // Only a positive genre id counts as a real genre. Both -1 (the "choose a genre" view)
            // and 0 leave the up/down station buttons disabled.
            bool genreSelected = genreSelector.SelectedGenre > 0;
            EnableBrowseGenre(genreSelected);

            // Every handler below refers to this instance, so it must exist before any
            // subscription.
            tuner = new Tuner(NUM_PRESETS);

            windowManager = new WindowManager();

            // The volume slider and the tone knobs are bound to the tuner's effects settings
            Volume.DataContext = tuner.EffectsSettings;
            tonePanel.DataContext = tuner.EffectsSettings;

            // Disable the tone panel depending on the effects enabled setting
            Action syncTonePanel = delegate
                                   {
                                       // When effects are off, the tone knobs are disabled and
                                       // dimmed to 60% opacity. The immediate call after the
                                       // subscription makes the initial state match the setting.
                                       bool enabled = tuner.EffectsSettings.Enabled;
                                       tonePanel.IsEnabled = enabled;
                                       tonePanel.Opacity = enabled ? 1.0 : 0.6;
                                   };
            // Filters on the property name, so other effects changes do not touch the panel.
            tuner.EffectsSettings.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
                                                     {
                                                         if (e.PropertyName == "Enabled")
                                                             syncTonePanel();
                                                     };
            syncTonePanel();

            // Builds "Playback failed : TypeName : message". When the event carries no exception,
            // only the prefix is shown, as a transient message lasting 3000 ms.
            tuner.PlaybackFailed +=
                    delegate(object s, ExceptionEventArgs e)
                        {
                            TunaStatusIndicator.ShowStatusMessage("Playback failed : " +
                                    (e.Exception == null ? string.Empty :
                                            e.Exception.GetType().Name + " : " + e.Exception.Message),
                                    TunaStatusIndicator.Priority.Transient, 3000);
                        };

             // A local flag captured by both Checked and Unchecked. Writing IsChecked inside the
             // handler raises those events again, and the flag stops that recursion. A click
             // therefore never keeps its own toggle state: the button is forced back to
             // tuner.IsPaused, and real changes arrive through PlayPauseTuner and the tuner's
             // PropertyChanged handler.
             bool suppressCheckEvent = false;
             playPauseButton.IsChecked = tuner.IsPaused;
            RoutedEventHandler checkBoxCheckedChanged =
                    delegate
                        {
                            if (suppressCheckEvent)
                                return;

                            suppressCheckEvent = true;
                            playPauseButton.IsChecked = tuner.IsPaused;
                            suppressCheckEvent = false;
                        };
             playPauseButton.Unchecked += checkBoxCheckedChanged;
             playPauseButton.Checked += checkBoxCheckedChanged;

            // Created before the tuner event handlers can run, because SongChanged and
            // PropertyChanged call into it.
            trayManager = new TrayManager(tuner, this);

            // This token is used to cancel the delayed connection check
            // once the connection has been established
            IDisposable cancelToken = this.scheduler.In(1000, 
                    delegate
                    {
                        // If the user has never done a search before,
                        // don't show the connection warning message
                        if (Properties.Settings.Default.HasSearched)
                        {
                            // If the first connection attempt fails, show a message
                            if (!tuner.IsTunaConnected)
                                UpdateTunaConnectionIndicator(false);
                        }
                    });

            // Once the tuner connects, disposing the token cancels the one-second check so it
            // cannot report a stale failure. Whenever a stream is current (id 0 or above), the
            // indicator is refreshed from IsTunaConnected.
            tuner.TunaConnectionStatusChange += (s, e) =>
            {
                if(tuner.IsTunaConnected)
                    cancelToken.Dispose();
                if (tuner.CurrentStreamId >= 0)
                    UpdateTunaConnectionIndicator(false);
            };

            // Marshalled to the UI thread because tuner property changes may be raised from
            // another thread. The button appears checked only while the tuner is paused and
            // autoplay is off.
            tuner.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
                                     {                                         
                                         if (e.PropertyName == "IsPlaying" || e.PropertyName == "Autoplay")
                                             DispatcherEx.InvokeOrExecute(Dispatcher, delegate
                                                                                      {
                                                                                          trayManager.UpdateTrayContextMenu();
                                                                                          playPauseButton.IsChecked = tuner.IsPaused && !tuner.Autoplay;
                                                                                      });
                                     };

            // The genre selector's change handler is attached only here, so SetGenre is never
            // called on a tuner that is not ready yet.
            tuner.Ready += delegate
                           {
                               // If an explicit streaming id was specified on the command line, play it now
                               if (tuner.ExplicitStreamId >= 0)
                               {
                                   tuner.TuneTo(tuner.ExplicitStreamId);
                                   // SetGenreNoNotify moves the selector to the "choose a genre"
                                   // view without raising PropertyChanged. That matters because
                                   // the handler below would otherwise call SetGenre and override
                                   // the explicit stream.
                                   genreSelector.SetGenreNoNotify(-1);
                               }
                               else
                               {
                                   int genre = genreSelector.SelectedGenre;
                                   // Applies the restored genre without the notifying path. The
                                   // false argument is passed here and in every other SetGenre
                                   // call in this file.
                                   tuner.SetGenre(genre, false);
                               }
                               
                               genreSelector.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
                                                                    {
                                                                        // On each genre change the handler leaves store
                                                                        // mode, records the first real genre choice, hides
                                                                        // the forced search view, and passes the genre to
                                                                        // the tuner.
                                                                        if (e.PropertyName == "SelectedGenre")
                                                                        {
                                                                            // Make sure that we exit out of store mode
                                                                            if (presetsContainer.StoreMode || storeAsPresetButton.StoreMode)
                                                                            {
                                                                                presetsContainer.StoreMode = false;
                                                                                storeAsPresetButton.StoreMode = false;
                                                                            }

                                                                            int genre = genreSelector.SelectedGenre;
                                                                            if (genre > 0)
                                                                            {
                                                                                // The user has made a genre selection
                                                                                // so remember that fact for the next
                                                                                // time they start up Tuna
                                                                                if (!Properties.Settings.Default.HasSearched)
                                                                                {
                                                                                    Properties.Settings.Default.HasSearched = true;
                                                                                    // Saved at once, so the welcome prompt is not shown
                                                                                    // again on the next start even if the app exits
                                                                                    // abnormally.
                                                                                    Properties.Settings.Default.Save();
                                                                                }

                                                                                marqueeSearch.ForceSearchMode = false;
                                                                                VisualStateManager.GoToState(genreSelector, "noAnim", true);
                                                                                VisualStateManager.GoToState(marqueeSearch, "noAnim", true);
                                                                            }

                                                                            // Runs for every value, including -1 and 0, so the
                                                                            // tuner follows the selector back to the "choose a
                                                                            // genre" state too.
                                                                            tuner.SetGenre(genre, false);
                                                                            EnableBrowseGenre(genre > 0);
                                                                        }
                                                                    };
                           };

            tuner.SongChanged += delegate(SongInfo song)
                                 {
                                     // For example, a song with artist "A" and track "B" shows "A"
                                     // and "B" in separate marquees. A song without both shows its
                                     // full track name in the track marquee and blanks the artist
                                     // marquee in gray.
                                     if (song.HasArtistAndTrack)
                                     {
                                         this.artistMarquee.MarqueeContent = song.Artist;
                                         this.trackMarquee.MarqueeContent = song.Track;   
                                         DispatcherEx.InvokeOrExecute(Dispatcher, delegate
                                                                                  {
                                                                                      this.artistMarquee.Background = marqueeBackground;
                                                                                      this.trackMarquee.Background = marqueeBackground;
                                                                                      this.trayManager.UpdateBalloonMessage();
                                                                                  });
                                     }
                                     else
                                     {
                                         this.artistMarquee.MarqueeContent = "";
                                         this.trackMarquee.MarqueeContent = song.FullTrackName;
                                         DispatcherEx.InvokeOrExecute(Dispatcher, delegate                                                                                  
                                                                                  {
                                                                                  this.artistMarquee.Background = Brushes.LightGray;
                                                                                  this.trackMarquee.Background = Brushes.White; 
                                                                                  this.trayManager.UpdateBalloonMessage();
                                                                                  });
                                     }

                                     // Uses the song's own cover when it has an image URL,
                                     // otherwise the bundled logo under Images next to the entry
                                     // assembly. BeginInvoke queues the load asynchronously, so
                                     // this handler does not wait for the image.
                                     if (!string.IsNullOrEmpty(song.ImageUrl))
                                     {
                                         this.CoverArtViewer.Dispatcher.BeginInvoke(
                                                 DispatcherPriority.Normal,
                                                 (Action)(() => this.CoverArtViewer.LoadCoverArt(song)));
                                     }
                                     else
                                     {
                                         this.CoverArtViewer.Dispatcher.BeginInvoke(
                                                 DispatcherPriority.Normal,
                                                 (Action) (() => this.CoverArtViewer.LoadImage(
                                                                new Uri(
                                                                       Path.Combine(
                                                                               Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                                                                               "Images", "TunaLogoNew.png")))));
                                     }
                                 };

            // Any station change refreshes the indicator. A null name skips the preset sync but
            // still clears the marquee to an empty string.
            tuner.Station += delegate(string stationName)
            {
                UpdateTunaConnectionIndicator(false);

                if (null != stationName)
                    SyncPresets();

                DispatcherEx.InvokeOrExecute(Dispatcher, delegate
                {
                    this.marqueeSearch.ForceSearchMode = false;
                    this.marqueeSearch.MarqueeContent = stationName ?? string.Empty;
                });
            };

            // Picking a search result ends the first-run highlight, marks that the user has
            // searched, and leaves store mode before tuning.
            marqueeSearch.StationSelected +=
                    delegate(object sender, StationInfo stationInfo)
                    {
                        // When user makes a search from the resulting list, transition to originating view
                        VisualStateManager.GoToState(genreSelector, "noAnim", true);
                        VisualStateManager.GoToState(marqueeSearch, "noAnim", true);

                        // The user has made a station selection
                        // so remember that fact for the next
                        // time they start up Tuna
                        if (!Properties.Settings.Default.HasSearched)
                        {
                            Properties.Settings.Default.HasSearched = true;
                            Properties.Settings.Default.Save();
                        }

                        if (presetsContainer.StoreMode || storeAsPresetButton.StoreMode)
                        {
                            presetsContainer.StoreMode = false;
                            storeAsPresetButton.StoreMode = false;
                        }

                        marqueeSearch.ForceSearchMode = false;

                        // Choosing the station that is already playing only resets the UI state
                        // above; it does not retune.
                        if (stationInfo.Id == tuner.CurrentStreamId)
                            return;

                        // A searched station is outside genre browsing, so the selector and the
                        // tuner both move to genre -1 and the up/down buttons are disabled before
                        // tuning.
                        genreSelector.SelectedGenre = -1;
                        tuner.SetGenre(-1, false);
                        EnableBrowseGenre(false);
                        tuner.TuneTo(stationInfo.Id);
                    };

            this.tuner.ConnectionError += delegate(object sender, ConnectionErrorEventArgs e)
            {
                // When an HTTP response exists, the message carries its status, for example
                // "Connection error : 404 : Not Found". Otherwise it falls back to the error's
                // message text.
                var response = (HttpWebResponse)e.Error.Response;
                string message;
                if (null != response)
                    message = "Connection error : " + (int) response.StatusCode + " : " + response.StatusDescription;
                else
                {
                    message = "Connection error : " + e.Error.Message;
                }
                ShowStatus(message);
            };

            Closing += OnClosing;

            // Called after all the tuner subscriptions above, so events raised during
            // initialization reach their handlers.
            this.tuner.Initialize();

            SetupControls();
            SetupHandlers();
            SetupHotkeys();

            // HACK: Hard-coded image path
            this.CoverArtViewer.LoadImage(
                    new Uri(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                                         "Images", "TunaLogoNew.png")));

            // The selector stays usable in the "choose a genre" view, so a first-time user can
            // pick a genre.
            if (genreSelector.SelectedGenre < 0)
                this.genreSelector.IsEnabled = true;

            // Returns the tooltip for a preset slot: null for an empty slot, otherwise the stored
            // stream name, or an empty string when no name is stored.
            presetsContainer.TipMethod = delegate(int presetIndex)
            {
                PresetInfo presetInfo = this.tuner.Presets[presetIndex];
                if (null == presetInfo)
                    return null;

                return presetInfo.StreamName ?? string.Empty;
            };
       
            SyncPresets();

            // Check for new updates
            versionChecker = new VersionChecker();

            // The window handle exists only once the window has been shown, so it is passed to the
            // tuner on the first ContentRendered. The handler then removes itself so this happens
            // once.
            EventHandler onFirstRender = null;
            onFirstRender =
                    delegate
                        {
                            ContentRendered -= onFirstRender;
                            tuner.WindowHandle = new WindowInteropHelper(this).Handle;
                        };
            ContentRendered += onFirstRender;
        }

        #endregion

        #region Properties

        public Tuner Tuner
        {
            get { return tuner; }
        }

        #endregion

        #region Events

        /// <summary>
        /// All one-time actions upon Window activation go here
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            // Runs on every activation. Only the block guarded by activatedAtLeastOnce is
            // one-time; the dialog creation below is made idempotent by null checks.
            base.OnActivated(e);

            if (!activatedAtLeastOnce)
            {
                // If they haven't made a station selection before,
                // prompt them to do so
                if (!Properties.Settings.Default.HasSearched)
                {
                    // int.MaxValue as the duration keeps this long-lived message up until
                    // something clears it, such as ClearLongLivedStatus once the tuner connects.
                    TunaStatusIndicator.ShowStatusMessage("Welcome to ObmeVik! Choose a genre or type a station name to begin.",
                                                          TunaStatusIndicator.Priority.LongLived,
                                                          int.MaxValue);
                    VisualStateManager.GoToState(genreSelector, "highlightAnimation", true);
                    VisualStateManager.GoToState(marqueeSearch, "highlightAnimation", true);

                    // Forces the search box open together with the highlight animations, so both
                    // ways to start are visible.
                    marqueeSearch.ForceSearchMode = true;
                }
                else
                    UpdateTunaConnectionIndicator(true);

                CheckVersion();
            }

            activatedAtLeastOnce = true;

            // The dialogs are created here rather than in the constructor because WPF accepts a
            // window as Owner only after that window has been shown. They start hidden and are
            // shown later through windowManager.
            if (aboutDialog == null)
            {
                aboutDialog = new AboutDialog
                              {
                                  Owner = this,
                                  Visibility = Visibility.Hidden
                              };
            }

            if (settingsDialog == null)
            {
                // Receives aboutDialog, so the about dialog must be created first.
                settingsDialog = new SettingsDialog(tuner.AudioSettings, tuner.EffectsSettings, aboutDialog, windowManager)
                                 {
                                     Owner = this,
                                     Visibility = Visibility.Hidden
                                 };
            }

            CreateShareDialog();
            
            // Make the search box visible if nothing was playing before
            if (tuner.CurrentStreamId < 0)
            {
                marqueeSearch.ForceSearchMode = true;
            }
        }

        /// <summary>
        /// Idempotent: it creates the dialog once and never replaces an existing one.
        /// </summary>
        private void CreateShareDialog()
        {
            if (null == shareDialog)
            {
                shareDialog = new ShareDialog(tuner)
                {
                    Owner = this,
                    Visibility = Visibility.Hidden
                };
            }
        }

        /// <summary>
        /// The checker's callback may run on another thread, so its result is marshalled to the UI
        /// thread. A positive priority triggers ForceUpdate, while priority 0 only shows the dialog
        /// through windowManager. force is passed through to the checker unchanged.
        /// </summary>
        private void CheckVersion(bool force = false)
        {
            versionChecker.UpdateRequired((updateAvailable, updatePriority) => DispatcherEx.InvokeOrExecute(Dispatcher, () =>
            {
                if (!updateAvailable)
                    return;
                if (updateDialog == null)
                {
                    updateDialog = new UpdateDialog
                    {
                        Visibility = Visibility.Hidden,
                        Owner = this,
                    };
                }

                if (updatePriority > 0)
                    updateDialog.ForceUpdate();
                else
                    this.windowManager.ShowWindow(updateDialog);
            }), force);
        }

        /// <summary>
        /// With connecting = true it shows the "connecting" state on the calling thread and returns
        /// at once. Otherwise it marshals to the UI thread and reflects IsTunaConnected.
        /// </summary>
        private void UpdateTunaConnectionIndicator(bool connecting = false)
        {
            if (connecting)
            {
                TunaStatusIndicator.ChangeIndicatorStatus(TunaStatusIndicator.Status.Connecting);
                TunaStatusIndicator.ShowStatusMessage("Connecting to stations.example...",
                                                      TunaStatusIndicator.Priority.Transient,
                                                      3000);
                return;
            }

            DispatcherEx.InvokeOrExecute(Dispatcher, delegate
            {
                if (tuner.IsTunaConnected)
                {
                    TunaStatusIndicator.ChangeIndicatorStatus(TunaStatusIndicator.Status.Connected);
                    // A successful connection clears long-lived messages, such as the welcome text
                    // or an earlier "Disconnected", before the transient "Connected".
                    TunaStatusIndicator.ClearLongLivedStatus();
                    TunaStatusIndicator.ShowStatusMessage("Connected",
                                                          TunaStatusIndicator.Priority.Transient,
                                                          3000);
                }
                else
                {
                    // "Disconnected" is long-lived, so it stays after transient messages until a
                    // later connection clears it.
                    TunaStatusIndicator.ChangeIndicatorStatus(TunaStatusIndicator.Status.Disconnected);
                    TunaStatusIndicator.ShowStatusMessage("Disconnected",
                                                          TunaStatusIndicator.Priority.LongLived,
                                                          3000);
                }
            });
        }

        /// <summary>
        /// Synchronize UI presets with preset information in Tuner singleton; highlight preset if it's currently playing.
        /// </summary>
        private void SyncPresets()
        {
            // Walks every preset slot. The slot whose stream matches the current stream becomes
            // selected, its stored name is refreshed from the current station, and the genre is
            // aligned without notifications. If two slots hold the current stream, the later index
            // is left selected.
            DispatcherEx.InvokeOrExecute(Dispatcher, delegate
            {
                bool anyPresetSelected = false;

                // Go through each slot and sync it with a preset
                for (int i = 0; i < tuner.Presets.Count; i++)
                {
                    CustomPresetButton presetButton = presetsContainer[i];
                    PresetInfo presetInfo = this.tuner.Presets[i];
                    int streamId = -1;

                    if (null != presetInfo)
                    {
                        streamId = presetInfo.StreamId;

                        if (streamId == tuner.CurrentStreamId)
                        {
                            // Set around the SelectedIndex write so that OnPresetChanged ignores
                            // this selection and does not tune again.
                            suppressPresetContainer = true;
                            presetInfo.StreamName = tuner.CurrentStationName;
                            presetsContainer.SelectedIndex = i;
                            anyPresetSelected = true;
                            suppressPresetContainer = false;

                            if (presetInfo.GenreId >= 0)
                            {
                                // Make sure that the proper genre is selected
                                genreSelector.SetGenreNoNotify(presetInfo.GenreId);
                                // Both the selector and the tuner use the non-notifying setters,
                                // so the genre handler does not call SetGenre and change the
                                // station.
                                tuner.SetGenreNoNotify(presetInfo.GenreId);

                                EnableBrowseGenre(presetInfo.GenreId > 0);
                            }
                        }
                    }
                    // In store mode every slot is enabled so any slot can receive the current
                    // station. Outside store mode only slots holding a stream (id 0 or above) are
                    // enabled.
                    presetButton.Enabled = presetsContainer.StoreMode || streamId >= 0;
                }

                // Clears any stale highlight when the current stream is in no preset slot.
                if (!anyPresetSelected)
                    presetsContainer.Deselect();

                // Sync the "Store as preset" button
                bool enableStoreAsPresetButton = tuner.CurrentStreamId > 0;
                storeAsPresetButton.Enabled = !anyPresetSelected && enableStoreAsPresetButton;
            });
        }

        /// <summary>
        /// Enables the up/down station buttons and dims their label to half opacity when they are
        /// disabled.
        /// </summary>
        private void EnableBrowseGenre(bool enabled)
        {
            this.changeUpButton.IsEnabled = enabled;
            this.changeDownButton.IsEnabled = enabled; 
            this.lbl_Change_Station.Opacity = enabled ? 1 : 0.5;
        }


        /// <summary>
        /// Overrides the default DesiredFrameRate for every Timeline in the process, which WPF
        /// otherwise defaults to 60. The constructor calls it with 50 before any UI is built.
        /// </summary>
        private static void SetWpfFrameRate(int frameRate)
        {
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline),
                                                               new FrameworkPropertyMetadata { DefaultValue = frameRate });
        }

        /// <summary>
        /// Registers the hotkeys for the current setting now and again whenever the HotkeysEnabled
        /// setting changes.
        /// </summary>
        private void SetupHotkeys()
        {
            this.hotkeyManager = new HotkeyManager();

            Properties.Settings.Default.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
                                                           {
                                                               if (e.PropertyName != "HotkeysEnabled")
                                                                   return;
                                                               EnableHotkeys(Properties.Settings.Default.HotkeysEnabled);
                                                           };

            EnableHotkeys(Properties.Settings.Default.HotkeysEnabled);
        }

        /// <summary>
        /// Play/pause is bound to the media key and to Space with Shift and Control. Ctrl+Add and
        /// Ctrl+Subtract move to the next and previous station. Ctrl+NumPad1 to NumPad9 select
        /// presets 0 to 8, and Ctrl+NumPad0 selects preset 9.
        /// </summary>
        private void EnableHotkeys(bool enabled)
        {
            if (enabled)
            {
                try
                {
                    this.hotkeyManager.RegisterHotkey(Keys.MediaPlayPause, OnPlayPauseKeyPressed);
                    this.hotkeyManager.RegisterHotkey(Keys.Space, ModifierKeys.Shift, ModifierKeys.Control,
                                                      OnPlayPauseKeyPressed);
                    this.hotkeyManager.RegisterHotkey(Keys.Add, ModifierKeys.Control, OnNextKeyPressed);
                    this.hotkeyManager.RegisterHotkey(Keys.Subtract, ModifierKeys.Control, OnPreviousKeyPressed);
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad1, ModifierKeys.Control, delegate { ChangePreset(0); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad2, ModifierKeys.Control, delegate { ChangePreset(1); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad3, ModifierKeys.Control, delegate { ChangePreset(2); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad4, ModifierKeys.Control, delegate { ChangePreset(3); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad5, ModifierKeys.Control, delegate { ChangePreset(4); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad6, ModifierKeys.Control, delegate { ChangePreset(5); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad7, ModifierKeys.Control, delegate { ChangePreset(6); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad8, ModifierKeys.Control, delegate { ChangePreset(7); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad9, ModifierKeys.Control, delegate { ChangePreset(8); });
                    this.hotkeyManager.RegisterHotkey(Keys.NumPad0, ModifierKeys.Control, delegate { ChangePreset(9); });
                }
                catch (ArgumentException)
                {
                }
            }
            else
            {
                // Disabling removes every hotkey through the manager.
                this.hotkeyManager.ClearHotkeys();
            }
        }

        /// <summary>
        /// Does nothing when the slot is already selected, is empty, or holds a negative stream id.
        /// For a valid slot it only changes the container's selection; the tuner is not called
        /// directly here. For example, Ctrl+NumPad3 gives i = 2 and the balloon text "Preset 3".
        /// </summary>
        private void ChangePreset(int i)
        {
            if (presetsContainer.SelectedIndex == i)
                return;
            PresetInfo presetInfo = this.tuner.Presets[i];
            if (null == presetInfo)
                return;
            int streamId = presetInfo.StreamId;
            if (streamId >= 0)
            {
                presetsContainer.SelectedIndex = i;
                string msg = @"Preset " + (i + 1);
                this.trayManager.UpdateBalloonMessage(msg);
            }
        }

        private void OnPreviousKeyPressed(object sender, EventArgs e)
        {
            // Passes null event arguments, which the button handler does not read.
            OnPreviousButtonClick(sender, null);
        }

        private void OnNextKeyPressed(object sender, EventArgs e)
        {
            OnNextButtonClick(sender, null);
        }

        private void SetupControls()
        {
            // Starts the "Store as preset" button in normal mode.
            storeAsPresetButton.StoreMode = false;
        }

        private void SetupHandlers()
        {
            // Handlers are attached here rather than in XAML and need the controls and
            // windowManager to exist, so this runs after the constructor has created them.
            this.storeAsPresetButton.Click += StorePresetClick;
            this.presetsContainer.PresetStore += OnPresetStore;
            this.presetsContainer.PresetChanged += OnPresetChanged;
            this.windowManager.DialogShowingChanged += delegate { UpdateModalOverlay(); };
        }

        /// <summary>
        /// Toggles store mode on the button and the presets container. When leaving store mode,
        /// SyncPresets runs after the container's StoreMode is cleared, so button enabling goes
        /// back to the occupied-slot rule.
        /// </summary>
        private void StorePresetClick(object sender, RoutedEventArgs e)
        {
            if (!this.presetsContainer.StoreMode)
            {
                this.presetsContainer.StoreMode = true;
                this.storeAsPresetButton.StoreMode = true;
            }
            else
            {
                this.presetsContainer.StoreMode = false;
                SyncPresets();
                this.storeAsPresetButton.StoreMode = false;
            }
        }

        /// <summary>
        /// Stores the current stream in the slot the user selected, then resyncs so that slot is
        /// highlighted and the store button is disabled.
        /// </summary>
        private void OnPresetStore(object sender, EventArgs e)
        {
            this.storeAsPresetButton.StoreMode = false;
            this.tuner.StoreCurrentAsPreset(this.presetsContainer.SelectedIndex);
            SyncPresets();
        }

        /// <summary>
        /// A preset change counts as a first search, like a genre or station choice. Tuning is
        /// skipped while SyncPresets is making a programmatic selection.
        /// </summary>
        private void OnPresetChanged(object sender, EventArgs e)
        {
            // Check to see if this is the first time the used tunes to a station, if so
            // Hide the browse bar as well as marqueeSearch
            if (!Properties.Settings.Default.HasSearched)
            {
                Properties.Settings.Default.HasSearched = true;
                Properties.Settings.Default.Save();
                marqueeSearch.ForceSearchMode = false;
                VisualStateManager.GoToState(genreSelector, "noAnim", true);
                VisualStateManager.GoToState(marqueeSearch, "noAnim", true);
            }

            int index = presetsContainer.SelectedIndex;

            if (!suppressPresetContainer)
            {
                // An empty slot skips the genre alignment, but GoPreset is still called with its
                // index.
                PresetInfo presetInfo = tuner.Presets[index];

                if (null != presetInfo)
                {
                    // Make sure that the proper genre is selected
                    genreSelector.SetGenreNoNotify(presetInfo.GenreId);
                    bool enable = presetInfo.GenreId > 0;
                    EnableBrowseGenre(enable);
                }

                ShowStatus("Tuning");

                // Autoplay is set first, so the preset starts playing once tuned.
                tuner.Autoplay = true;
                tuner.GoPreset(index);
            }
        }

        /// <summary>
        /// Collapses the search box and starts a window drag. DragMove throws
        /// InvalidOperationException when the left button is no longer pressed, which the empty
        /// catch absorbs.
        /// </summary>
        private void OnWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (suppressWindowDrag)
                return;
            try
            {
                this.marqueeSearch.ShowSearch(false, true);
                DragMove();

            }
            catch (InvalidOperationException)
            {
            } //INFO: To allow the drag action do not hang on something
        }

        private void ExitClickHandler(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// All status messages through this helper are transient and last 3000 ms.
        /// </summary>
        private void ShowStatus(string message)
        {
            TunaStatusIndicator.ShowStatusMessage(message,
                                                  TunaStatusIndicator.Priority.Transient,
                                                  3000);
        }

        private void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            PlayPauseTuner();
        }

        /// <summary>
        /// The handler removes itself and cancels the first close, so the later Close call from the
        /// worker is not cancelled again. Hotkeys and the tray icon are released right away on the
        /// UI thread.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            Closing -= OnClosing;

            // Prevent closing to first hide all windows cleanly
            e.Cancel = true;
            Visibility = Visibility.Hidden;

            // Get rid of global hotkeys
            hotkeyManager.Dispose();

            // Hide the tray
            this.trayManager.Dispose();

            // Perform cleanup in a worker thread
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // If the tuner is playing, wait until it stops before proceeding with cleanup
                bool notTimedOut;
                // The event is set by PlaybackStopped. The wait is capped at 2000 ms, so a missing
                // callback delays shutdown by at most two seconds.
                using (var mre = new ManualResetEvent(false))
                {
                    if (tuner.IsPlaying)
                    {
                        // Wait until the tuner stops playing
                        EventHandler onPlaybackStopped = delegate { mre.Set(); };
                        tuner.PlaybackStopped += onPlaybackStopped;
                        try
                        {
                            tuner.Stop();
                        }
                        catch (NotReadyException)
                        {
                            // If we're not in a playable state, don't worry about it.
                        }
                        // The NAudio driver does not guarantee that the callback to stop
                        // playback will be called if a stop action was issued while
                        // additional audio frames are playing back.
                        notTimedOut = mre.WaitOne(2000);
                    }
                }
                // Runs whether playback stopped, timed out, or was never active.
                tuner.Dispose();
                // Close the main window properly on the UI thread
                DispatcherEx.InvokeOrExecute(Dispatcher, Close);
                // Shuts down the window's dispatcher after the close, ending its message loop.
                Dispatcher.InvokeShutdown();
            });
        }

        /// <summary>
        /// Ignored until the tuner is ready. Playback is stopped and store mode is left before
        /// moving to the previous station in the current browse order.
        /// </summary>
        private void OnPreviousButtonClick(object sender, RoutedEventArgs e)
        {
            if (tuner.IsReady)
            {
                tuner.Stop();

                // Make sure that we exit out of store mode
                if (presetsContainer.StoreMode || storeAsPresetButton.StoreMode)
                {
                    presetsContainer.StoreMode = false;
                    storeAsPresetButton.StoreMode = false;
                }

                tuner.MovePrevious();
                trayManager.UpdateBalloonMessage("Tuning...");
                ShowStatus("Tuning...");
            }
        }

        /// <summary>
        /// Same sequence as the previous handler, but moves forward.
        /// </summary>
        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            if (tuner.IsReady)
            {
                tuner.Stop();

                // Make sure that we exit out of store mode
                if (presetsContainer.StoreMode || storeAsPresetButton.StoreMode)
                {
                    presetsContainer.StoreMode = false;
                    storeAsPresetButton.StoreMode = false;
                }

                tuner.MoveNext();
                trayManager.UpdateBalloonMessage("Tuning...");
                ShowStatus("Tuning...");
            }
        }

        /// <summary>
        /// Three cases. Paused with autoplay on: autoplay is turned off, which cancels the pending
        /// start. Playing: autoplay is turned off and playback stops. Otherwise: autoplay is turned
        /// on, and the "Playing..." messages appear only if Play returns true.
        /// </summary>
        private void PlayPauseTuner()
        {
            if (tuner.IsPaused && tuner.Autoplay)
                tuner.Autoplay = false;
            else
            {
                if (tuner.IsPlaying)
                {
                    tuner.Autoplay = false;
                    tuner.Stop();
                    trayManager.UpdateBalloonMessage("Paused");
                }
                else
                {
                    tuner.Autoplay = true;
                    if (tuner.Play())
                    {
                        trayManager.UpdateBalloonMessage("Playing...");
                        ShowStatus("Playing...");
                    }
                }
            }
        }

        /// <summary>
        /// Public wrapper that gives hotkey callbacks the same toggle as the play button.
        /// </summary>
        public void OnPlayPauseKeyPressed(object sender, EventArgs e)
        {
            PlayPauseTuner();
        }

        private void OnMinimizeToTray(object sender, RoutedEventArgs e)
        {
            // Marshalled to the UI thread through DispatcherEx.
            DispatcherEx.InvokeOrExecute(Dispatcher, trayManager.MinimizeToTray);
        }

        private void OnMinimizeToTaskBar(object sender, RoutedEventArgs e)
        {
            // Closes the open dialogs before minimizing.
            this.windowManager.CloseDialogs();
            this.WindowState = WindowState.Minimized;
        }

        private void OnShowSettingsDialog(object sender, RoutedEventArgs e)
        {
            this.windowManager.ShowWindow(settingsDialog);
        }

        /// <summary>
        /// Shows the overlay and blocks window dragging while windowManager reports an open dialog.
        /// Runs on every DialogShowingChanged event.
        /// </summary>
        private void UpdateModalOverlay()
        {
            if (this.windowManager.IsDialogShown)
            {
                this.ModalOverlay.Visibility = Visibility.Visible;
                this.suppressWindowDrag = true;
            }
            else
            {
                this.ModalOverlay.Visibility = Visibility.Hidden;
                this.suppressWindowDrag = false;
            }
        }

        /// <summary>
        /// A minimized or maximized window is only returned to Normal. An already normal window is
        /// activated, and toggling Topmost on and off brings it in front of other windows without
        /// leaving it pinned on top.
        /// </summary>
        public void RestoreWindow()
        {
            if (WindowState != WindowState.Normal)
                WindowState = WindowState.Normal;
            else
            {
                Activate();

                Topmost = true; // important
                Topmost = false; // important
            }
        }

        /// <summary>
        /// When the dialog exists, the matching panel is selected before the dialog is shown.
        /// Otherwise the dialog is only created.
        /// </summary>
        private void OnShareFacebook(object sender, RoutedEventArgs e)
        {
            if (null != shareDialog)
            {
                shareDialog.ShowFacebookPanel();
                this.windowManager.ShowWindow(shareDialog);
            }
            else
                CreateShareDialog();
        }

        /// <summary>
        /// Same pattern as the handler above, with the dialog's second share panel.
        /// </summary>
        private void OnShareTwitter(object sender, RoutedEventArgs e)
        {
            if (null != shareDialog)
            {
                shareDialog.ShowTwitterPanel();
                this.windowManager.ShowWindow(shareDialog);
            }
            else
                CreateShareDialog();
        }

        /// <summary>
        /// Same pattern, with the mail panel.
        /// </summary>
        private void OnShareEmail(object sender, RoutedEventArgs e)
        {
            if (null != shareDialog)
            {
                shareDialog.ShowMailPanel();
                this.windowManager.ShowWindow(shareDialog);
            }
            else
                CreateShareDialog();
        }
        #endregion
    }
}
