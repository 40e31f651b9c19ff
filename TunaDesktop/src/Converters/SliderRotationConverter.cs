/*
 * Turns a slider value into a knob angle from -150 to 150 degrees across the slider's range.
 * Example: for a range of 0 to 10, a value of 5 gives 0.5*300-150 = 0. ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace TunaDesktop.Converters
{
	public class SliderRotationConverter : IValueConverter
    {
        readonly Slider slider;

        public SliderRotationConverter(Slider slider)
        {
            this.slider = slider;
        }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		    var valueDouble = (double) value;
		    const int maxRotation = 300;
			return (valueDouble - slider.Minimum)/(slider.Maximum - slider.Minimum)*maxRotation - maxRotation/2.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
