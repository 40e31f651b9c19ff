
/*
 * Copies user settings stored by a previous version into the current one, then saves them.
 */
namespace Weltatra.GenreSelectorControl
{
    /// <summary>
    /// Various settings.
    /// </summary>
    public class SettingsMgr
    {
        public static void UpgradeSettings()
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.Save();
        }
    }
}
