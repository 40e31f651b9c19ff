/*
 * Tests FileInformation from FileTools: Create must read a file's name, size, last write time and
 * lowercase SHA-512 hex, AsXml and FromXml must round-trip every field, and FromXml must give null
 * for a document with another root.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using FileTools;
using Xunit;

namespace Tests
{
    public class FileToolsTests
    {
        [Fact]
        public void CreateGivesNameSizeAndLowercaseSha512()
        {
            var path = Path.GetTempFileName();
            // (byte)i wraps, so the 1000 bytes run 0 to 255 and start over (300 gives 44); the
            // hash is then checked over a whole, nontrivial content.
            var bytes = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, bytes);
            var written = new System.DateTime(2020, 1, 2, 3, 4, 5, System.DateTimeKind.Utc);
            // The time is set in UTC and later compared with Equal, which on DateTime looks at
            // ticks only, so Create must give the last write time in UTC ticks.
            File.SetLastWriteTimeUtc(path, written);
            try
            {
                var info = FileInformation.Create(path);
                // Each of SHA-512's 64 bytes becomes two lowercase hex digits, so the expected
                // string has the 128 characters checked below.
                var expected = string.Concat(SHA512.Create().ComputeHash(bytes).Select(b => b.ToString("x2")));

                Assert.Equal(Path.GetFileName(path), info.Name);
                Assert.Equal(1000, info.FileSize);
                Assert.Equal(128, info.Hash.Length);
                Assert.Equal(expected, info.Hash);
                Assert.Equal(written, info.Timestamp);
            }
            finally
            {
                // In finally, so the temporary file is removed even when an assertion fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void XmlRoundTripKeepsEveryField()
        {
            var original = new FileInformation
            {
                Name = "ObmeVik.exe", Timestamp = new System.DateTime(2020, 1, 2, 3, 4, 5), FileSize = 42,
                Hash = new string('a', 128), UpdatePriority = 2
            };

            var copy = FileInformation.FromXml(original.AsXml());

            Assert.Equal(original.Name, copy.Name);
            Assert.Equal(original.Timestamp, copy.Timestamp);
            Assert.Equal(original.FileSize, copy.FileSize);
            Assert.Equal(original.Hash, copy.Hash);
            Assert.Equal(original.UpdatePriority, copy.UpdatePriority);
        }

        [Fact]
        public void FromXmlOfAnotherDocumentIsNull()
        {
            Assert.Null(FileInformation.FromXml(XDocument.Parse("<Other><Name>x</Name></Other>")));
        }
    }
}
