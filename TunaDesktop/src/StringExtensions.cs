using System.Text.RegularExpressions;

namespace TunaDesktop
{
    public static class StringExtensions
    {
        /// <summary>
        /// Runs of spaces and tabs become one space.
        /// </summary>
        public static string RemoveDoubleSpaces(this string text)
        {
            return Regex.Replace(text, @"[ \t]{2,}", " ");
        }

        /// <summary>
        /// Runs of line breaks, with only blanks between them, become one line break.
        /// </summary>
        public static string RemoveDoubleLineBreaks(this string text)
        {
            return Regex.Replace(text, @"\r?\n([ \t]*\r?\n)+", "\r\n");
        }
    }
}
