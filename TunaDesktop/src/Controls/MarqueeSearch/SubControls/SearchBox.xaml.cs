using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using StreamLib;
using StreamLib.Json;
using TunaDesktop.Models;

namespace TunaDesktop.Controls.MarqueeSearch.SubControls
{
    /// <summary>
    /// A station name box: each change of the text asks the web service for the stations whose
    /// name contains it and lists them below; picking one raises StationSelected.
    /// </summary>
    public partial class SearchBox : UserControl
    {
        public event Action<object, StationInfo> StationSelected;
        public event EventHandler FocusLeave;

        private readonly Downloader downloader = new Downloader();
        private readonly string searchUrlTemplate;

        public SearchBox()
        {
            InitializeComponent();

            searchUrlTemplate = ConfigurationManager.AppSettings["webRoot"] + "StationSearch/GetStationsForName?name={0}";

            // The result list is in a popup, which still counts as within this control.
            IsKeyboardFocusWithinChanged += (s, e) =>
            {
                if (IsKeyboardFocusWithin)
                    return;
                resultsPopup.IsOpen = false;
                var handler = FocusLeave;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            };
        }

        public void FocusText()
        {
            // Deferred, since the box has usually just been made visible
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                QueryText.Focus();
                QueryText.SelectAll();
            }));
        }

        private void OnQueryChanged(object sender, TextChangedEventArgs e)
        {
            string query = QueryText.Text.Trim();
            if (query.Length == 0)
            {
                resultsPopup.IsOpen = false;
                resultsList.ItemsSource = null;
                return;
            }

            var uri = new Uri(string.Format(searchUrlTemplate, Uri.EscapeDataString(query)));
            downloader.FetchString(uri, (data, exception) => Dispatcher.InvokeOrExecute(() =>
            {
                // An answer to an older text, arriving late, is dropped.
                if (exception != null || query != QueryText.Text.Trim())
                    return;
                var stations = data.DeserializeJson<StationInfo[]>();
                resultsList.ItemsSource = stations;
                resultsPopup.IsOpen = stations.Length > 0;
            }));
        }

        private void OnQueryKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    if (resultsList.SelectedIndex < resultsList.Items.Count - 1)
                        resultsList.SelectedIndex++;
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (resultsList.SelectedIndex > 0)
                        resultsList.SelectedIndex--;
                    e.Handled = true;
                    break;
                case Key.Enter:
                    // Enter takes the highlighted station, else the first one found
                    Pick((resultsList.SelectedItem ?? (resultsList.Items.Count > 0 ? resultsList.Items[0] : null)) as StationInfo);
                    e.Handled = true;
                    break;
            }
        }

        private void OnResultClick(object sender, MouseButtonEventArgs e)
        {
            var item = ItemsControl.ContainerFromElement(resultsList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
                return;
            // Handled, so the click does not reach StationSearch, which would open the search again.
            e.Handled = true;
            Pick(item.DataContext as StationInfo);
        }

        private void Pick(StationInfo station)
        {
            if (station == null)
                return;
            resultsPopup.IsOpen = false;
            var handler = StationSelected;
            if (handler != null)
                handler(this, station);
        }
    }
}
