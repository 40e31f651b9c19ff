/*
 * Reads an audio/mpeg resource over HTTP as a forward-only stream that supports only asynchronous
 * reads. Connect sends the request and keeps the response and its body stream in shared fields.
 * BeginRead wraps the caller's callback in an AsyncResult and starts a read on that inner stream.
 * If starting or finishing a read throws, a thread-pool work item calls Connect until it succeeds
 * and then restarts the read. One retry count is shared across each caller read, and the read
 * fails with MaxRetriesExceededException when the count reaches MAX_RETRIES.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using StreamLib.Async;

namespace JalsaRio
{
	public class UriStream : Stream
	{
		/// <summary>
		/// Counts both failed Connect attempts and restarted reads within one caller read.
		/// </summary>
		private const int MAX_RETRIES = 10;
		private volatile bool disposed;

		/// <summary>
		/// Null before the first Connect, so the first read throws inside BeginReadInternal and
		/// takes the reconnect path.
		/// </summary>
		private Stream stream;
		private WebResponse response;
		
		private readonly Uri uri;
		
		public event Action Reconnect;
		public event Action Disconnect;

		public UriStream(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				throw new ArgumentException("could not parse supplied url");
			}
		}
		/// <summary>
		/// Closes any open response and stream, then opens new ones. It throws on failure and
		/// leaves both fields null. The retry loops also call it, so it can run on a thread-pool
		/// thread.
		/// </summary>
		public void Connect()
			{
				if (disposed)
				{
					return;
				}

				if (response != null)
				{
					response.Close();
					response = null;
				}
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}

				// Idle connections to this host are dropped after 5000 ms, and TCP keep-alive
				// probes start after 1000 ms of silence and repeat every 1000 ms.
				ServicePoint servicePoint = ServicePointManager.FindServicePoint(uri);
				servicePoint.MaxIdleTime = 5000;
				servicePoint.SetTcpKeepAlive(true, 1000, 1000);

				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                var clientVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                httpWebRequest.UserAgent = "ObmeVik.Windows." + clientVersion;
				httpWebRequest.Timeout = 3000;
				// A WebException passes through unchanged with its status. Any other exception
				// becomes a plain Exception that does not carry the original.
				try
				{
					response = httpWebRequest.GetResponse();
				}
				catch (WebException)
				{
				    throw;
				}
		        catch (Exception)
				{
					throw new Exception("could not get response");
				}

				// This is an exact string comparison, so a content type with parameters after
				// audio/mpeg is rejected too.
				if(response.ContentType != "audio/mpeg")
				{
					response.Close();
					response = null;
					throw new Exception("not mp3 stream");
				}

                // An exception from GetResponseStream is swallowed and handled the same way as a
                // null stream below.
                Stream responseStream = null;
                try
                {
                    responseStream = response.GetResponseStream();
                }
                catch (Exception)
                {
                }

                if (responseStream == null)
                {
                    response.Close();
                    response = null;
                    throw new Exception("Could not get response stream");
                }
                this.stream = responseStream;
                // A Dispose during the request found nothing to close yet.
                if (disposed)
                    responseStream.Close();
        }

        public Stream GetStream()
		{
			return stream;
		}

		~UriStream()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			// The finalizer passes false and returns here, so the response and stream are closed
			// only through Dispose or Close.
			base.Dispose(disposing);

			if(!disposing || disposed)
			{
				return;
			}

			// Set before closing, so Connect and the retry loops stop at their next check.
			disposed = true;
			
			if(response != null)
			{
				response.Close();
				response = null;
			}
			if(stream != null)
			{
				stream.Close();
				stream = null;
			}
		}
		public override void Flush()
		{
			stream.Flush();
		}
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The caller always gets its own AsyncResult back, completed later by ReadCallback or a
		/// retry loop, never the inner stream's result.
		/// </summary>
		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			AsyncResult<int> clientResult = new AsyncResult<int>
								{
									AsyncCallback = callback,
									AsyncState = state
								};

			return BeginReadInternal(buffer, offset, count, clientResult);
		}

		private IAsyncResult BeginReadInternal(byte[] buffer, int offset, int count, AsyncResult<int> clientResult, int retryCount = 0)
		{
			// After Dispose the read completes synchronously with zero bytes, which callers see as
			// end of stream.
			if (disposed)
			{
				clientResult.SetAsCompleted(0, true);
				return clientResult;
			}

			if (retryCount >= MAX_RETRIES)
			{
				clientResult.SetAsCompleted(new MaxRetriesExceededException(), false);
				return clientResult;
			}

			try
			{
				stream.BeginRead(buffer, offset, count, ar => this.ReadCallback(ar, buffer, offset, count, clientResult, retryCount), null);
			}
			catch (Exception)
            {  
				// Reconnecting on the thread pool keeps BeginRead from blocking through timeouts.
				// Example: starting at 0, nine failed Connect calls raise the count to 9 and a
				// tenth failure ends the read; if Connect succeeds the first time, the read
				// restarts with count 1.
				ThreadPool.QueueUserWorkItem(_ =>
				{
					while (true)
					{
						if (disposed)
						{
							clientResult.SetAsCompleted(new ObjectDisposedException("UriStream"), false);
							return;
						}
						try
						{
							Connect();

							break;
						}
						catch (Exception)
						{
							retryCount++;
							if(retryCount >= MAX_RETRIES)
							{
								clientResult.SetAsCompleted(new MaxRetriesExceededException(), false);
								return;
							}
							continue;
						}
					}
					BeginReadInternal(buffer, offset, count, clientResult, retryCount + 1);
				});
			}

			return clientResult;
		}
        

        private void ReadCallback(IAsyncResult streamReadResult, byte[] buffer, int offset, int count, AsyncResult<int> clientResult, int retryCount)
		{
			int bytesRead;
			try
			{
			    bytesRead = stream.EndRead(streamReadResult);
			}
			catch (Exception ex)
			{
				// Closing the inner stream in Dispose can make a pending read fail here; that case
				// is reported as ObjectDisposedException and not reconnected.
				if (disposed)
				{
					clientResult.SetAsCompleted(new ObjectDisposedException("UriStream", ex), streamReadResult.CompletedSynchronously);
					return;
				}

                // This is the same reconnect loop as in BeginReadInternal and continues the retry
                // count this read has already used.
                ThreadPool.QueueUserWorkItem(_ =>
				{
					while (true)
					{
						if (disposed)
						{
							clientResult.SetAsCompleted(new ObjectDisposedException("UriStream", ex), streamReadResult.CompletedSynchronously);
							return;
						}
						try
						{
						    Connect();

							break;
						}
				        catch (Exception)
						{
							retryCount++;
							if(retryCount >= MAX_RETRIES)
							{
								clientResult.SetAsCompleted(new MaxRetriesExceededException(), streamReadResult.CompletedSynchronously);
								return;
							}
							continue;
						}
					}
					BeginReadInternal(buffer, offset, count, clientResult, retryCount + 1);
				});
				return;
			}
			// Zero bytes, the end of the HTTP body, completes as a normal result and does not
			// trigger a reconnect.
			clientResult.SetAsCompleted(bytesRead, streamReadResult.CompletedSynchronously);
		}

		public override int EndRead(IAsyncResult ar)
		{
			// Throws InvalidCastException for a result not returned by this stream's BeginRead.
			AsyncResult<int> asyncResult = (AsyncResult<int>)ar;
			return asyncResult.EndInvoke();
		}
		private int Read(byte[] buffer, int offset, int count, int retryCount)
		{
			throw new NotSupportedException();
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}
		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}
		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}
		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}
	}
}
