/*
 * These extensions use XmlSerializer to turn a reference-type object into an XML string and back,
 * based on the static type T rather than the runtime type.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace FileTools
{
    static class SerializationHelper
    {
        public static T Deserialize<T>(this string xml) where T : class
        {
            Type type = typeof(T);

            var serializer = new XmlSerializer(type);

            using (TextReader textReader = new StringReader(xml))
            {
                try
                {
                    return (T)serializer.Deserialize(textReader);
                }
                catch
                {
                    // Any failure, such as malformed XML or a different root element, is swallowed
                    // and returned as null.
                    return null;
                }
            }            
        }
        public static  string Serialize<T>(this T obj) where T : class
        {            
            Type type = typeof(T);

            var serializer = new XmlSerializer(type);

            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, obj);
                // A StringWriter reports UTF-16, so the XML declaration names that encoding.
                return textWriter.ToString();
            }
        }        
    }
}
