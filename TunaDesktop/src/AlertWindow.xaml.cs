/*
 * Shows a message in a modal window centred over the application's main window; Alert builds the
 * window, sets its text block and blocks the caller until the window closes.
 */
using System.Windows;

namespace TunaDesktop
{
    public partial class AlertWindow
    {
        public AlertWindow()
        {
            InitializeComponent();
        }

        public static void Alert(string message)
        {
            var dialog = new AlertWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                AlertText =
                {
                    Text = message
                }
            };

            // ShowDialog returns only after the window closes, for example through OnCloseWindow.
            dialog.ShowDialog();
        }

        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
