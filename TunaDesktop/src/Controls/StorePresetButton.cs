/*
 * A button whose label shows whether a preset is being stored, and whose Enabled setter also sets
 * its colour, its tooltip and the real IsEnabled state.
 */
using System.Windows.Media;

namespace TunaDesktop.Controls
{
    class StorePresetButton : System.Windows.Controls.Button
    {
        public StorePresetButton()
        {
        }

        private bool storeMode;

        private readonly Brush disabledBrush = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));

        /// <summary>
        /// The label is rewritten on every set, even when the value has not changed.
        /// </summary>
        public bool StoreMode {
            get { return storeMode; }
            set {
                storeMode = value;
                Content = storeMode ? "cancel storing" : "store station";
            }
        }

        private bool enabled;

        /// <summary>
        /// Disabling also forces StoreMode off, so a disabled button never keeps its "cancel
        /// storing" label.
        /// </summary>
        public new bool Enabled
        {
            get { return enabled; }
            set {
                enabled = value;
                if (!enabled)
                {
                    StoreMode = false;
                    Foreground = disabledBrush;
                    ToolTip = null;
                }
                else
                {
                    Foreground = Brushes.White;
                    ToolTip = "Store current station as a preset";
                }

                IsEnabled = enabled;
            }
        }
    }
}
