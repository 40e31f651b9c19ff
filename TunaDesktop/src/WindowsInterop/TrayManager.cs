using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

using StreamLib.Tuna;
using TunaDesktop.Properties;

namespace TunaDesktop.WindowsInterop
{
    public class TrayManager : IDisposable
    {
        private readonly Tuner tuner;
        private readonly Window window;

        private readonly ContextMenuStrip contextMenu;

        private readonly ToolStripMenuItem playItem;
        private readonly ToolStripMenuItem pauseItem;
        private readonly ToolStripMenuItem exitItem;
        private readonly ToolStripMenuItem channelUp;
        private readonly ToolStripMenuItem channelDown;

        // Is the main window minimized to tray or not?
        private bool inTray = false;

        // Tray instance to help minimize WPF window to Tray.
        private TrayMinimizer.MinimizeToTrayInstance trayInstance;

        private volatile bool isContextMenuVisible = false;
        private volatile bool disposed;

        public TrayManager(Tuner tuner, Window window)
        {
            this.tuner = tuner;
            this.window = window;

            this.contextMenu = new ContextMenuStrip();
            // Balloons are suppressed while this flag is set, so a notification never pops up over
            // the open menu.
            this.contextMenu.Opened += (_, __) => { this.isContextMenuVisible = true; };
            this.contextMenu.Closed += (_, __) => { this.isContextMenuVisible = false; };


            // Icons are loaded from an Images folder beside the entry assembly. Image.FromFile
            // throws if any file is missing, and construction then fails.
            string pathOfExecutingAssembly = Assembly.GetEntryAssembly().Location;
            string baseDirectory = Path.GetDirectoryName(pathOfExecutingAssembly);


            this.playItem = new ToolStripMenuItem("Play", null, ContextMenuPlayClickHandler)
            {
                Image = Image.FromFile(Path.Combine(baseDirectory, "Images", "PlayIcon.png")),
            };
            this.contextMenu.Items.Add(this.playItem);

            this.pauseItem = new ToolStripMenuItem("Pause", null, ContextMenuPauseClickHandler)
            {
                Image = Image.FromFile(Path.Combine(baseDirectory, "Images", "PauseIcon.png")),
            };
            this.contextMenu.Items.Add(this.pauseItem);

            var separator = new ToolStripSeparator();
            this.contextMenu.Items.Add(separator);

            this.channelUp = new ToolStripMenuItem("Next", null, ContextMenuNextClickHandler)
            {
                Image = Image.FromFile(Path.Combine(baseDirectory, "Images", "ChangeUpIcon.png")),
            };
            this.contextMenu.Items.Add(this.channelUp);

            this.channelDown = new ToolStripMenuItem("Prev", null, ContextMenuPrevClickHandler)
            {
                Image = Image.FromFile(Path.Combine(baseDirectory, "Images", "ChangeDownIcon.png")),
            };
            this.contextMenu.Items.Add(this.channelDown);

            // Spacer
            var spacer = new ToolStripSeparator() { ForeColor = System.Drawing.SystemColors.ControlLightLight };
            this.contextMenu.Items.Add(spacer);

            this.exitItem = new ToolStripMenuItem("Exit", null, (_, __) => System.Windows.Application.Current.Shutdown())
            {
                Image = Image.FromFile(Path.Combine(baseDirectory, "Images", "ExitIcon.png")),
            };
            this.contextMenu.Items.Add(this.exitItem);

            // watch for windowstatechanged since main form should always display in taskbar
            this.window.StateChanged += (s, e) => {
                // Any state other than Minimized counts as leaving the tray, so a restore or
                // maximize removes the tray icon and puts the window back on the taskbar.
                if (this.window.WindowState != WindowState.Minimized)
                {
                    this.inTray = false;

                    // clean up tray badge
                    if (this.trayInstance != null)
                    {
                        TrayMinimizer.DisableMinimizeToTray(this.window);
                        this.window.ShowInTaskbar = true;
                        
                        // The menu is detached before the instance is disposed because this class
                        // owns it and attaches it again on the next minimize.
                        this.trayInstance.ContextMenuStrip = null;
                        this.trayInstance.Dispose();
                        this.trayInstance = null;
                    }
                }
            };
        }

        public void UpdateTrayContextMenu()
        {
            // update each menustrip item based on current play state
            if (!this.inTray)
                return;

            // Play is offered only when the tuner is paused and Autoplay is off. If Autoplay is
            // still on while paused, the tuner is treated as playing, so Pause is offered instead.
            if (this.tuner.IsPaused && !this.tuner.Autoplay)
            {
                this.playItem.Enabled = true;
                this.pauseItem.Enabled = false;
            }
            else
            {
                this.playItem.Enabled = false;
                this.pauseItem.Enabled = true;
            }

            this.trayInstance.ContextMenuStrip = this.contextMenu;
        }

