using System.Collections.Generic;

namespace Framework
{
    /// <summary>
    /// The devices of one kind from one device report. Each list remembers, per kind, how many
    /// devices were available in the previous report, so that a USB device plugged in or pulled
    /// out shows as DeviceCountChange.
    /// </summary>
    public class AudioDeviceList
    {
        private const string LOGTAG = "AudioDeviceList: ";

        public enum DeviceCountChangeType
        {
            UNCHANGED,
            INCREMENTED,
            DECREMENTED
        }

        private static readonly Dictionary<string, int> lastAvailableCounts = new Dictionary<string, int>();

        private List<AudioDeviceInfo> devices = new List<AudioDeviceInfo>();

        public AudioDeviceList()
        {
            DeviceCountChange = DeviceCountChangeType.UNCHANGED;
        }

        internal List<AudioDeviceInfo> Devices
        {
            get { return devices; }
        }

        public int DeviceCount
        {
            get { return devices.Count; }
        }

        public int AvailableCount
        {
            get { return devices.FindAll(device => device.Available).Count; }
        }

        /// <summary> How the available count moved since the previous report of this kind. </summary>
        public DeviceCountChangeType DeviceCountChange { get; private set; }

        /// <summary> Whether incoming calls also ring on a second device (set for the ringer list). </summary>
        public bool IsSecondaryRingingDeviceEnabled { get; set; }

        /// <summary> The preferred device, else the first available one, else null. </summary>
        public AudioDeviceInfo ActiveDevice
        {
            get
            {
                AudioDeviceInfo preferred = devices.Find(device => device.Preferred);
                return preferred ?? devices.Find(device => device.Available);
            }
        }

        public void SetDevices(List<AudioDeviceInfo> deviceList)
        {
            devices = (deviceList == null) ? new List<AudioDeviceInfo>() : new List<AudioDeviceInfo>(deviceList);
            DeviceCountChange = DeviceCountChangeType.UNCHANGED;
            if (devices.Count == 0)
            {
                return;
            }
            string type = devices[0].Type ?? string.Empty;
            int available = AvailableCount;
            lock (lastAvailableCounts)
            {
                int last;
                if (lastAvailableCounts.TryGetValue(type, out last))
                {
                    if (available > last)
                    {
                        DeviceCountChange = DeviceCountChangeType.INCREMENTED;
                    }
                    else if (available < last)
                    {
                        DeviceCountChange = DeviceCountChangeType.DECREMENTED;
                    }
                }
                lastAvailableCounts[type] = available;
            }
            Logger.Debug(LOGTAG + type + ": " + devices.Count + " devices, " + available + " available, " + DeviceCountChange);
        }

        /// <summary> The devices by name, as the settings page lists them. </summary>
        internal Dictionary<string, AudioDeviceInfo> ToDictionary()
        {
            Dictionary<string, AudioDeviceInfo> dictionary = new Dictionary<string, AudioDeviceInfo>();
            foreach (AudioDeviceInfo device in devices)
            {
                if (device.Name != null && !dictionary.ContainsKey(device.Name))
                {
                    dictionary.Add(device.Name, device);
                }
            }
            return dictionary;
        }
    }
}
