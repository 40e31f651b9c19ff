namespace JalsaRio
{
	using System;
	using System.IO;

	using NAudio;
	using NAudio.FileFormats.Mp3;
	using NAudio.Wave;

	/// <summary>
	/// Length and Position are always 0 and setting Position does nothing. This stream only reads
	/// forward.
	/// </summary>
	public class Mp3StreamReader : WaveStream, IDisposable
    {
	    private IMp3FrameDecompressor decompressor;
	    private WaveFormat waveFormat;
	    private byte[] decompressBuffer;
	    private IMp3Frame firstFrame;
	    private Action underrunCallback;
	    private int decompressBufferOffset;
	    private int decompressLeftovers;

	    private bool disposed;

	    private StreamingMp3FrameFactory frameFactory;

	    private Stream inputStream;

	    ~Mp3StreamReader()
        {
            Dispose(false);
        }

		/// <summary>
		/// The synch object
		/// </summary>
		private readonly object disposeLock = new object();
		
		/// <summary>
        /// Creates a new Mp3StreamReader based on the specified stream
        /// </summary>
        /// <param name="inputStream">The input stream containing a MP3 file without an ID3v2 tag.</param>
        public Mp3StreamReader(Stream inputStream)
        {
            this.inputStream = inputStream;        
        }

	    /// <summary>
	    /// readyCallback gets null once the frame factory has filled its queue and Init has read
	    /// the first header; otherwise it gets the exception. On a disposed reader it is called at
	    /// once with ObjectDisposedException.
	    /// </summary>
	    public void Start(Action<Exception> readyCallback, Action disconnectedCallback, Action underrunCallback)
		{
			lock (disposeLock)
			{
				if (disposed)
				{
					readyCallback(new ObjectDisposedException("Mp3StreamReader"));
					return;
				}

				this.underrunCallback = underrunCallback;
				frameFactory = new StreamingMp3FrameFactory(inputStream, ex =>
					{
						if (ex != null)
						{
							readyCallback(ex);
							return;
						}

						bool result;
						try
						{
							result = Init();
						}
						catch (Exception e)
						{
							readyCallback(e);
							return;
						}
						readyCallback(result ? null : new Exception("Mp3 frame factory failed to initialize"));
					},
					disconnectedCallback);

				frameFactory.Start();
			}
		}

		private bool Init()
		{
			lock (disposeLock)
			{
				if (disposed)
				{
					return false;
				}

				// The first frame is kept in firstFrame so that Read still decodes it. Its header
				// fixes sample rate, channels and frame size for the whole stream.
				var frame = (StreamingMp3Frame)frameFactory.GetNext();
				if (frame == null)
				{
					// probably at end-of-stream
					return false;
				}


				firstFrame = frame;
				var sampleRate = MP3Header.getSampleRate(frame.HeaderBits);
				var channelCount = MP3Header.getNumChannels(frame.HeaderBits);
				var frameLength = MP3Header.getFrameSize(frame.HeaderBits);
				var bitRate = MP3Header.getBitRate(frame.HeaderBits);
				var mp3Format = new Mp3WaveFormat(sampleRate, channelCount, frameLength, bitRate);

				decompressor = new AcmMp3FrameDecompressor(mp3Format);

				var decompressLen = decompressor.OutputFormat.BitsPerSample / 8 *
				                    decompressor.OutputFormat.Channels;
				// An MP3 frame holds up to 1152 samples per channel, and the buffer holds two
				// frames' worth. For 16-bit stereo that is 1152 × 4 × 2 = 9216 bytes.
				decompressBuffer = new byte[MP3Header.MP3_DECODED_FRAME_SIZE * decompressLen * 2];
				waveFormat = decompressor.OutputFormat;

				return true;
			}
		}

		/// <summary>
		/// WaveFormat of this stream
		/// </summary>
		public override WaveFormat WaveFormat
		{
			get { return waveFormat; }
		}

	    /// <summary>
        /// Read bytes from this stream
        /// </summary>
        /// <param name="sampleBuffer">Buffer to read into</param>
        /// <param name="offset">Offset within buffer to read to</param>
        /// <param name="numBytes">Number of bytes required</param>
        /// <returns>Number of bytes successfully read</returns>
        public override int Read(byte[] sampleBuffer, int offset, int numBytes)
	    {
		    // Read, Init and Dispose share disposeLock, so the decompressor cannot be disposed in
		    // the middle of a decode.
		    lock(disposeLock)
		    {
				if (disposed)
				{
					return 0;
				}

				int bytesRead = 0;
				// Bytes decoded by an earlier call but not yet returned are served first, starting
				// at decompressBufferOffset.
				if (decompressLeftovers != 0)
				{
					int toCopy = Math.Min(decompressLeftovers, numBytes);
					Array.Copy(decompressBuffer, decompressBufferOffset, sampleBuffer, offset, toCopy);
					decompressLeftovers -= toCopy;
					if (decompressLeftovers == 0)
					{
						decompressBufferOffset = 0;
					}
					else
					{
						decompressBufferOffset += toCopy;
					}
					bytesRead += toCopy;
					offset += toCopy;
				}
				int failedDecompressCount = 0;
				while (bytesRead < numBytes)
				{
					var frame = firstFrame ?? frameFactory.GetNext();
					firstFrame = null;

					// This means we're out of frames!
					if (frame == null)
					{
						// Clear the remaining buffer and treat it as bytesRead:
						// this facilitates mushing Mp3StreamReaders together:
						Array.Clear(sampleBuffer, offset, numBytes - bytesRead);
		                
						// This runs on every read that finds the queue empty, with disposeLock
						// held.
						if(underrunCallback != null)
						{
							underrunCallback();
						}

						// Any leftovers are dropped because silence has replaced this part of the
						// output.
						decompressBufferOffset = 0;
						decompressLeftovers = 0;
						bytesRead = numBytes;

						break;
					}


					if (disposed)
					{
						return 0;
					}
					int decompressed;
					try
					{
						decompressed = decompressor.DecompressFrame(frame, decompressBuffer, 0);
					}
					catch (MmException)
					{
						// This can happen on a badly encoded frame.  Ignore it and 
						// try the next
						failedDecompressCount++;
						// After five undecodable frames within one call, Read returns what it has
						// decoded so far, 0 if nothing.
						if (failedDecompressCount >= 5)
						{
							return bytesRead;
						}
						continue;
					}
					// Decoded output beyond the request is kept for the next Read. For example,
					// 4608 decoded bytes for a 1000-byte request leave offset 1000 and 3608
					// leftovers.
					int readFromBuffer = Math.Min(decompressed, numBytes - bytesRead);
					Array.Copy(decompressBuffer, 0, sampleBuffer, offset, readFromBuffer);
					if (readFromBuffer < decompressed)
					{
						decompressBufferOffset = readFromBuffer;
						decompressLeftovers = decompressed - readFromBuffer;
					}
					else
					{
						decompressBufferOffset = 0;
						decompressLeftovers = 0;
					}
					offset += readFromBuffer;
					bytesRead += readFromBuffer;
				}

				return bytesRead;
			}
	    }

		/// <summary>
        /// Length of this stream (in bytes)
        /// </summary>
        public override long Length
        {
            get { return 0; }
        }

        /// <summary>
        /// Position within this stream (in bytes)
        /// </summary>
        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

	    /// <summary>
        /// Cleans up the resources associated with this Mp3StreamReader
        /// </summary>
        /// <param name="disposing">True is disposing (not from the finalizer thread)</param>
        protected override void Dispose(bool disposing)
        {
            // important!
            base.Dispose(disposing);

            lock (disposeLock)
            {
                if (!disposed)
                {
                    disposed = true;
                    // The frame factory is disposed only on the explicit path. The ACM
                    // decompressor is disposed on both paths.
                    if (disposing)
                    {
						// dispose managed resources
						if(frameFactory != null)
						{
							frameFactory.Dispose();
						}
                    }

					if(decompressor != null)
					{
						decompressor.Dispose();		// dispose unmanaged resources
					}

                }
            }
        }
    }
}
