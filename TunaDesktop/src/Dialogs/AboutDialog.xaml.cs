/*
 * Backs an About dialog that exposes the webRoot app setting and the stored current version for
 * binding, and opens web pages through the system's default handler. It hides itself instead of
 * closing, so the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Configuration;
using System.Diagnostics;

namespace TunaDesktop.Dialogs
{
    public partial class AboutDialog
    {
        public String WebRoot
        {
            get { return ConfigurationManager.AppSettings["webRoot"]; }
        }

        public AboutDialog()
        {
            InitializeComponent();
        }

        private void OnGoToObmeVikClick(object sender, EventArgs e)
		{
 		    var webRoot = ConfigurationManager.AppSettings["webRoot"];
            Uri junk;
            // Absolute-URI parsing rejects relative or malformed values before Process.Start
            // receives the string.
            if (webRoot == null || !Uri.TryCreate(webRoot, UriKind.Absolute, out junk))
            {
                throw new Exception("No/bad webRoot in config");
            }
            
            Process.Start(webRoot);
		}

        private void OnSendFeedbackClick(object sender, EventArgs e)
        {
            Process.Start("http://feedback.example/forums/110043-desktop-player");
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            // Cancelling keeps the window object alive; it is only hidden, never actually closed.
            e.Cancel = true;
        }

        private void CloseAboutHandler(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        public String VersionText
        {
            get { return Properties.Settings.Default.CurrentVersion; }
        }
    }
}
