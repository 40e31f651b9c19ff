/*
 * Application entry point that lets only one process run at a time. Main builds and runs the WPF
 * app only when registration under a fixed key succeeds, and cleans up the single-instance state
 * after Run returns. Startup hooks unhandled exceptions in the app domain so they are logged and
 * posted as a text report to the configured web root. It also upgrades settings and can switch to
 * software rendering. When a later launch signals this instance, it shows a wait message if the
 * app has not been activated yet, then restores the main window.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;

using NLog;

using TunaDesktop.Versioning;
using TunaDesktop.WindowsInterop;
using TunaDesktop.Controls.MarqueeSearch.SubControls;
using System.Windows.Interop;
using System.Windows.Media;

namespace TunaDesktop
{
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Key handed to SingleInstance to tell whether another process already holds it, so every
        /// launch must use the same value.
        /// </summary>
        private const string Unique = "ObmeVik_7D2BC304-7347-4FDD-8259-07D2D544D7B0";

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static Stopwatch sw = Stopwatch.StartNew();

        /// <summary>
        /// Set on first activation. Until then, a later launch also gets a "starting" message
        /// instead of only a window restore.
        /// </summary>
        volatile bool started = false;
        /// <summary>
        /// Stops several wait boxes from stacking up when launches arrive while one box is still
        /// open.
        /// </summary>
        volatile bool messageBoxShowing = false;

        [STAThread]
        public static void Main()
        {
            // Only the first instance builds and runs the App. For any later launch, Main returns
            // without creating a window.
            if (IsFirstInstance())
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        private static bool IsFirstInstance()
        {
            return SingleInstance<App>.InitializeAsFirstInstance(Unique);
        }

        protected override void OnActivated(EventArgs e)
        {
            started = true;

            base.OnActivated(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered first in startup, so an exception thrown while upgrading settings is
            // reported too.
            AppDomain.CurrentDomain.UnhandledException += (sender, e1) =>
            {
                // ExceptionObject need not be an Exception. Objects of other types are neither
                // logged nor sent.
                Exception exception = e1.ExceptionObject as Exception;

                if (exception != null)
                {
                    logger.FatalException("UnhandledException : ", exception);
                    SendException(exception);
                }
            };

            // Runs before UseSwRendering is read, so the flag is taken from the upgraded settings.
            SettingsMgr.UpgradeSettingsIfRequired();

            if (TunaDesktop.Properties.Settings.Default.UseSwRendering)
            {
                // This is a process-wide switch, so it affects every window the app opens.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
        }

        /// <summary>
        /// Posts the report as three form fields, exceptionData, assemblyVersion and appName, and
        /// reads and discards the response body. A failure to create the request or get the
        /// response ends the method quietly.
        /// </summary>
        private static void SendException(Exception exception)
        {
            var assemblyName = Assembly.GetEntryAssembly().GetName();
            string appName = assemblyName.Name;
            string version = assemblyName.Version.ToString();

            string exceptionData = BuildExceptionMessage(exception);

            if (exceptionData == null)
            {
                // Failed to build the exception details
                return;
            }

            // Create the WebRequest.
            HttpWebRequest exceptionRequest;

            string root = ConfigurationManager.AppSettings["webRoot"];

            // The root is joined to "desktopservices/bugs" by plain concatenation, with no slash
            // added between them.
            if (root == null || !Uri.TryCreate(root, UriKind.Absolute, out Uri uri))
                throw new Exception("No/bad webRoot in config");

            try
            {
                exceptionRequest = (HttpWebRequest)WebRequest.Create(root + "desktopservices/bugs");
            }
            catch
            {
                return;
            }

            exceptionRequest.Method = "POST";
            exceptionRequest.UserAgent = "ObmeVikBugReporter";

            // Caps the report before escaping. For example, a 40000-character report is cut to its
            // first 32766 characters; escaping can then make the sent text longer.
            string trimmedData = exceptionData.Substring(0, Math.Min(exceptionData.Length, 32766));

            // Each value is escaped, so '&' or '=' inside a stack trace cannot split or add form
            // fields.
            string parameters = string.Format("exceptionData={0}&assemblyVersion={1}&appName={2}", Uri.EscapeDataString(trimmedData), Uri.EscapeDataString(version), Uri.EscapeDataString(appName));

            // Create POST data and convert it to a byte array.
            byte[] byteArray = Encoding.UTF8.GetBytes(parameters);

            // Set the ContentType property of the WebRequest.
            exceptionRequest.ContentType = "application/x-www-form-urlencoded";

            // Set the ContentLength property of the WebRequest.
            exceptionRequest.ContentLength = byteArray.Length;

            // Get the request stream.
            using (Stream dataStream = exceptionRequest.GetRequestStream())
            {
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Get the response.
            WebResponse response;
            try
            {
                // HttpWebRequest throws WebException for error status codes, so a rejected report
                // is dropped here the same way as a network failure.
                response = exceptionRequest.GetResponse();
            }
            catch
            {
                return;
            }

            using (response)
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return;
                    }
                    using (var streamReader = new StreamReader(stream))
                    {
                        try
                        {
                            // The body is read only to finish the exchange, and its content is
                            // ignored.
                            streamReader.ReadToEnd();
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses once per nested exception, with each one under an "Inner Exception :" header.
        /// For example, an exception with two nested inner exceptions yields three
        /// Source/Message/StackTrace blocks.
        /// </summary>
        private static string BuildExceptionMessage(Exception ex)
        {
            string exceptionMessage = $"Source : {ex.Source}{Environment.NewLine}Message : {ex.Message}{Environment.NewLine}StackTrace : {ex.StackTrace}";

            if (ex.InnerException != null)
            {
                exceptionMessage += $"{Environment.NewLine}Inner Exception : {Environment.NewLine}{BuildExceptionMessage(ex.InnerException)}";
            }

            return exceptionMessage;
        }

        #region ISingleInstanceApp Members

        /// <summary>
        /// Called when a later launch signals this instance. The passed arguments are ignored, and
        /// the method always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (!started && !messageBoxShowing)
            {
                messageBoxShowing = true;
                // Show blocks until the box is dismissed, so messageBoxShowing stays true for as
                // long as the box is open.
                MessageBox.Show("ObmeVik is starting, please wait.", "ObmeVik", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
                messageBoxShowing = false;
            }
            // The restore is handed to the application's dispatcher. The null-conditional skips it
            // when MainWindow is not set yet.
            DispatcherEx.InvokeOrExecute(Current.Dispatcher, () =>
            {
                // Restore the main window
                ((MainWindow)MainWindow)?.RestoreWindow();
            });

            return true;
        }

        #endregion
    }
}
