using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows;

namespace TunaDesktop.Dialogs
{
    /// <summary>
    /// Offers a newer version; its button opens the player's download page. MainWindow shows it
    /// through the WindowManager, or calls ForceUpdate when the update is required.
    /// </summary>
    public partial class UpdateDialog
    {
        private bool forced;

        public UpdateDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A required update: the dialog can't be put off, and the program closes once the
        /// download page is opened.
        /// </summary>
        public void ForceUpdate()
        {
            forced = true;
            MessageText.Text = "This version of ObmeVik is out of date. Please download and install the new version.";
            LaterButton.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Collapsed;
            ShowDialog();
            Owner.Close();
        }

        private void OnDownloadClick(object sender, RoutedEventArgs e)
        {
            var webRoot = ConfigurationManager.AppSettings["webRoot"];
            Uri junk;
            if (webRoot == null || !Uri.TryCreate(webRoot, UriKind.Absolute, out junk))
            {
                throw new Exception("No/bad webRoot in config");
            }

            Process.Start(webRoot + "OnlineRadioPlayer/Intro");

            if (forced)
                DialogResult = true;
            else
                Visibility = Visibility.Hidden;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides instead of closing, like the other dialogs, so it can be shown again; a forced one
        /// closes only through the download button.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (forced && DialogResult == true)
                return;
            e.Cancel = true;
            if (!forced)
                Visibility = Visibility.Hidden;
        }
    }
}
