/*
 * A settings window for audio device, buffer size, video acceleration, tray notifications, hotkeys
 * and DSP. Buffer size and device index are held in fields until Save copies them into
 * AudioSettings, while the check boxes write to Settings.Default or EffectsSettings at once. Each
 * time the window becomes visible it snapshots the current values. If it is hidden after a change
 * without a save, RestoreSettings writes that snapshot back, undoing the immediate check-box
 * writes. Closing only hides the window, so the same instance can be shown again.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NAudio.Wave;
using StreamLib.Effects;
using StreamLib.Tuna;
using TunaDesktop.Properties;
using TunaDesktop.Windows;

namespace TunaDesktop.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog
    {
        private readonly AudioSettings audioSettings;
        private readonly EffectsSettings effectsSettings;
        /// <summary>
        /// Shown by the About button through windowManager.
        /// </summary>
        private readonly AboutDialog aboutDialog;
        private readonly WindowManager windowManager;
        private readonly AboutDialog about = new AboutDialog();
        /// <summary>
        /// Snapshot taken by SyncControlsWithCurrentSettings and used to undo unsaved changes on
        /// hide.
        /// </summary>
        private SettingsDialogSettings settings;
        /// <summary>
        /// False after any control change and true after Save or a fresh show. If the window is
        /// hidden while it is false, the snapshot is restored.
        /// </summary>
        private bool saved;
        /// <summary>
        /// Pending values from the slider and device list, applied only by OnSaveButtonClick.
        /// </summary>
        private int bufferSize;
        private int deviceIndex;

        public SettingsDialog(AudioSettings audioSettings, EffectsSettings effectsSettings, AboutDialog aboutDialog, WindowManager windowManager)
        {
            this.audioSettings = audioSettings;
            this.effectsSettings = effectsSettings;
            this.aboutDialog = aboutDialog;
            this.windowManager = windowManager;
            bufferSize = audioSettings.BufferSize;
            deviceIndex = audioSettings.DeviceIndex;
            InitializeComponent();

            // One list entry per DirectSound device, in enumeration order, so the selected list
            // index is used directly as the device index.
            var deviceList = DirectSoundOut.Devices.Select(d => d.Description);
            foreach (var device in deviceList)
            {
                deviceListBox.Items.Add(new ListBoxItem {Content = device});
            }

            // This runs before the handlers below are attached, so filling the controls here does
            // not mark the dialog as changed.
            SyncControlsWithCurrentSettings(audioSettings, effectsSettings);

            bufferSizeSlider.ValueChanged += (sender, e) =>
            {
                // The slider value is truncated to an int; for example, 512.7 becomes 512.
                bufferSize = (int) e.NewValue;
                saveButton.IsEnabled = true;
                saved = false;
            };
            deviceListBox.SelectionChanged += (sender1, e1) =>
            {
                deviceIndex = deviceListBox.SelectedIndex;
                saveButton.IsEnabled = true;
                saved = false;
            };
            RoutedEventHandler onVideoAccelerationChanged = (s, e) =>
            {
                // The box means hardware acceleration, so checked stores UseSwRendering false. An
                // indeterminate state counts as unchecked.
                Settings.Default.UseSwRendering = !(videoAccelerationCheckBox.IsChecked ?? false);
                Settings.Default.Save();
                saveButton.IsEnabled = true;
                saved = false;
            };
            videoAccelerationCheckBox.Checked += onVideoAccelerationChanged;
            videoAccelerationCheckBox.Unchecked += onVideoAccelerationChanged;

            RoutedEventHandler onTrayNotificationChanged = (s, e) =>
            {
                // Here an indeterminate state counts as checked, unlike the video acceleration
                // box.
                Settings.Default.ShowTrayNotifications = trayNotificationCheckBox.IsChecked ?? true;
                Settings.Default.Save();
                saveButton.IsEnabled = true;
                saved = false;
            };
            trayNotificationCheckBox.Checked += onTrayNotificationChanged;
            trayNotificationCheckBox.Unchecked += onTrayNotificationChanged;

            RoutedEventHandler onHotkeysChanged = (s, e) =>
            {
                Settings.Default.HotkeysEnabled = hotkeysCheckBox.IsChecked ?? true;
                Settings.Default.Save();
                saveButton.IsEnabled = true;
                saved = false;
            };
            hotkeysCheckBox.Checked += onHotkeysChanged;
            hotkeysCheckBox.Unchecked += onHotkeysChanged;

            // DSP is switched on the shared EffectsSettings immediately, not on Save.
            dspCheckBox.Checked += (_, __) =>
            {
                effectsSettings.Enabled = true;
                saveButton.IsEnabled = true;
                saved = false;
            };
            dspCheckBox.Unchecked += (_, __) =>
            {
                effectsSettings.Enabled = false;
                saveButton.IsEnabled = true;
                saved = false;
            };

            // Syncing the controls fires the handlers above, which clear saved and enable Save.
            // The two lines after the sync must follow it to reset that state.
            IsVisibleChanged += (s, e) =>
            {
                if (Visibility == Visibility.Visible)
                {
                    SyncControlsWithCurrentSettings(audioSettings, effectsSettings);
                    saveButton.IsEnabled = false;
                    saved = true;
                }
                else if (!saved)
                {
                    // Hidden after unsaved changes: the snapshot from the last show is written
                    // back.
                    RestoreSettings();
                }
            };

            SetupTooltips();
        }


        private void SetupTooltips()
        {
            audioDevicePopupHandle.ToolTip =
                "Select your preferred soundcard using the dropdown menu. Changing this setting will stop and reset audio playback.";
            audioBufferPopupHandle.ToolTip =
                "Increase audio buffer size if you hear clicks and pops during playback. Changing this setting will stop and reset audio playback.";
            videoAccelerationPopupHandle.ToolTip =
                "Disable this if you experience display problems (requires restart)";
            enableDSPPopupHandle.ToolTip =
                "Disable DSP to improve performance on slower machines";
            showTrayNotificationsHandle.ToolTip =
                "Show/hide this to hide tray info bubbles";
            enableHotkeysPopupHandle.ToolTip =
                "Enable or disable hot keys (see 'About' page)";
        }

        /// <summary>
        /// Records the snapshot first, then sets each control from the same sources.
        /// </summary>
        private void SyncControlsWithCurrentSettings(AudioSettings audioSettings, EffectsSettings effectsSettings)
        {
            settings = new SettingsDialogSettings(audioSettings.BufferSize, audioSettings.DeviceIndex,
                Settings.Default.UseSwRendering, Settings.Default.ShowTrayNotifications,
                effectsSettings.Enabled, Settings.Default.HotkeysEnabled);

            bufferSizeSlider.Value = audioSettings.BufferSize;
            deviceListBox.SelectedIndex = audioSettings.DeviceIndex;
            videoAccelerationCheckBox.IsChecked = !Settings.Default.UseSwRendering;
            trayNotificationCheckBox.IsChecked = Settings.Default.ShowTrayNotifications;
            dspCheckBox.IsChecked = effectsSettings.Enabled;
            hotkeysCheckBox.IsChecked = Settings.Default.HotkeysEnabled;
        }

        private void RestoreSettings()
        {
            // Returns when no snapshot has been taken.
            if (settings == null) return;
            
            // Writes back the audio values, DSP and the three Settings.Default flags, then saves,
            // so the undone check-box changes are persisted too.
            audioSettings.BufferSize = settings.BufferSize;
            audioSettings.DeviceIndex = settings.DeviceIndex;
            effectsSettings.Enabled = settings.IsDspEnabled;

            Settings.Default.UseSwRendering = settings.UseSwRendering;
            Settings.Default.ShowTrayNotifications = settings.ShowTrayNotifications;
            Settings.Default.HotkeysEnabled = settings.HotkeysEnabled;
            Settings.Default.Save();
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so the dialog keeps its handlers and can
        /// be reopened. Hiding triggers the IsVisibleChanged logic.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            e.Cancel = true;
        }

        private void CloseSettingsHandler(object sender, RoutedEventArgs e)
        {
            // Uses the same hide path as closing, so unsaved changes are reverted.
            Visibility = Visibility.Hidden;
        }

        private void OnClickShowAboutDialog(object sender, RoutedEventArgs e)
        {
            windowManager.ShowWindow(aboutDialog);
        }
        
        /// <summary>
        /// Only buffer size and device index are copied here, because check-box settings were
        /// already applied when toggled. Marking saved keeps them from being undone on hide.
        /// </summary>
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            audioSettings.BufferSize = bufferSize;
            audioSettings.DeviceIndex = deviceIndex;
            saved = true;
            saveButton.IsEnabled = false;
        }

        /// <summary>
        /// An immutable copy of all six settings as they were when the window was last shown.
        /// </summary>
        private class SettingsDialogSettings
        {
            private readonly int bufferSize;
            private readonly int deviceIndex;
            private readonly bool useSwRendering;
            private readonly bool showTrayNotifications;
            private readonly bool isDspEnabled;
            private readonly bool hotkeysEnabled;

            public int BufferSize
            {
                get { return bufferSize; }
            }

            public int DeviceIndex
            {
                get { return deviceIndex; }
            }

            public bool UseSwRendering
            {
                get { return useSwRendering; }
            }

            public bool ShowTrayNotifications
            {
                get { return showTrayNotifications; }
            }

            public bool IsDspEnabled
            {
                get { return isDspEnabled; }
            }

            public SettingsDialogSettings(int bufferSize, int deviceIndex, bool useSwRendering, bool showTrayNotifications, bool isDspEnabled, bool hotkeysEnabled)
            {
                this.bufferSize = bufferSize;
                this.deviceIndex = deviceIndex;
                this.useSwRendering = useSwRendering;
                this.showTrayNotifications = showTrayNotifications;
                this.isDspEnabled = isDspEnabled;
                this.hotkeysEnabled = hotkeysEnabled;
            }

            public bool HotkeysEnabled
            {
                get { return hotkeysEnabled; }
            }
        }
    }
}
