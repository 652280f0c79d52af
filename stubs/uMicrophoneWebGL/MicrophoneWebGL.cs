// Stands in for the browser (WebGL) microphone component: a plain stand-in written from this
// program's callers. There is no browser here, so no microphone is reachable: the device list
// stays empty, the component is not valid and recording never starts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uMicrophoneWebGL
{
    public class MicrophoneWebGL : MonoBehaviour
    {
        public int micIndex;

        public List<Device> devices { get; private set; } = new List<Device>();

        public bool isValid => false;

        public bool isRecording { get; private set; }

        /// <summary>Raised after RefreshDeviceList with the devices found.</summary>
        public event Action<List<Device>> deviceListUpdated;

        public void RefreshDeviceList()
        {
            devices = new List<Device>();
            deviceListUpdated?.Invoke(devices);
        }

        public void Begin()
        {
            isRecording = isValid && micIndex >= 0 && micIndex < devices.Count;
        }

        public void End()
        {
            isRecording = false;
        }
    }
}
