using System.Collections.Concurrent;

namespace JalsaRio
{
	using System;
	using System.IO;

	using NAudio.FileFormats.Mp3;

	using StreamLib;

	using MP3StreamExt = JalsaRio.MP3StreamExtensions;

	/// <summary>
	/// Reads frames asynchronously. FillFrameQueueAsync first buffers NUM_FRAMES_IN_BUFFER frames;
	/// after that, frames are read one after another into the queue while GetNext dequeues them for
	/// playback.
	/// </summary>
	public class StreamingMp3FrameFactory : IDisposable
	{
		private const int NUM_FRAMES_IN_BUFFER = 40;
		private readonly Stream inputStream;
		private readonly Action<Exception> readyCallback;
		private readonly Action disconnectedCallback;
		private volatile bool ready;
		private int queueCount;
		private volatile bool disposed;

		public StreamingMp3FrameFactory(Stream inputStream, Action<Exception> readyCallback, Action disconnectedCallback)
		{
			frameQueue = new ConcurrentQueue<IMp3Frame>();
			this.inputStream = inputStream;
			this.readyCallback = readyCallback;
			this.disconnectedCallback = disconnectedCallback;

			var us = inputStream as UriStream;
			if (us != null)
			{
				us.Reconnect += OnStreamReconnect;
				us.Disconnect += OnStreamDisconnect;
			}
		}

		private void OnStreamDisconnect()
		{
			queueCount = frameQueue.Count;
		}

		/// <summary>
		/// Frames buffered before a reconnect are dropped. Only the count present on entry is
		/// removed, so frames enqueued meanwhile may remain.
		/// </summary>
		private void OnStreamReconnect()
		{
			int cnt = frameQueue.Count;
			for (int i = 0; i < cnt; ++i)
			{
				IMp3Frame frame;
				frameQueue.TryDequeue(out frame);
			}
		}

		internal void Start()
		{
			FillFrameQueueAsync(OnQueueFilled);
		}

		private void OnQueueFilled(bool queueIsFilled)
		{
			// ready is set before readyCallback so that Init can call GetNext from inside the
			// callback.
			ready = true;

			// Tell the parent object (presumably Mp3StreamReader) that we're ready to provide frames
			readyCallback(queueIsFilled ? null : new Exception("MP3 frame queue failed to fill"));
			if (!queueIsFilled)
			{
				return;
			}

			// Kick off the building of frames
			QueueNextFrame();
		}

		private void QueueNextFrame()
		{
			if (disposed)
			{
				return;
			}

			// Kick off the async call to assemble a frame. It'll fire off OnFrame when it's done.
			GetNextFrameAsync(OnFrame);
		}

		private void OnFrame(IMp3Frame frame)
		{
			if (disposed)
			{
				return;
			}

			// If we're done reading, fire the callback and stop queueing frames
			if (frame == null)
			{
				// A null frame ends reading for good: no further frames are queued, and only this
				// callback reports it.
				if (disconnectedCallback != null)
				{
					disconnectedCallback();
				}
				return;
			}

			// Otherwise add another frame to the queue
			frameQueue.Enqueue(frame);

			// Then queue another
			QueueNextFrame();
		}

		/// <summary>Get a waiting frame from the queue.</summary>
		public IMp3Frame GetNext()
		{
			// GetNext throws until the initial fill has ended, whether or not it succeeded. After
			// that, an empty queue just returns null.
			if (!ready)
			{
				throw new Exception("not ready. wait for Ready event");
			}

			IMp3Frame frame;
			if (!frameQueue.TryDequeue(out frame))
			{
				return null;
			}

			return frame;
		}

		/// <summary>Start assembling an MP3 frame on an IO thread</summary>
		/// <param name="resultCallback">user callback when done</param>
		private void GetNextFrameAsync(Action<IMp3Frame> resultCallback)
		{
			MP3StreamExt.TryAdvanceToNextFrameAsync(inputStream, (headerBits, amtAdvanced) =>
				{
					if (amtAdvanced < 0)
					{
						resultCallback(null);
						return;
					}

					ReadFrameAsync(headerBits, (rawData) => resultCallback(rawData != null ? new StreamingMp3Frame(headerBits, rawData) : null));
				});
		}

