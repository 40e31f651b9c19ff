/*
 * Presents a Slider as a rotary knob whose Value stays in step with the slider both ways, with the
 * slider value bound through a converter to the dial's rotation angle. Pressing the dial opens a
 * popup holding the slider, the wheel nudges the value, and double clicks reset it. The popup
 * handlers run as a cycle: press opens it, main window mouse up lets it close, and closing re-arms
 * the press.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Shapes;
using TunaDesktop.Converters;

namespace TunaDesktop.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	///     Interaction logic for Knob.xaml
	/// </summary>
	public partial class Knob : INotifyPropertyChanged
	{
		#region Label Property

		// Expose a .NET property via the dependency property
		public string Label
		{
			get { return (string) GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		// Define the Label Dependency property you can data bind against etc
		public static readonly DependencyProperty LabelProperty =
			DependencyProperty.Register("Label", typeof (string), typeof (Knob),
				new UIPropertyMetadata(string.Empty, (d, e) =>
				{
					var knob = (Knob) d;
					knob.label.Text = (string) e.NewValue;
				}));

		#endregion

		public Knob()
		{
			InitializeComponent();
			Loaded += (sender, args) =>
			{
				var converter = new SliderRotationConverter(Slider);
				var binding = new System.Windows.Data.Binding
				{
					Path = new PropertyPath("Value"),
					Source = Slider,
					Converter = converter
				};
				System.Windows.Data.BindingOperations.SetBinding(knobRotateTransform, RotateTransform.AngleProperty, binding);
				// The Value callback then sets the slider to the number it already holds, which
				// raises no further ValueChanged, so the loop stops.
				Slider.ValueChanged += (s, e) => Value = e.NewValue;
				Slider.MouseDoubleClick += (s, e) => Reset();
			};
			KnobDial.MouseDown += OnKnobMouseDown;
			label.MouseDown += (s, e) =>
			{
				if (e.ClickCount == 2)
				{
					Reset();
				}
			};
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			var val = Slider.Value;
			// A wheel notch of Delta 120 over a 0 to 100 range moves 100*120/1000 = 12 before
			// clamping to the slider bounds.
			val += (Slider.Maximum - Slider.Minimum)*e.Delta/1000.0;
			val = Math.Max(Math.Min(Slider.Maximum, val), Slider.Minimum);
			Value = val;
		}

		#region Value Property

		// Expose a .NET property via the dependency property
		public double Value
		{
			get { return (double) GetValue(ValueProperty); }
			set
			{
				// PropertyChanged fires only through this setter, not when the property changes by
				// binding.
				SetValue(ValueProperty, value);
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs("Value"));
				}
			}
		}

		// Define the Value Dependency property you can data bind against etc
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof (double), typeof (Knob),
				new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.AffectsRender,
					(d, e) =>
					{
						var knob = (Knob) d;
						knob.Slider.Value = (double) e.NewValue;
					}));

		private void OnKnobMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Detaching stops further presses re-running this while the popup is open;
			// SliderPopup_Closed reattaches it.
			KnobDial.MouseDown -= OnKnobMouseDown;
			Application.Current.MainWindow.MouseUp += OnMainWindowMouseUp;
			SliderPopup.IsOpen = true;
			e.Handled = true;
		}

		private void OnMainWindowMouseUp(object sender, MouseButtonEventArgs e)
		{
			Application.Current.MainWindow.MouseUp -= OnMainWindowMouseUp;
			// A later click outside now closes the popup, which fires the re-arming handler.
			SliderPopup.StaysOpen = false;
			SliderPopup.Closed += SliderPopup_Closed;
		}

		private void SliderPopup_Closed(object sender, EventArgs e)
		{
			SliderPopup.Closed -= SliderPopup_Closed;
			KnobDial.MouseDown += OnKnobMouseDown;
			// Restored so the next press opens a popup that stays open until release.
			SliderPopup.StaysOpen = true;
		}

		#endregion

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void Reset()
		{
			// Midpoint of the range, e.g. minimum 0 and maximum 10 gives 5.
			Value = Slider.Minimum + (Slider.Maximum - Slider.Minimum)/2.0;
		}
	}
}
