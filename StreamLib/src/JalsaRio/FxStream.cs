using System;
using NAudio.Wave;
using StreamLib.Effects;

namespace JalsaRio
{
	/// <summary>
	/// Class that allows the use of IEffect in any type of output.
	/// </summary>
	public abstract class FxStream : WaveStream
	{
		/// <summary>
		/// Size of one channel's sample. 16-bit gives 2 and 32-bit gives 4, the only sizes Read
		/// handles.
		/// </summary>
		private readonly int bytesPerSample;
		private readonly int channels;
		private Boolean enabled;
		/// <summary>
		/// Set once Process returns 0. Every later Read then returns 0 without touching the source.
		/// </summary>
		private Boolean finished;
		private float[] processingBuffer;
		private byte[] sourceBuffer;

		private WaveStream sourceStream;

        /// <summary>
        /// Works on sampleCount frames starting at frame index position and returns how many frames
        /// it produced. A return of 0 ends the stream.
        /// </summary>
        protected abstract int Process(float[] processingBuffer, int position, int sampleCount);
		
        /// <summary>
		/// Initialises a new instance of FxStream
		/// </summary>
		protected FxStream(WaveStream sourceStream)
		{
			this.sourceStream = sourceStream;
			channels = sourceStream.WaveFormat.Channels;
			bytesPerSample = sourceStream.WaveFormat.BitsPerSample / 8;

			enabled = true;
		}

		public Boolean Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public override Int64 Length { get { return sourceStream.Length; } }

		public override Int64 Position
		{
			get { return sourceStream.Position; }
			set
			{
                // Shares the lock with Read, so a seek cannot land in the middle of a read and
                // process.
                lock(this)
                    sourceStream.Position = value;
			}
		}

		public override WaveFormat WaveFormat { get { return sourceStream.WaveFormat; } }

		public override int BlockAlign { get { return sourceStream.BlockAlign; } }

		public override bool HasData(int count)
		{
			return sourceStream.HasData(count);
		}

		public override Int32 Read(Byte[] array, Int32 offset, Int32 count)
		{
			if (finished)
			{
				return 0;
			}

            lock (this)
            {
                if (Enabled)
                {
                    /* Get the frame size (the size of the sample from all channels) */
                    var frameSize = bytesPerSample * channels;

                    // The 4-byte stereo path reads into the caller's array and passes it to Process
                    // as floats, with position and count given in frames.
                    if (bytesPerSample == 4 && channels == 2)
                    {
                        var read = sourceStream.Read(array, offset, count);
                        var readSamples = read / frameSize;
                        // The offset is converted to frames. For example, a byte offset of 16 with
                        // 8-byte stereo float frames gives position 2.
                        var offsetSamples = offset / frameSize;

                        array.AsFloatArray(pb => processingBuffer = pb);
                        var processed = Process(processingBuffer, offsetSamples, readSamples);
                        if (processed == 0)
                        {
                            finished = true;
                        }

                        // The byte count comes from the frames Process produced, not from the
                        // source read. For example, 100 stereo float frames give 800 bytes.
                        return processed * frameSize;
                    }
                    else
                    {
                        // The buffer only grows and is reused across reads.
                        if (sourceBuffer == null || sourceBuffer.Length < count)
                        {
                            sourceBuffer = new Byte[count];
                        }

                        /* get a number of bytes from the source / our stream (read) */
                        var read = sourceStream.Read(sourceBuffer, 0, count);

                        /* work out how many samples we have by using that and frame size (read / frameSize) so after this you will have
                         * however many samples were read from the stream */
                        var readSamples = read / frameSize;

                        /* if our processing buffer isn't set or it's less than the number of samples from the stream multiplied by two (left and right) */
                        if (processingBuffer == null || processingBuffer.Length < readSamples * 2)
                        {
                            /* set the processing buffer to our stream samples count multiplied by two (left and right) */
                            processingBuffer = new Single[readSamples * 2];
                        }

                        /* for each of the samples from our source */
                        for (int i = 0; i < readSamples; i++)
                        {
                            /* get the index into the source by using the current item in the loop (i) by the sample bits per sample (Format.BitsPerSample / 8)
                                * and the number of channels that the source has Format.Channels */
                            var index = (i * bytesPerSample * channels);
                            Single l; Single r;
                            if (bytesPerSample == 2)
                            {
                                // Dividing by 32768 maps -32768..32767 onto -1.0 up to just under
                                // 1.0.
                                l = BitConverter.ToInt16(sourceBuffer, index) / 32768f;
                                // Mono input is copied into both sides, so Process always sees
                                // left/right pairs.
                                if (channels > 1)
                                {
                                    r = BitConverter.ToInt16(sourceBuffer, index + bytesPerSample) / 32768f;
                                }
                                else
                                {
                                    r = l;
                                }
                            }
                            else if (bytesPerSample == 4)
                            {
                                // Float input other than stereo takes this path too.
                                l = BitConverter.ToSingle(sourceBuffer, index);
                                r = channels > 1 ? BitConverter.ToSingle(sourceBuffer, index + bytesPerSample) : l;
                            }
                            else
                            {
                                // Reached only when a frame was read and the sample size is
                                // neither 2 nor 4.
                                throw new InvalidOperationException(string.Format("Unsupported bytes per sample: {0}", bytesPerSample));
                            }

                            processingBuffer[i * 2] = l;
                            processingBuffer[i * 2 + 1] = r;
                        }

                        var processed = Process(processingBuffer, 0, readSamples);
                        if (processed == 0)
                        {
                            finished = true;
                        }

                        for (int i = 0; i < readSamples; i++)
                        {
                            var index = (i * bytesPerSample * channels);
                            // Input sits at 0 in sourceBuffer, but output goes at the caller's
                            // offset.
                            var outputIndex = offset + index;
                            double l = processingBuffer[i * 2];
                            double r = processingBuffer[i * 2 + 1];
                            if (bytesPerSample == 2)
                            {
                                // Scale back by 32768, clipped to the 16-bit range. The cast
                                // truncates toward zero, so 0.5 gives 16384.
                                Array.Copy(BitConverter.GetBytes((Int16)Math.Max(Int16.MinValue, Math.Min(Int16.MaxValue, l * 32768))), 0, array, outputIndex, bytesPerSample);
                                // For mono output only the left value is written, and the
                                // duplicated right value is dropped.
                                if (channels > 1)
                                {
                                    Array.Copy(BitConverter.GetBytes((Int16)Math.Max(Int16.MinValue, Math.Min(Int16.MaxValue, r * 32768))), 0, array, outputIndex + bytesPerSample, bytesPerSample);
                                }
                            }
                            else
                            {
                                Array.Copy(BitConverter.GetBytes((Single)l), 0, array, outputIndex, bytesPerSample);
                                if (channels > 1)
                                {
                                    Array.Copy(BitConverter.GetBytes((Single)r), 0, array, outputIndex + bytesPerSample, bytesPerSample);
                                }
                            }
                        }

                        /* return the read bytes from the source */
                        return processed * frameSize;
                    }
                }
                else
                {
                    // When disabled, the source bytes pass through unchanged.
                    return sourceStream.Read(array, offset, count);
                }
            }
		}

        protected override void Dispose(bool disposing)
		{
			// This stream disposes the source it wraps. Setting the field to null keeps a second
			// Dispose from repeating it.
			if (disposing && sourceStream != null)
			{
				sourceStream.Dispose();
				sourceStream = null;
			}
			base.Dispose(disposing);
		}
	}
}
