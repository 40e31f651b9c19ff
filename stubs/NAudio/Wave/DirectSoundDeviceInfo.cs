// Stand-in for the NAudio library (no Windows audio here): one entry of DirectSoundOut.Devices.
using System;

namespace NAudio.Wave
{
    public class DirectSoundDeviceInfo
    {
        public DirectSoundDeviceInfo(Guid guid, string description)
        {
            Guid = guid;
            Description = description;
        }

        public Guid Guid { get; }

        public string Description { get; }
    }
}
