// Stand-in for the NAudio library (no Windows audio here): base class of the audio streams, a
// read-only Stream that also says its WaveFormat.
using System;
using System.IO;

namespace NAudio.Wave
{
    public abstract class WaveStream : Stream, IWaveProvider
    {
        public abstract WaveFormat WaveFormat { get; }

        public virtual int BlockAlign
        {
            get { return WaveFormat.BlockAlign; }
        }

        /// <summary>Whether count more bytes can be read; here: whether the end is not reached.</summary>
        public virtual bool HasData(int count)
        {
            return Position < Length;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Current)
                offset += Position;
            else if (origin == SeekOrigin.End)
                offset += Length;
            Position = offset;
            return Position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
