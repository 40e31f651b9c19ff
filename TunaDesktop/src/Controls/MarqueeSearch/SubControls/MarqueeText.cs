using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TunaDesktop.Controls.MarqueeSearch.SubControls
{
    /// <summary>
    /// One line of text that scrolls across when it is wider than the control.
    /// </summary>
    public class MarqueeText : Canvas
    {
        // Scrolling speed in device-independent pixels per second
        private const double SPEED = 40;

        private readonly TextBlock text = new TextBlock();
        private readonly TranslateTransform offset = new TranslateTransform();
        private string marqueeContent;

        public MarqueeText()
        {
            ClipToBounds = true;
            text.RenderTransform = offset;
            Children.Add(text);
            SizeChanged += (s, e) => UpdateScrolling();
        }

        /// <summary>
        /// May be set from any thread; the text is changed on the control's own.
        /// </summary>
        public string MarqueeContent
        {
            get { return marqueeContent; }
            set
            {
                marqueeContent = value;
                Dispatcher.InvokeOrExecute(() =>
                {
                    text.Text = value;
                    UpdateScrolling();
                });
            }
        }

        /// <summary>
        /// As high as the text, and no wider than it is given, so a long text does not widen the
        /// window.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            return new Size(0, text.DesiredSize.Height);
        }

        private void UpdateScrolling()
        {
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double textWidth = text.DesiredSize.Width;

            if (textWidth <= ActualWidth)
            {
                offset.BeginAnimation(TranslateTransform.XProperty, null);
                offset.X = 0;
                return;
            }

            // Enters from the right edge and leaves at the left, over and over.
            var scroll = new DoubleAnimation(ActualWidth, -textWidth,
                                             TimeSpan.FromSeconds((ActualWidth + textWidth) / SPEED))
                         {
                             RepeatBehavior = RepeatBehavior.Forever
                         };
            offset.BeginAnimation(TranslateTransform.XProperty, scroll);
        }
    }
}
