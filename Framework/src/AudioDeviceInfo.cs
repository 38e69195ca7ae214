namespace Framework
{
    /// <summary>
    /// One audio device as the engine reports it: its kind ("playback", "microphone", "ringer"),
    /// id, name, state, whether it is the preferred one, its volume and whether it is present.
    /// </summary>
    public class AudioDeviceInfo
    {
        public AudioDeviceInfo(string type, string guid, string name, string state, bool preferred, int volume, bool volumeSpecified, bool available)
        {
            Type = type;
            Guid = guid;
            Name = name;
            State = state;
            Preferred = preferred;
            Volume = volume;
            VolumeSpecified = volumeSpecified;
            Available = available;
        }

        public string Type { get; private set; }

        public string Guid { get; private set; }

        public string Name { get; private set; }

        public string State { get; private set; }

        public bool Preferred { get; private set; }

        public int Volume { get; private set; }

        public bool VolumeSpecified { get; private set; }

        public bool Available { get; private set; }

        public override string ToString()
        {
            return Type + ": " + Name + " (" + Guid + ") state=" + State + " preferred=" + Preferred + " volume=" + (VolumeSpecified ? Volume.ToString() : "-") + " available=" + Available;
        }
    }
}
