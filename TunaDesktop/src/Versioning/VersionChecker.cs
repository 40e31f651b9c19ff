/*
 * Decides on a thread-pool thread whether an update is available. It compares file info XML
 * downloaded over HTTPS with the copy beside the entry assembly and reports a flag and a priority
 * through a callback. Any load or parse failure reports (false, 0), and a missing local copy
 * reports (true, 1). Otherwise a comparison runs only when forced, when the online priority is
 * above zero, or when more than three days have passed since the saved check time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using System.Configuration;
using FileTools;
using TunaDesktop.Properties;

namespace TunaDesktop.Versioning
{
    public class VersionChecker
    {
        private const double DAYS_BETWEEN_UPDATE_CHECKS = 3;

        private readonly Uri serviceLocation;

        public VersionChecker()
        {
            var appsettings = ConfigurationManager.AppSettings;
            
            string webRoot = appsettings["webRoot"];
            // Force using HTTPS for the version check request
            var ub = new UriBuilder(webRoot) { Scheme = "https", Port = 443 };
            // Adds exactly one slash between the existing path and the file info path.
            ub.Path = ub.Path + (ub.Path.EndsWith("/") ? string.Empty : "/") + "static/desktop/ObmeVik.exe.fileinfo.xml";
            serviceLocation = ub.Uri;
        }

        /// <summary>
        /// The callback runs on the pool thread, not on the caller's thread.
        /// </summary>
        public void UpdateRequired(Action<bool, int> callback, bool force = false)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                XDocument onlineDoc;

                try { onlineDoc = XDocument.Load(serviceLocation.AbsoluteUri); }
                catch { callback(false, 0); return; }

                #region Load file info

                var executing = Assembly.GetEntryAssembly().Location;
                var dir = Path.GetDirectoryName(executing);
                var offlinePath = dir == null ? null : Path.Combine(dir, "ObmeVik.exe.fileinfo.xml");

                XDocument offlineDoc = null;

                if (offlinePath != null && File.Exists(offlinePath))
                {
                    try { offlineDoc = XDocument.Load(offlinePath); }
                    catch { callback(false, 0); return; }
                }

                var onlineFile = FileInformation.FromXml(onlineDoc);
                if (onlineFile == null) { callback(false, 0); return; }

                #endregion

                if (offlineDoc == null)
                {
                    // Update because the file info doesn't exist
                    Settings.Default.LastUpdateCheck = DateTime.UtcNow;
                    Settings.Default.Save();
                    callback(true, 1);
                    return;
                }

                FileInformation offlineFile = FileInformation.FromXml(offlineDoc);
                if (offlineFile == null) { callback(false, 0); return; }

                // For example, unforced with priority 0: a last check 4 days ago is due, while one
                // 2 days ago returns (false, 0).
                bool checkDue = force || onlineFile.UpdatePriority > 0 || (DateTime.UtcNow - Settings.Default.LastUpdateCheck).TotalDays > DAYS_BETWEEN_UPDATE_CHECKS;

                if (!checkDue)
                {
                    callback(false, 0);
                    return;
                }

                // A changed hash, size or name counts only if the online timestamp is also newer.
                // A differing file with an equal or older timestamp is not reported.
                bool update = (onlineFile.Hash != offlineFile.Hash || onlineFile.FileSize != offlineFile.FileSize || onlineFile.Name != offlineFile.Name) && onlineFile.Timestamp > offlineFile.Timestamp;

                // Save last day check
                if (update)
                {
                    // The time is saved only when an update is found, so once the window has
                    // passed, later calls keep comparing until one finds an update.
                    Settings.Default.LastUpdateCheck = DateTime.UtcNow;
                    Settings.Default.Save();
                }

                callback(update, onlineFile.UpdatePriority);
            });
        }
    }
}
