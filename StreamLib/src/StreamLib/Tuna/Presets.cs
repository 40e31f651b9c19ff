/*
 * Keeps a fixed number of PresetInfo slots, stored as one serialized string in application
 * settings. The slots are loaded and resized in the constructor. They are saved again whenever a
 * slot is replaced or a preset in a slot raises Changed. PresetInfo raises Changed only when a
 * property really changes.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace StreamLib.Tuna
{
	public class PresetInfo
	{
		private int genreId;
		private int streamId;
		private string streamName;
		
		public int StreamId
		{
			get
			{
				return streamId;
			}
			set
			{
				if (streamId == value) return;
				streamId = value;
				RaiseChanged();
			}
		}

		public string StreamName
		{
			get
			{
				return streamName;
			}
			set
			{
				if (string.Equals(streamName, value)) return;
				streamName = value;
				RaiseChanged();
			}
		}

		public int GenreId
		{
			get
			{
				return genreId;
			}
			set
			{
				if (genreId == value) return;
				genreId = value;
				RaiseChanged();
			}
		}

		EventHandler _Changed;
		public event EventHandler Changed
		{
			add { _Changed += value; }
			remove { _Changed -= value; }
		}

		private void RaiseChanged()
		{
			var dlg = _Changed;
			if (dlg != null) dlg(this, EventArgs.Empty);
		}
	}

	internal class Presets
	{
		private readonly PresetInfo[] presets;

		public Presets(int numPresets)
		{
			var s = Properties.Settings.Default.Presets;			
			if (!string.IsNullOrWhiteSpace(s))
			{
				presets = SerializationHelper.Deserialize<PresetInfo[]>(s);
			}
			if (presets == null)
			{
				presets = new PresetInfo[numPresets];
			}
			// With 3 stored and 5 asked for, two null slots are added; with 7 stored, only the
			// first 5 are kept.
			if (presets.Length != numPresets)
			{
				presets = presets
					.Concat(Enumerable.Repeat<PresetInfo>(null, numPresets))
					.Take(numPresets).ToArray();
			}
			foreach (var preset in presets.Where(p => p != null))
			{
				preset.Changed += OnPresetInfoChanged;
			}
			
		}

		void OnPresetInfoChanged(object sender, EventArgs e)
		{
			Save();
		}

		public PresetInfo this[int index]
		{
			get
			{
				return presets[index];
			}
			set
			{
				var oldValue = presets[index];
				// PresetInfo does not override Equals, so this compares references.
				if (object.Equals(value, oldValue)) return;
				var newValue = value;
				// The Changed subscription moves from the old preset to the new one, so only
				// presets held in a slot trigger saves.
				if (oldValue != null)
				{
					oldValue.Changed -= OnPresetInfoChanged;
				}
				presets[index] = newValue;
				if (newValue != null)
				{
					newValue.Changed += OnPresetInfoChanged;
				}
				Save();
			}
		}

		public ReadOnlyCollection<PresetInfo> Values
		{
			get
			{
				// Wraps the live array, so later slot changes show through, but the presets it
				// returns can still be changed.
				return new ReadOnlyCollection<PresetInfo>(presets);
			}
		}


		private void Save()
		{

			// The whole array is written, null slots included.
			Properties.Settings.Default.Presets = SerializationHelper.Serialize(presets);
			Properties.Settings.Default.Save();
		}


	}
}
