/*
 * Swaps between a scrolling marquee text and a station search box, raising StationSelected when
 * the box reports a pick. ForceSearchMode pins the search box on screen, so requests to return to
 * the marquee are ignored while it is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TunaDesktop.Models;
namespace TunaDesktop.Controls.MarqueeSearch.SubControls
{
	public partial class StationSearch : UserControl
	{
		public event Action<object, StationInfo> StationSelected;
		bool forceSearchMode = false;
		public StationSearch ()
		{
			InitializeComponent ();
			canMain.Width = Width;
			canMain.Height = Height;
			searchBox.StationSelected += (sender, station) => {
				ShowSearch (false);
				// Copying the delegate first keeps a handler removed between the null check and
				// the call from causing a null invocation.
				var handler = StationSelected;
				if (handler != null) {
					handler (sender, station);
				}
			};
			searchBox.FocusLeave += (sender, e) => ShowSearch (false);
		}

		public bool ForceSearchMode
		{
			get { return forceSearchMode; }
			set
			{
				if (value == forceSearchMode) {
					return;
				}
				forceSearchMode = value;
				// Turning the mode off reverts to the marquee, since forceSearchMode is already
				// false when ShowSearch checks it; focus is not taken either way.
				ShowSearch (value, false);
			}
		}

		void MouseUpHandler (object sender, MouseButtonEventArgs e)
		{
			ShowSearch ();
		}

		public string MarqueeContent
		{
			get { return marqueeText.MarqueeContent; }
			set { marqueeText.MarqueeContent = value; }
		}

		void MouseDownHandler (object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		public void ShowSearch (bool show = true, bool focus = true)
		{
			if (show) {
				marqueeText.Visibility = Visibility.Collapsed;
				searchBox.Visibility = Visibility.Visible;
				if (focus) {
					searchBox.FocusText ();
				}
			} else {
				if (!forceSearchMode) {					
					marqueeText.Visibility = Visibility.Visible;
					searchBox.Visibility = Visibility.Collapsed;
					searchBox.QueryText.Clear ();
				}
			}
		}
	}
}
