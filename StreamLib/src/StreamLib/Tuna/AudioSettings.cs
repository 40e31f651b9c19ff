/*
 * Holds the audio device index and buffer size, read once from application settings when
 * constructed. Each setter ignores a value equal to the current one. Otherwise it stores the
 * value, writes it back to application settings, saves all settings at once, and then raises
 * Changed. So a handler of Changed already sees the saved value.
 */
using System;
namespace StreamLib.Tuna
{
	public class AudioSettings
	{
		event EventHandler _Changed;
		public event EventHandler Changed
		{
			add { _Changed += value; }
			remove { _Changed -= value; }
		}

		private int deviceIndex;
		public int DeviceIndex
		{
			get
			{
				return deviceIndex;
			}
			set
			{
				if (value == deviceIndex) return;
				deviceIndex = value;
				Properties.Settings.Default.DeviceIndex = deviceIndex;
				Properties.Settings.Default.Save();
				var dlg = _Changed;
				if (dlg != null) dlg(this, EventArgs.Empty);
			}
		}

		private int bufferSize;
		public int BufferSize
		{
			get
			{
				return bufferSize;
			}
			set
			{
				if (value == bufferSize) return;
				bufferSize = value;
				Properties.Settings.Default.BufferSize = bufferSize;
				Properties.Settings.Default.Save();
				var dlg = _Changed;
				if (dlg != null) dlg(this, EventArgs.Empty);
			}
		}

		public AudioSettings()
		{
			this.deviceIndex = Properties.Settings.Default.DeviceIndex;
			this.bufferSize = Properties.Settings.Default.BufferSize;
		}
	}
}
