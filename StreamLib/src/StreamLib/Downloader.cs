using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using StreamLib.Net;

namespace StreamLib
{
    /// <summary>
    /// Fetches text off the calling thread, one WebClient per request, so several requests can run
    /// at once. The callback gets (text, null) on success and (the reply body if the error brought
    /// one, else null; the exception) on failure. After Dispose no callback is made.
    /// </summary>
    public class Downloader : IDisposable
    {
        private volatile bool disposed;

        /// <summary>
        /// With postValues the values are posted as a form, otherwise the uri is fetched with GET.
        /// </summary>
        public void FetchString(Uri uri, Action<string, Exception> callback, NameValueCollection postValues = null)
        {
            if (disposed)
                return;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                string data = null;
                Exception error = null;
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    try
                    {
                        data = postValues == null ? client.DownloadString(uri) : client.PostValues(uri, postValues);
                    }
                    catch (RespondedWebException ex)
                    {
                        data = ex.ResponseText;
                        error = ex;
                    }
                    catch (WebException ex)
                    {
                        data = ReadBody(ex.Response);
                        error = ex;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }

                if (!disposed)
                    callback(data, error);
            });
        }

        private static string ReadBody(WebResponse response)
        {
            if (response == null)
                return null;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
