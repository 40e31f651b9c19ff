/*
 * Describes one file by its name, UTC last-write time, byte length and lowercase hex SHA-512
 * digest, and converts that record to and from XML. Create opens and reads the whole file to hash
 * it. AsXml and FromXml go through the string serialization extensions, so FromXml returns null
 * when the XML fails to deserialize.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace FileTools
{
    public class FileInformation
    {
        /// <summary>
        /// The Order values fix the sequence of elements in the serialized XML.
        /// </summary>
        [XmlElement(Order = 0)]
        public string Name { get; set; }
        [XmlElement(Order = 1)]
        public DateTime Timestamp { get; set; }
        [XmlElement(Order = 2)]
        public long FileSize { get; set; }
        [XmlElement(Order = 3)]
        public string Hash { get; set; }
        [XmlElement(Order = 4)]
        public int UpdatePriority { get; set; }
        /// <summary>
        /// UpdatePriority is not set here, so it stays 0.
        /// </summary>
        public static FileInformation Create(string filePath)
        {
            var file = new FileInfo(filePath);

            SHA512 sha512 = SHA512.Create();
            string fileHashString = "";
            using (sha512)
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                    // The 64-byte digest becomes a 128-character string.
                    fileHashString = sha512.ComputeHash(fileStream).ToLowerCaseHexString();
            }
            return new FileInformation{ 
                    Hash = fileHashString, 
                    Name = file.Name,
                    FileSize = file.Length, 
                    Timestamp = file.LastWriteTimeUtc
            };
        }
        public XDocument AsXml()
        {            
            return XDocument.Parse( this.Serialize() );
        }
        public static FileInformation FromXml(XDocument doc)
        {
            return doc.ToString().Deserialize<FileInformation>();
        }        
    }
}
