/*
 * Holds one complete MP3 frame as read from the stream, header bytes included. Its 32-bit header
 * is kept separately so the MP3Header helpers can derive sample count from it.
 */
namespace JalsaRio
{
	using NAudio.FileFormats.Mp3;

	public class StreamingMp3Frame : IMp3Frame
	{
		private readonly int headerBits;
		private readonly byte[] rawData;

		public StreamingMp3Frame(int headerBits, byte[] rawData)
		{
			this.headerBits = headerBits;
			this.rawData = rawData;
		}

		public int HeaderBits
		{
			get { return headerBits; }
		}

		public int FrameLength
		{
			get { return rawData.Length; }
		}

		public byte[] RawData
		{
			get { return rawData; }
		}

		public int SampleCount
		{
			get { return MP3Header.getSamplesInFrame(headerBits); }
		}
	}

}
