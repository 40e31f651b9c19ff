using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace TunaDesktop.WindowsInterop {
    /// <summary>
    /// Methods to determine if a window supports minimizing to taskbar
    /// and to minimzie these windows to the notify icon
    /// </summary>
    public static class TrayMinimizer {
        /// <summary>
        /// One instance per window, created on first use. An instance is dropped from here when its
        /// window is restored, or when minimize-to-tray is disabled.
        /// </summary>
        private static Dictionary<Window, MinimizeToTrayInstance> _minimizeInstances;

        /// <summary>
        /// Enables minimizing a window to the tasktray instead of normally to the taskbar
        /// </summary>
        /// <param name="window">The window which should be minimized to the tasktray</param>
        public static MinimizeToTrayInstance EnableMinimizeToTray(Window window) {
            // Is instance for this window already present
            if (MinimizeInstances.ContainsKey(window)) {
                // The existing instance is returned without calling Enable again, so StateChanged
                // never gets a second handler.
                return MinimizeInstances[window];
            }

            // The constructor already builds the NotifyIcon, but it stays hidden until the window
            // is minimized.
            var mini = new MinimizeToTrayInstance(window);
            mini.Enable();
            MinimizeInstances.Add(window, mini);

            return mini;
        }

        /// <summary>
        /// Disables minimizinga  window to the tasktray instead of normally to the taskbar
        /// </summary>
        /// <param name="window">The window which should not be minimized to the tasktray anymore</param>
        public static void DisableMinimizeToTray(Window window) {
            // Is instance for this window already present
            if (!MinimizeInstances.ContainsKey(window)) {
                return;
            }

            // Disable only detaches the StateChanged handler. The icon is released through
            // CleanUpNotifyIcon or Dispose.
            var mini = MinimizeInstances[window];
            mini.Disable();
            MinimizeInstances.Remove(window);
        }

        #region Properties

        private static Dictionary<Window, MinimizeToTrayInstance> MinimizeInstances {
            get {
                if (_minimizeInstances == null) {
                    _minimizeInstances = new Dictionary<Window, MinimizeToTrayInstance>();
                }
                return _minimizeInstances;
            }
            set {
                _minimizeInstances = value;
            }
        }

        #endregion

        public sealed class MinimizeToTrayInstance : IDisposable {

            // Balloon tip timeout in milliseconds
            private const int BALLOON_DISPLAY_TIME = 100;
        
        
            private Window _window;
            private WinForms.NotifyIcon _notifyIcon;
            private static Icon icon;

            private WinForms.ContextMenuStrip contextMenuStrip;

            volatile bool disposed = false;

            /// <summary>
            /// Loads one icon, shared by every instance, from trayIcon.ico beside the entry
            /// assembly. If that file is missing, Icon.ExtractAssociatedIcon throws, and the first
            /// use of this type fails with TypeInitializationException.
            /// </summary>
            static MinimizeToTrayInstance() {
                string loc = Assembly.GetEntryAssembly().Location;
                string dir = Path.GetDirectoryName(loc);
                string trayiconPath = Path.Combine(dir, "trayIcon.ico");
                icon = Icon.ExtractAssociatedIcon(trayiconPath);
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Initializes a new MinimizeToTray-Instance, binds it to the specified window
            /// </summary>
            /// <param name="window">The window which should be handled</param>
            public MinimizeToTrayInstance(Window window) {
                if (window == null) {
                    throw new ArgumentException("window parameter is null.");
                }

                // Bind to instance
                _window = window;

                // Create tray icon
                _notifyIcon = CreateNotifyIcon();
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Enables the "MinimizeToTray" behavior for the window which
            /// was passed to the constructor of this instance
            /// </summary>
            public void Enable() {
                _window.StateChanged += HandleStateChanged;
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Disables the "MinimizeToTray" behavior for the window which
            /// was passed to the constructor of this instance
            /// </summary>
            public void Disable() {
                _window.StateChanged -= HandleStateChanged;
            }

            // --------------------------------------------------------------
            private void HandleStateChanged(object sender, EventArgs e) {
                if (_window != null) {
                    // Check if window state has changed to MINIMIZED
                    bool minimized = _window.WindowState == WindowState.Minimized;
                    if (minimized) {
                        _window.ShowInTaskbar = false;
                        if (_notifyIcon != null) {
                            _notifyIcon.Visible = true;
                        }
                    } else {
                        // Check if window state has changed to NOT MINIMIZED
                        _window.ShowInTaskbar = true;
                        // Restoring the window makes this instance single-use. It is unhooked and
                        // removed from the registry, and its icon is disposed. To get tray
                        // behaviour again, call EnableMinimizeToTray, which creates a fresh
                        // instance.
                        TrayMinimizer.DisableMinimizeToTray(_window);
                        if (_notifyIcon != null) {
                            CleanUpNotifyIcon();
                        }
                    }
                }
            }

            // --------------------------------------------------------------
            private WinForms.NotifyIcon CreateNotifyIcon() {
                // contextMenuStrip is still null while the constructor runs, so a menu only
                // reaches the icon later through the ContextMenuStrip setter.
                _notifyIcon = new WinForms.NotifyIcon() {
                    Icon = icon,
                    Text = "Radio Tuna",
                    ContextMenuStrip = contextMenuStrip
                };

                _notifyIcon.MouseClick += HandleNotifyIconClicked;
                _notifyIcon.BalloonTipClicked += HandleNotifyBalloonClicked;
                return _notifyIcon;
            }

            // --------------------------------------------------------------
            private void CleanUpNotifyIcon() {
                // Hiding the icon before disposing removes it from the tray at once. Setting the
                // field to null lets the other null checks skip an icon that has been cleaned up.
                if (_notifyIcon != null) {
                    _notifyIcon.Visible = false;
                    _notifyIcon.MouseClick -= HandleNotifyIconClicked;
                    _notifyIcon.BalloonTipClicked -= HandleNotifyBalloonClicked;

                    // Dispose NotifyIcon's ContextMenuStrip's IDisposable items.
                    if (_notifyIcon.ContextMenuStrip != null) {
                        // The items are copied to a list first, because disposing a ToolStripItem
                        // removes it from its owner's Items while that collection is being
                        // enumerated.
                        var items = _notifyIcon.ContextMenuStrip.Items.Cast<WinForms.ToolStripItem>().ToList();
                        foreach (var item in items) {
                            if (item != null) item.Dispose();
                        }
                    }

                    // Dispose NotifyIcon's ContextMenuStrip.
                    if (_notifyIcon.ContextMenuStrip != null) {
                        _notifyIcon.ContextMenuStrip.Dispose();
                    }

                    _notifyIcon.Dispose();
                    _notifyIcon = null;
                }
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Handles all the mouse click events for the notifyIcon.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void HandleNotifyIconClicked(object sender, WinForms.MouseEventArgs e) {
                // Only the left button restores the window. The right button is left to the
                // context menu.
                if (e.Button == WinForms.MouseButtons.Left) {
                    _window.WindowState = WindowState.Normal;
                }
            }

            // --------------------------------------------------------------
            void HandleNotifyBalloonClicked(object sender, EventArgs e) {
                WinForms.MouseEventArgs me = e as WinForms.MouseEventArgs;
                // NotifyIcon raises this with plain EventArgs, which restore the window. Mouse args
                // restore it only for the left button.
                if (me == null || me.Button == WinForms.MouseButtons.Left) {
                    _window.WindowState = WindowState.Normal;
                }
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Display a balloon message to the user.
            /// </summary>
            /// <param name="message"></param>
            public void UpdateBalloonMessage(string title, string message) {
                // A null, empty or whitespace message shows no balloon and leaves the tooltip
                // unchanged.
                if (string.IsNullOrWhiteSpace(message)) return;
                    
                // Show balloon tip only when window is hidden
                bool hidden = _window.WindowState == WindowState.Minimized;

                // check the user's preference.
                bool userWantsMessages = Properties.Settings.Default.ShowTrayNotifications;
                if (hidden && userWantsMessages) {
                    // Limit the amount of chars for ballon tip
                    _notifyIcon.BalloonTipText = TrimString(message, 30);
                    _notifyIcon.BalloonTipTitle = TrimString(title ?? string.Empty, 24);

                    _notifyIcon.BalloonTipIcon = WinForms.ToolTipIcon.None;
                    // The OS applies its own minimum and maximum timeout, so the balloon is not
                    // limited to 100 ms.
                    _notifyIcon.ShowBalloonTip(BALLOON_DISPLAY_TIME);

                    // Update tooltip text (has max. 63 chars shown)
                    if (!string.IsNullOrWhiteSpace(title)) {
                        var newMessage = "Radio Tuna" + Environment.NewLine + message;
                        // NotifyIcon.Text throws ArgumentException above 63 chars. "Radio Tuna"
                        // plus the newline uses 12, so a message of up to 51 chars fits whole. A
                        // longer one keeps its first 48 chars plus "...".
                        _notifyIcon.Text = TrimString(newMessage, 63);
                    }
                }
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Trim the given text to the passed max length
            /// </summary>
            /// <param name="origString">in: String to be trimmed</param>
            /// <param name="maxLen">in: Max. length of the returned string</param>
            /// <returns></returns>
            private static string TrimString(string origString, int maxLen) {
                // Requires a non-null string and maxLen of at least 3, because Substring takes
                // maxLen - 3 chars. For example, maxLen 24 and 30 chars give 21 chars plus "...".
                if (origString.Length > maxLen) {
                    return origString.Substring(0, maxLen - 3) + "...";
                } else {
                    return origString;
                }
            }

            public WinForms.ContextMenuStrip ContextMenuStrip {
                get {
                    return contextMenuStrip;
                }
                set {
                    contextMenuStrip = value;
                    // The icon was built before any menu existed, so the menu must be pushed onto
                    // it here.
                    _notifyIcon.ContextMenuStrip = contextMenuStrip;
                } 
            }

            #region IDisposable implementation

            /// <summary>
            /// Dispose all ressources
            /// </summary>
            public void Dispose() {
                Dispose(true);
                // Cleanup has already run, so the finalizer would only repeat it.
                GC.SuppressFinalize(this);
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Finalizes an instance of the <see cref="MinimizeToTrayInstance"/> class.
            /// </summary>
            ~MinimizeToTrayInstance() {
                Dispose(false);
            }

            // --------------------------------------------------------------
            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
            void Dispose(bool disposing) {
                // Only an explicit Dispose cleans up. A finalizer call does nothing, and the
                // disposed flag turns repeat calls into no-ops.
                if (disposing && !this.disposed) {
                    disposed = true;
                    CleanUpNotifyIcon();
                }
            }
            #endregion
        }
    }
}
