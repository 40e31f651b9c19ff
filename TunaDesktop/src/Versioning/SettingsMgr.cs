/*
 * On the first run of a new entry-assembly version, pulls user settings over from the previous
 * version, records and saves the new version string, then asks two libraries to upgrade their
 * settings. Later runs of the same version skip all of this.
 */
using System.Reflection;
using Weltatra.GenreSelectorControl;
using TunaDesktop.Properties;
using StreamLib;


namespace TunaDesktop.Versioning
{
    internal static class SettingsMgr
    {
        public static void UpgradeSettingsIfRequired()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            if (Settings.Default.CurrentVersion != version)
            {
                Settings.Default.Upgrade();
                Settings.Default.CurrentVersion = version;
                Settings.Default.Save();
                StreamLib.SettingsMgr.UpgradeSettings();
                Weltatra.GenreSelectorControl.SettingsMgr.UpgradeSettings();
            }
        }
    }
}
