using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Framework
{
    /// <summary>
    /// One audio interface on the settings page (the additional ringing device): the devices to
    /// choose from, the device and volume the engine last confirmed, and the ones the user chose.
    /// DeviceChanged and VolumeChanged mark a choice not yet confirmed.
    /// </summary>
    public class AudioInterface
    {
        private const string LOGTAG = "AudioInterface: ";

        /// <summary> The interfaces a device is set for. </summary>
        public enum Type
        {
            play,
            record,
            alert
        }

        private Dictionary<string, AudioDeviceInfo> devices = new Dictionary<string, AudioDeviceInfo>();
        private ObservableCollection<string> availableDevices = new ObservableCollection<string>();

        private string activeDeviceKey;
        private string selectedDeviceKey;
        private int activeVolume;
        private int selectedVolume;

        public AudioInterface(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; set; }

        public ObservableCollection<string> AvailableDevices
        {
            get { return availableDevices; }
        }

        public bool DeviceChanged { get; private set; }

        public bool VolumeChanged { get; private set; }

        public string SelectedDeviceKey
        {
            get { return selectedDeviceKey; }
            set
            {
                selectedDeviceKey = value;
                DeviceChanged = selectedDeviceKey != activeDeviceKey;
            }
        }

        /// <summary> The chosen device, or null when none is chosen or it is not listed. </summary>
        public AudioDeviceInfo SelectedDevice
        {
            get
            {
                AudioDeviceInfo device = null;
                if (selectedDeviceKey != null)
                {
                    devices.TryGetValue(selectedDeviceKey, out device);
                }
                return device;
            }
        }

        public int SelectedVolume
        {
            get { return selectedVolume; }
            set
            {
                selectedVolume = value;
                VolumeChanged = selectedVolume != activeVolume;
            }
        }

        /// <summary>
        /// Takes a new device report: lists its available devices and makes its preferred device
        /// (else the first available one) the confirmed choice. Without a report (a set request
        /// was confirmed) the chosen device becomes the confirmed one.
        /// </summary>
        public void UpdateDevices(AudioDeviceList deviceList)
        {
            if (deviceList != null)
            {
                devices = deviceList.ToDictionary();
                availableDevices.Clear();
                foreach (AudioDeviceInfo device in devices.Values)
                {
                    if (device.Available)
                    {
                        availableDevices.Add(device.Name);
                    }
                }
                AudioDeviceInfo active = deviceList.ActiveDevice;
                activeDeviceKey = (active == null) ? null : active.Name;
                activeVolume = (active == null) ? 0 : active.Volume;
                selectedVolume = activeVolume;
                VolumeChanged = false;
            }
            else
            {
                activeDeviceKey = selectedDeviceKey;
            }
            selectedDeviceKey = activeDeviceKey;
            DeviceChanged = false;
            Logger.Debug(LOGTAG + "UpdateDevices - " + availableDevices.Count + " devices, selected " + selectedDeviceKey);
        }

        /// <summary> Goes back to the confirmed device and volume. </summary>
        public void ResetSelectedDevice()
        {
            selectedDeviceKey = activeDeviceKey;
            DeviceChanged = false;
            ResetSelectedVolume();
        }

        /// <summary> The chosen volume was confirmed. </summary>
        public void ActivateSelectedVolume()
        {
            activeVolume = selectedVolume;
            VolumeChanged = false;
        }

        public void ResetSelectedVolume()
        {
            selectedVolume = activeVolume;
            VolumeChanged = false;
        }
    }
}
