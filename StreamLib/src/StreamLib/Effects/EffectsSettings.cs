/*
 * Holds equalizer band gains, crossover cutoffs, a volume gain and an on/off flag. Each value is
 * loaded from Settings.Default at construction, and each change is written back with an immediate
 * Save. Band getters report zero while disabled, so Enabled also raises change notices for the
 * three bands. The Current* getters return a smoothed value that moves a fixed fraction toward the
 * stored target on every read, so callers poll them repeatedly. Cutoff changes go out through
 * CutoffChanged rather than PropertyChanged.
 */
using System;
using System.ComponentModel;

using StreamLib.Properties;

namespace StreamLib.Effects
{
/// <summary>
/// Stores the effect settings for controlling parameters of various effects.
/// </summary>
    public class EffectsSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Divisor for the smoothing step: each read of a Current* property closes 1/1000 of the
        /// gap to its target.
        /// </summary>
        const float DAMPING = 1000.0f;

        public event Action CutoffChanged;

        public EffectsSettings()
        {
            // Cutoffs go through their setters, so a loaded value other than 0 is saved again and
            // CutoffChanged fires, though nothing can be subscribed yet.
            HighCutoff = Settings.Default.HighEqCutoff;
            LowCutoff = Settings.Default.LowEqCutoff;
            high = Settings.Default.HighEq;
            mid = Settings.Default.MidEq;
            low = Settings.Default.LowEq;
            gain = Settings.Default.Volume;
            // Smoothed values start at their targets, so there is no ramp right after
            // construction.
            currentHigh = high;
            currentMid = mid;
            currentLow = low;
            currentGain = gain;

            // Set last, through the property, so the notices it raises see band fields already
            // loaded.
            Enabled = Settings.Default.EffectsEnabled;
        }

        bool enabled = false;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                // Assigning the current value again is ignored, so no save or notice happens.
                if (enabled == value)
                    return;
                enabled = value;
                Settings.Default.EffectsEnabled = enabled;
                Settings.Default.Save();

                NotifyPropertyChanged("Enabled");
                // The High, Mid and Low getters read Enabled, so bound views must re-read them
                // too.
                NotifyPropertyChanged("High");
                NotifyPropertyChanged("Mid");
                NotifyPropertyChanged("Low");
            }
        }

        int highCutoff = 0;
        public int HighCutoff
        {
            get { return highCutoff; }
            set
            {
                if (value != highCutoff)
                {
                    highCutoff = value;
                    Settings.Default.HighEqCutoff = highCutoff;
                    Settings.Default.Save();
                    NotifyCutoffChanged();
                }
            }
        }

        int lowCutoff = 0;
        public int LowCutoff
        {
            get { return lowCutoff; }
            set
            {
                if (value != lowCutoff)
                {
                    lowCutoff = value;
                    Settings.Default.LowEqCutoff = lowCutoff;
                    Settings.Default.Save();
                    NotifyCutoffChanged();
                }
            }
        }

        void NotifyCutoffChanged()
        {
            if (CutoffChanged != null)
                CutoffChanged();
        }

        float currentHigh = 0;
        public float CurrentHigh
        {
            get
            {
                // Exponential approach to high: with high 10 and currentHigh 0, successive reads
                // give 0.01 and then about 0.02. It follows the stored value even while Enabled is
                // false, and it advances only when read.
                currentHigh += (high - currentHigh) / DAMPING;
                return currentHigh;
            }
        }
        float high;
        public float High
        {
            get
            {
                // When disabled the band reports 0, while the stored value is kept and returned
                // again once enabled.
                if (Enabled)
                    return high;
                return 0;
            }
            set
            {
                // Every assignment saves and notifies, even if the value is unchanged.
                high = value;
                Settings.Default.HighEq = high;
                Settings.Default.Save();

                NotifyPropertyChanged("High");
            }
        }

        float currentMid = 0;
        public float CurrentMid
        {
            get
            {
                currentMid += (mid - currentMid) / DAMPING;
                return currentMid;
            }
        }
        float mid;
        public float Mid
        {
            get
            {
                if (Enabled)
                    return mid;
                return 0;
            }
            set
            {
                mid = value;
                Settings.Default.MidEq = mid;
                Settings.Default.Save();

                NotifyPropertyChanged("Mid");
            }
        }


        float currentLow = 0;
        public float CurrentLow
        {
            get
            {
                currentLow += (low - currentLow) / DAMPING;
                return currentLow;
            }
        }
        float low;
        public float Low
        {
            get
            {
                if (Enabled)
                    return low;
                return 0;
            }
            set
            {
                low = value;
                Settings.Default.LowEq = low;
                Settings.Default.Save();

                NotifyPropertyChanged("Low");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #region Volume
        float currentGain = 1.0f;
        public float CurrentGain
        {
            get
            {
                // Same smoothing as the bands: changing Gain from 1 to 0 makes the next read
                // 0.999.
                currentGain += (gain - currentGain) / DAMPING;
                return currentGain;
            }
        }

        float gain = 1.0f;
        public float Gain
        {
            get { return gain; }
            set
            {
                // Unlike the bands, volume raises no PropertyChanged notice and is not gated by
                // Enabled.
                gain = value;
                Settings.Default.Volume = gain;
                Settings.Default.Save();
            }
        }
        #endregion
    }
}
