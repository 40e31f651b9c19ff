using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace StreamLib.Json
{
    /// <summary>
    /// Reads JSON text into objects with the framework's DataContractJsonSerializer.
    /// </summary>
    public static class JsonHelper
    {
        public static T DeserializeJson<T>(this string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
