namespace StreamLib.Tuna
{
	/// <summary>
	/// One stream of a station, as the back channel announces it.
	/// </summary>
	public class StreamInfo
	{
		public StreamInfo(string streamUrl, string streamName, int bitrate)
		{
			StreamUrl = streamUrl;
			StreamName = streamName;
			Bitrate = bitrate;
		}

		public string StreamUrl { get; private set; }
		public string StreamName { get; private set; }
		public int Bitrate { get; private set; }
	}
}
