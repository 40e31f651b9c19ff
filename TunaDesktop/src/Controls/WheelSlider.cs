/*
 * Slider whose mouse wheel moves the value by a share of its range, clamped to Minimum and
 * Maximum.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace TunaDesktop.Controls
{
    class WheelSlider : Slider
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            double value = Value;
            // For example, with a range of 0 to 10, one notch (Delta 120) adds 1.2.
            value += (Maximum - Minimum) * e.Delta / 1000;
            value = Math.Max(Math.Min(Maximum, value), Minimum);
            Value = value;
        }
    }
}