        private void ContextMenuPlayClickHandler(object sender, EventArgs e)
        {
            // Autoplay is changed along with Play and Stop because UpdateTrayContextMenu reads it
            // to decide which item to enable.
            this.tuner.Autoplay = true;
            this.tuner.Play();
        }
        
        private void ContextMenuNextClickHandler(object sender, EventArgs e)
        {
            // Station changes are ignored until the tuner reports it is ready.
            if (this.tuner.IsReady)
                this.tuner.MoveNext();
        }

        private void ContextMenuPrevClickHandler(object sender, EventArgs e)
        {
            if (this.tuner.IsReady)
                this.tuner.MovePrevious();
        }

        private void ContextMenuPauseClickHandler(object sender, EventArgs e)
        {
            this.tuner.Autoplay = false;
            this.tuner.Stop();
        }

        /// <summary>
        /// Minimizes the main window to the system tray.
        /// </summary>
        public void MinimizeToTray()
        {
            // Set before UpdateTrayContextMenu below, which returns early while inTray is false,
            // and before the balloon call, which checks it.
            this.inTray = true;

            // dispose previously allocated instances
            if (this.trayInstance != null)
            {
                // A repeated call replaces the old tray instance, so only one tray icon exists at
                // a time.
                this.trayInstance.ContextMenuStrip = null;
                this.trayInstance.Dispose();
            }

            this.trayInstance = TrayMinimizer.EnableMinimizeToTray(this.window);
            this.trayInstance.ContextMenuStrip = this.contextMenu;
            
            // set context menu values on load
            UpdateTrayContextMenu();

            if (this.contextMenu != null)
                this.trayInstance.ContextMenuStrip = this.contextMenu;

            // minimize the window - allow anything listening for state changes to handle tray badging etc
            this.window.WindowState = WindowState.Minimized;

            // show notification that radio tuna was minimized to tray
            if (!Settings.Default.MinimizeBalloonShown)
            {
                // This runs after WindowState is set to Minimized, because the balloon overloads
                // show nothing unless the window is minimized and in the tray. The setting is
                // saved so this notice appears only once across runs.
                this.UpdateBalloonMessage("Radio Tuna", "Minimized to tray");

                Settings.Default.MinimizeBalloonShown = true;

                Settings.Default.Save();
            }
        }

        ~TrayManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing. The flag makes a second Dispose call a no-op.
            if (!disposing || this.disposed)
                return;

            this.disposed = true;

            if (this.trayInstance != null)
            {
                this.trayInstance.Dispose();
            }
        }

        /// <summary>
        /// Update the tray badge balloon message.
        /// Will only show if form is minimized to tray.
        /// </summary>
        public void UpdateBalloonMessage()
        {
            // The song is read once so the null check and the text built below use the same value.
            SongInfo song = this.tuner.Song;

            // only show if window is minimized to tray, context menu is not open and song info is defined
            if (this.window.WindowState == WindowState.Minimized && this.inTray && song != null && !this.isContextMenuVisible)
            {
                string message;

                // will show artist and track if available. Otherwise, show full track name.
                if (song.HasArtistAndTrack)
                    message = song.Artist + " - " + song.Track;
                else
                    message = song.FullTrackName;

                // If the song has neither artist and track nor a full track name, no balloon is
                // shown.
                if (message != null)
                    this.trayInstance.UpdateBalloonMessage(this.tuner.CurrentStationName, message);
            }
        }

        /// <summary>
        /// Update the tray badge balloon message.
        /// Will only show if form is minimized to tray.
        /// </summary>
        /// <param name="message">Message to show in tray balloon.</param>
        public void UpdateBalloonMessage(string message)
        {
            // only show if window is minimized to tray and context menu is not open
            if (this.window.WindowState == WindowState.Minimized && this.inTray && !this.isContextMenuVisible)
            {
                // No title is given, so only the message text is shown.
                this.trayInstance.UpdateBalloonMessage("", message);
            }
        }

        /// <summary>
        /// Update the tray balloon message, specifying optional title if required.
        /// Will only show if form is minimized to tray.
        /// </summary>
        /// <param name="title">Title to show in tray balloon.</param>
        /// <param name="message">Message to show in tray balloon.</param>
        public void UpdateBalloonMessage(string title, string message)
        {
            // only show if window is minimized to tray and context menu is not open
            if (this.window.WindowState == WindowState.Minimized && this.inTray && !this.isContextMenuVisible)
            {
                this.trayInstance.UpdateBalloonMessage(title, message);
            }
        }
    }
}
