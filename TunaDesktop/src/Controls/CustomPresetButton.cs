using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TunaDesktop.Controls
{
    /// <summary>
    /// One preset slot. Its template (PresetsContainerControl.xaml) holds the Grids "unselected"
    /// and "selected" and the Ellipse "blink" that PresetsContainerControl flashes in store mode.
    /// </summary>
    public class CustomPresetButton : ToggleButton
    {
        private readonly Brush disabledBrush = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));

        private bool enabled;

        public CustomPresetButton()
        {
            // A tooltip must be present for ToolTipOpening to be raised; its text is asked for then.
            ToolTip = string.Empty;
        }

        /// <summary>
        /// Gives the tooltip text as the tooltip opens; null shows none.
        /// </summary>
        public Func<string> TipMethod { get; set; }

        /// <summary>
        /// Greys the slot out and makes it unclickable, like StorePresetButton.Enabled.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                Foreground = enabled ? Brushes.White : disabledBrush;
                IsEnabled = enabled;
            }
        }

        /// <summary>
        /// A click only selects: a selected preset is left selected, as with radio buttons.
        /// </summary>
        protected override void OnToggle()
        {
            if (IsChecked != true)
                IsChecked = true;
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            string tip = TipMethod == null ? null : TipMethod();
            if (tip == null)
                e.Handled = true;
            else
                ToolTip = tip;
            base.OnToolTipOpening(e);
        }
    }
}
