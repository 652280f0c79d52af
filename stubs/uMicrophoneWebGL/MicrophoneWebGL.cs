// Stands in for the browser (WebGL) microphone component: a plain stand-in written from this
// program's callers. There is no browser here: RefreshDeviceList finds the one device of the
// microphone stand-in (UnityEngine.Microphone), which makes the component valid, and while it
// records, each frame hands the block of samples that the device heard during it to the data
// listeners. Who listens to the device list and the data is the prefab's inspector wiring: a run
// or test adds those listeners.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uMicrophoneWebGL
{
    public class MicrophoneWebGL : MonoBehaviour
    {
        public int micIndex;

        private Microphone.Take _take;

        public List<Device> devices { get; private set; } = new List<Device>();

        public bool isValid => devices.Count > 0;

        public bool isRecording => _take != null;

        /// <summary>Raised after RefreshDeviceList with the devices found.</summary>
        public event Action<List<Device>> deviceListUpdated;

        /// <summary>Raised every frame while recording with the samples heard during it.</summary>
        public event Action<float[]> dataReceived;

        public void RefreshDeviceList()
        {
            devices = new List<Device> { new Device { label = Microphone.Device, sampleRate = Microphone.Frequency } };
            deviceListUpdated?.Invoke(devices);
        }

        public void Begin()
        {
            _take = isValid && micIndex >= 0 && micIndex < devices.Count ? new Microphone.Take(devices[micIndex].sampleRate) : null;
        }

        public void End()
        {
            _take = null;
        }

        private void Update()
        {
            if (_take != null) dataReceived?.Invoke(_take.Next());
        }
    }
}
