using System;
using NAudio.Wave;
using StreamLib.Effects;

namespace JalsaRio
{
	/// <summary>
	/// A three-band equaliser with volume. Two one-pole low-pass filters split each channel into
	/// low (below LowCutoff), high (above HighCutoff) and mid (the rest), so that with flat gains
	/// the bands add up to the input again.
	/// </summary>
	public class EqStream : FxStream
	{
		/// <summary>
		/// Band settings run from 0 to 10 with 5 flat; each step away from 5 is 2.4 dB.
		/// </summary>
		private const float FLAT = 5f;
		private const float DB_PER_STEP = 2.4f;

		private readonly EffectsSettings effectsSettings;
		private readonly int sampleRate;

		private float lowCoefficient;
		private float highCoefficient;

		/// <summary>
		/// Filter state per channel: [0] left, [1] right.
		/// </summary>
		private readonly float[] lowState = new float[2];
		private readonly float[] highState = new float[2];

		public EqStream(WaveStream sourceStream, EffectsSettings effectsSettings)
			: base(sourceStream)
		{
			this.effectsSettings = effectsSettings;
			sampleRate = sourceStream.WaveFormat.SampleRate;
			UpdateFilters();
			effectsSettings.CutoffChanged += UpdateFilters;
		}

		private void UpdateFilters()
		{
			lowCoefficient = Coefficient(effectsSettings.LowCutoff);
			highCoefficient = Coefficient(effectsSettings.HighCutoff);
		}

		private float Coefficient(int cutoff)
		{
			return (float)(1 - Math.Exp(-2 * Math.PI * cutoff / sampleRate));
		}

		private static float BandGain(float setting)
		{
			return (float)Math.Pow(10, (setting - FLAT) * DB_PER_STEP / 20);
		}

		protected override int Process(float[] processingBuffer, int position, int sampleCount)
		{
			var enabled = effectsSettings.Enabled;
			for (var frame = position; frame < position + sampleCount; frame++)
			{
				float lowGain = 1, midGain = 1, highGain = 1;
				if (enabled)
				{
					lowGain = BandGain(effectsSettings.CurrentLow);
					midGain = BandGain(effectsSettings.CurrentMid);
					highGain = BandGain(effectsSettings.CurrentHigh);
				}
				var volume = effectsSettings.CurrentGain;

				for (var channel = 0; channel < 2; channel++)
				{
					var i = frame * 2 + channel;
					var input = processingBuffer[i];
					lowState[channel] += lowCoefficient * (input - lowState[channel]);
					highState[channel] += highCoefficient * (input - highState[channel]);
					var low = lowState[channel];
					var high = input - highState[channel];
					var mid = input - low - high;
					processingBuffer[i] = (low * lowGain + mid * midGain + high * highGain) * volume;
				}
			}
			return sampleCount;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				effectsSettings.CutoffChanged -= UpdateFilters;
			base.Dispose(disposing);
		}
	}
}
