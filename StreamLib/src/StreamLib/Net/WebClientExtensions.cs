/*
 * Adds PostValues overloads to WebClient that post form fields and return the response body as
 * text. Every overload funnels into the Uri, NameValueCollection, Encoding version, filling in
 * UTF-8 when no encoding is given. When the server answers with an error that carries a body, that
 * body is read and thrown inside a RespondedWebException.
 */
using System;
using System.Net;
using System.Collections.Specialized;
using System.Text;
using System.IO;

namespace StreamLib.Net {
    /// <summary>
    /// WebClient类型添加提交为表单方法
    /// </summary> 
    public static class WebClientExtensions
    {
        public static string PostValues(this WebClient client, Uri uri, NameValueCollection nvc, Encoding encoding) {
            // The assignment stays on the client, so later calls on the same instance keep this
            // encoding.
            client.Encoding = encoding;

            var sp = ServicePointManager.FindServicePoint(uri);
            // Turning off Expect: 100-continue for the target's service point makes the request
            // send the form body at once instead of waiting for an interim reply.
            sp.Expect100Continue = false;

            byte[] responseBytes;
            try {
                responseBytes = client.UploadValues(uri, nvc);
            } catch (WebException ex) {
                if (ex.Response == null) {
                    throw;
                }

                using (var response = ex.Response) {
                    using (var responseStream = response.GetResponseStream()) {
                        if (responseStream == null) {
                            throw;
                        }

                        // The error body is decoded by StreamReader's default detection, not by
                        // the encoding argument.
                        using (var streamReader = new StreamReader(responseStream)) {
                            throw new RespondedWebException(streamReader.ReadToEnd(), ex);
                        }
                    }
                }
            }

            return encoding.GetString(responseBytes);

        }
        public static string PostValues(this WebClient client, Uri uri, NameValueCollection nvc) {
            return PostValues(client, uri, nvc, Encoding.UTF8);
        }

        public static string PostValues(this WebClient client, string url, NameValueCollection nvc) {
            return PostValues(client, url, nvc, Encoding.UTF8);
        }

        public static string PostValues(this WebClient client, string url, object data, Encoding enc = null) {
            enc = enc ?? Encoding.UTF8;
            return PostValues(client, url, data.ToNameValueCollection(), enc);
        }

        public static string PostValues(this WebClient client, Uri uri, object data, Encoding enc = null) {
            enc = enc ?? Encoding.UTF8;
            return PostValues(client, uri, data.ToNameValueCollection(), enc);
        }

        public static string PostValues(this WebClient client, string url, NameValueCollection nvc, Encoding encoding) {
            return PostValues(client, new Uri(url), nvc, encoding);
        }
    }
}
