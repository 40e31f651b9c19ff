using System.Net;

namespace StreamLib.Net
{
    /// <summary>
    /// A WebException whose server reply came with a body; the body is kept as ResponseText.
    /// </summary>
    public class RespondedWebException : WebException
    {
        public RespondedWebException(string responseText, WebException inner)
            : base(inner.Message, inner, inner.Status, inner.Response)
        {
            ResponseText = responseText;
        }

        public string ResponseText { get; private set; }
    }
}
