/*
 * A TextBlock that spreads its characters apart by a Tracking amount using TextEffects, then
 * shifts the whole block back by the added width. Text writes go through this class's own Text
 * dependency property, whose callback copies the value into the base TextBlock text and reapplies
 * tracking. Tracking changes reapply it directly.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TunaDesktop.Controls
{
    class TrackingTextBlock : TextBlock
    {
        public static readonly DependencyProperty TrackingProperty = DependencyProperty.Register("Tracking", typeof(double), typeof(TrackingTextBlock), new UIPropertyMetadata(0.0, TrackingPropertyChanged));
        public double Tracking
        {
            get { return (double)GetValue(TrackingProperty); }
            set { SetValue(TrackingProperty, value); }
        }

        /// <summary>
        /// Reads the base TextBlock.TextProperty, which is what renders and what SetTracking
        /// measures. Writes go through this class's TextProperty, whose callback copies them there.
        /// </summary>
        public new string Text
        {
            get { return (string) GetValue(TextBlock.TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void TextPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var txt = o as TrackingTextBlock;
            if (txt == null) return;
            txt.SetValue(TextBlock.TextProperty, e.NewValue);
            txt.SetTracking(txt.Tracking);
        }

        private static void TrackingPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var txt = o as TrackingTextBlock;
            // Empty text is skipped here; the next Text change reapplies the current Tracking.
            if (txt == null || string.IsNullOrEmpty(txt.Text)) return;
            txt.SetTracking((double)e.NewValue);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string), typeof (TrackingTextBlock),
            new UIPropertyMetadata("", TextPropertyChanged));

        /// <summary>
        /// Shared by every effect, so changing its X moves all of them without rebuilding the list.
        /// </summary>
        private TranslateTransform _Tracking = new TranslateTransform();
        private TranslateTransform _TrackingAlignment = new TranslateTransform();
        private List<TextEffect> _TrackingEffects = new List<TextEffect>();
        /// <summary>
        /// The text length the effects were last built for; it starts at 0, so empty text needs no
        /// effects.
        /// </summary>
        private int _LastTrackingTextLength;

        void SetTracking(double value)
        {
            _Tracking.X = value;
            // Example: tracking 2 on "abc" gives an offset of -6.
            _TrackingAlignment.X = -value * Text.Length;

            // When only the tracking changes, the effect list is kept and only the two transforms
            // above are updated.
            if (_LastTrackingTextLength == Text.Length) return;

            // When the text shrinks, effects are dropped from the end and removed from TextEffects
            // as well.
            while (_TrackingEffects.Count > Text.Length)
            {
                TextEffects.Remove(_TrackingEffects[_TrackingEffects.Count - 1]);
                _TrackingEffects.RemoveAt(_TrackingEffects.Count - 1);
            }
            _LastTrackingTextLength = Text.Length;

            // Effect i gets PositionCount i, so "abc" yields counts 0, 1 and 2, all using
            // _Tracking.
            for (int i = _TrackingEffects.Count; i < Text.Length; i++)
            {
                var te = new TextEffect()
                {
                    PositionCount = i,
                    Transform = _Tracking
                };
                _TrackingEffects.Add(te);
                TextEffects.Add(te);
            }
            RenderTransform = _TrackingAlignment;
        }
    }
}
