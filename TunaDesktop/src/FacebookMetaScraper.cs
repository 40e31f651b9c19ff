using System;
using System.Net;
using System.Text.RegularExpressions;

namespace TunaDesktop
{
    /// <summary>
    /// Fetches a page as Facebook's crawler does and keeps its og:title and og:description, the
    /// preview Facebook would show for a shared link.
    /// </summary>
    public class FacebookMetaScraper
    {
        private const string CrawlerUserAgent = "facebookexternalhit/1.1";

        private static readonly Regex MetaTag = new Regex(@"<meta\s[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Attribute = new Regex(@"(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)')");

        private readonly Uri uri;

        public FacebookMetaScraper(Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Raised when the page has been read, or could not be; WebClient raises its completion on
        /// the thread that started Scrape, the UI thread.
        /// </summary>
        public event EventHandler Scraped;

        /// <summary>
        /// The og:title and og:description on two lines; empty when the page could not be read.
        /// </summary>
        public string Meta { get; private set; }

        public void Scrape()
        {
            var webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.UserAgent] = CrawlerUserAgent;
            webClient.DownloadStringCompleted += (s, e) =>
            {
                Meta = e.Error == null ? ReadMeta(e.Result) : string.Empty;
                webClient.Dispose();
                var handler = Scraped;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            };
            webClient.DownloadStringAsync(uri);
        }

        private static string ReadMeta(string html)
        {
            string title = null;
            string description = null;

            foreach (Match tag in MetaTag.Matches(html))
            {
                string property = null;
                string content = null;
                foreach (Match attribute in Attribute.Matches(tag.Value))
                {
                    string value = attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Value;
                    switch (attribute.Groups[1].Value.ToLowerInvariant())
                    {
                        case "property":
                            property = value;
                            break;
                        case "content":
                            content = WebUtility.HtmlDecode(value);
                            break;
                    }
                }

                if (property == "og:title")
                    title = content;
                else if (property == "og:description")
                    description = content;
            }

            return title + Environment.NewLine + description;
        }
    }
}