		/// <summary>
		/// Build a frame from the current stream position.
		/// </summary>
		/// <param name="resultCallback"></param>
		private void BuildFrameFromCurrentPositionAsync(int headerBits, Action<IMp3Frame> resultCallback)
		{
			ReadFrameAsync(headerBits, (rawData) => resultCallback(rawData != null ? new StreamingMp3Frame(headerBits, rawData) : null));
		}

		/// <summary>Prebuild queue. Do this at the beginning.</summary>
		/// <param name="resultCallback"></param>
		public void FillFrameQueueAsync(Action<bool> resultCallback)
		{
			// This inefficiency of using a named action is because we call into ourselves
			Action go = null;


			go = () =>
				{
					MP3StreamExt.TryAdvanceToNextFrameAsync(inputStream, (headerBits, amtAdvanced) =>
						{
							var frameIsValid = amtAdvanced >= 0;
							if (!frameIsValid)
							{
								// fail
								resultCallback(false);
								return;
							}

							BuildFrameFromCurrentPositionAsync(headerBits, (frame) =>
								{
									// A frame is kept only when amtAdvanced is exactly 4. Any
									// other value drops everything buffered so far and restarts
									// the fill.
									if (amtAdvanced != 4)
									{
										//reset buffering of frames
										frameQueue = new ConcurrentQueue<IMp3Frame>();
										go(); // continue
										return;
									}

									if (frame == null)
									{
										// failed to build frame
										resultCallback(false);
										return;
									}

									frameQueue.Enqueue(frame);

									if (frameQueue.Count < NUM_FRAMES_IN_BUFFER)
									{
										go();
										return;
									}

									// done.
									resultCallback(true);
								});
						});
				};

			go();
		}

		/// <summary>Read a frame from the stream</summary>
		/// <param name="headerBits">for the frame we want to get</param>
		private void ReadFrameAsync(int headerBits, Action<byte[]> resultCallback)
		{
			var frameSize = MP3Header.getFrameSize(headerBits);

			var rawData = new byte[frameSize];
			// The header is not read from the stream again. Its four bytes are rebuilt from
			// headerBits, most significant first, and the remaining frameSize − 4 bytes are read
			// after them.
			rawData[0] = (byte) ((headerBits >> 24) & 0xFF);
			rawData[1] = (byte) ((headerBits >> 16) & 0xFF);
			rawData[2] = (byte) ((headerBits >> 8) & 0xFF);
			rawData[3] = (byte) ((headerBits >> 0) & 0xFF);

			int remaining = frameSize - 4;
			int writePos = 4;
			int bytesRead = -1;

			// this null is because i need it to be visible for recursive iteration
			Action go = null;

			go = () =>
				{
					try
					{
						inputStream.BeginRead(rawData, writePos, remaining,
											  ar =>
												  {
													  try
													  {
														  bytesRead = inputStream.EndRead(ar);
													  }
													  catch
													  {
														  resultCallback(null);
														  return;
													  }

													  writePos += bytesRead;
													  remaining -= bytesRead;
													  // A zero-byte read ends the frame. A frame cut short
													  // gives null rather than partial data.
													  if (remaining <= 0 || bytesRead == 0)
													  {
														  // finished
														  resultCallback(remaining == 0 ? rawData : null);
														  return;
													  }
													  // A read that completed synchronously continues on
													  // the thread pool instead of recursing, so a run of
													  // synchronous reads does not deepen the stack.
													  if (ar.CompletedSynchronously)
													  {
														  // Go again, on the thread pool
														  go.BeginInvoke(go.EndInvoke, null);
													  }
													  else
													  {
														  // recurse
														  go();
													  }
												  }, null);
					}
					catch
					{
						resultCallback(null);
					}
				};
			go();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Setting disposed stops queueing at the next frame, though reads already in flight still
		/// complete.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!disposed)
				{
					disposed = true;

					var us = inputStream as UriStream;
					if (us != null)
					{
						us.Reconnect -= OnStreamReconnect;
						us.Disconnect -= OnStreamDisconnect;
					}
				}
			}
		}

		/// <summary>
		/// Queue of frames
		/// </summary>
		private ConcurrentQueue<IMp3Frame> frameQueue;
	}
}
