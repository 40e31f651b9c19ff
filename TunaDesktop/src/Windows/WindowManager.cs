using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TunaDesktop.Windows
{
    /// <summary>
    /// Manages non-main windows, such as the Settings window.
    /// </summary>
    public class WindowManager
    {
        private bool isDialogShown;
        private HashSet<Window> windows;

        public WindowManager()
        {
            windows = new HashSet<Window>();
        }

        /// <summary>
        /// Shows a non-main window.
        /// </summary>
        /// <param name="window">Window to show.</param>
        public void ShowWindow(Window window)
        {
            // If we show a window, then the main window is likely the parent of the new window.
            CloseDialogs();

            // The handler is attached only on first registration, so showing the same window again
            // doesn't stack up duplicate handlers.
            if (windows.Add(window))
            {
                window.IsVisibleChanged += (s, e) =>
                {
                    // Recomputed from every registered window, so the flag stays true until all of
                    // them are hidden.
                    IsDialogShown = windows.Any(wind => wind.Visibility == Visibility.Visible);
                };
            }

            // Center window relative to parent if it has one.
            var parent = window.Owner;
            if (parent != null)
            {
                // Centres on the owner using Width/Height, then floors to whole units. For
                // example, an owner at Left 100 with width 800 and a 300-wide window gives Left
                // 350.
                window.Left = Math.Floor(parent.Left + (parent.Width - window.Width) / 2);
                window.Top = Math.Floor(parent.Top + (parent.Height - window.Height) / 2);
            }

            window.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gets whether or not an dialog window is showing.
        /// </summary>
        public bool IsDialogShown
        {
            get { return isDialogShown; }
            private set
            {
                // The event is raised only on an actual change, so repeated visibility toggles
                // that leave the overall state unchanged stay silent.
                if (isDialogShown != value)
                {
                    isDialogShown = value;
                    DialogShowingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Event that fires when dialog showing state changed.
        /// </summary>
        public event EventHandler DialogShowingChanged;

        /// <summary>
        /// Hides rather than closes, so the windows stay registered and can be shown again by
        /// ShowWindow.
        /// </summary>
        public void CloseDialogs()
        {
            foreach (Window window in windows)
            {
                window.Visibility = Visibility.Hidden;
            }
        }
    }
}
