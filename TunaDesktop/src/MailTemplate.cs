using System.Linq;
using System.Xml.Linq;

namespace TunaDesktop
{
    /// <summary>
    /// One share-by-mail template of the web service:
    /// &lt;templates&gt;&lt;template type=".."&gt;&lt;subject&gt;..&lt;/subject&gt;&lt;body&gt;..&lt;/body&gt;&lt;/template&gt;..&lt;/templates&gt;.
    /// Subject and body hold the placeholders {$name$} (the sender) and {$slink$} (the station page).
    /// </summary>
    public class MailTemplate
    {
        public string Subject { get; private set; }

        public string Body { get; private set; }

        /// <summary>
        /// The template of the given type, or null when the document has none.
        /// </summary>
        public static MailTemplate Create(XDocument xml, string type)
        {
            var template = xml.Root.Elements("template").FirstOrDefault(t => (string)t.Attribute("type") == type);
            if (template == null)
                return null;

            return new MailTemplate
                   {
                       Subject = (string)template.Element("subject"),
                       Body = (string)template.Element("body")
                   };
        }
    }
}
