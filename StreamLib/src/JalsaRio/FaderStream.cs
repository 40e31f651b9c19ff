using NAudio.Wave;

namespace JalsaRio
{
	/// <summary>
	/// Fades in from silence while On, and out to silence once On is set false; after the fade out
	/// the stream ends.
	/// </summary>
	public class FaderStream : FxStream
	{
		/// <summary>
		/// The gain moves by this much per frame, so a full fade takes 4096 frames (about 93 ms
		/// at 44.1 kHz).
		/// </summary>
		private const float STEP = 1f / 4096;

		private float gain;

		public FaderStream(WaveStream sourceStream)
			: base(sourceStream)
		{
			On = true;
		}

		public bool On { get; set; }

		protected override int Process(float[] processingBuffer, int position, int sampleCount)
		{
			var target = On ? 1f : 0f;
			if (target == 0f && gain <= 0f)
			{
				return 0;
			}

			for (var i = position * 2; i < (position + sampleCount) * 2; i += 2)
			{
				if (gain < target)
					gain = System.Math.Min(target, gain + STEP);
				else if (gain > target)
					gain = System.Math.Max(target, gain - STEP);

				processingBuffer[i] *= gain;
				processingBuffer[i + 1] *= gain;
			}
			return sampleCount;
		}
	}
}
