using System;
using System.IO;
using System.Xml.Serialization;

namespace StreamLib.Tuna {
    /// <summary>
    /// Contains extended methods abilities to serialize objects to XML and deserialize back.
    /// </summary>
    public static class SerializationHelper {
        /// <summary>
        /// Considers a XML string and converts it back to an object
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="presetsString">XML string representation of a preset file</param>
        /// <returns>The object, or <c>null</c> when <paramref name="presetsString"/> is invalid</returns>
        public static T Deserialize<T>(this string presetsString) where T : class {
            Type t = typeof(T);
            XmlSerializer serializer = new XmlSerializer(t);
            // The reader is opened outside the try, so a null string throws here instead of
            // returning null; only failures while reading the XML are turned into null.
            using (TextReader textReader = new StringReader(presetsString)) {
                try {
                    return (T)serializer.Deserialize(textReader);
                } catch {
                    return null;
                }
            }
        }

        /// <summary>
        /// Serializes an object (xml valid) to a string of xml
        /// </summary>
        /// <typeparam name="T">Type of the object to serialize</typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <returns>A string representation of an XML formatted preset.</returns>
        public static string Serialize<T>(this T obj) where T : class {
            Type t = typeof(T);
            XmlSerializer serializer = new XmlSerializer(t);
            using (StringWriter textWriter = new StringWriter()) {
                // A StringWriter reports UTF-16, so the XML declaration says utf-16 even if the
                // text is later saved in another encoding.
                serializer.Serialize(textWriter, obj);
                return textWriter.ToString();
            }
        }
    }
}
