// Stand-in for the NAudio library (no Windows audio here): the exception the MP3 frame
// decompressor throws when it cannot decode a frame.
using System;

namespace NAudio
{
    public class MmException : Exception
    {
        public MmException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
