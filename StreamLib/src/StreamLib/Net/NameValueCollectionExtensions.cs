/*
 * Turns an object's public properties into a NameValueCollection, with one entry per property: its
 * name and its value's ToString text.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace StreamLib.Net
{
    public static class NameValueCollectionExtensions
    {
        public static NameValueCollection ToNameValueCollection(this object o)
        {
            var type = o.GetType();
            var properties = type.GetProperties();
            // This query is lazy, so GetValue and ToString run for each property only when the
            // foreach below reaches it.
            var data = properties.Select(p => new Tuple<string, string>(p.Name, p.GetValue(o, null).ToString()));
            var result = new NameValueCollection();
            foreach (var t in data)
            {
                result.Add(t.Item1, t.Item2);
            }
            return result;
        }
    }
}
