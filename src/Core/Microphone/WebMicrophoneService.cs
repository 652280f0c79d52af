/*
 * Puts the uMicrophoneWebGL component behind IMicrophoneService for browser builds. It keeps a
 * cached device list, which is replaced by OnDeviceListUpdated and exposed by label. It also
 * remembers the device chosen by StartRecording and the name that was asked for. Frames arrive
 * through the public OnData method and are passed on through OnDataEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.Microphone
{
    public class WebMicrophoneService : MonoBehaviour, IMicrophoneService
    {
        [SerializeField] private uMicrophoneWebGL.MicrophoneWebGL microphoneWebGL;
        
        private uMicrophoneWebGL.Device _activeDevice;
        private string _requestedDeviceName;

        private void Start()
        {
            microphoneWebGL.RefreshDeviceList();
        }

        public string[] Devices => _devices
            .Select(d => d.label)
            .ToArray();

        
        public event Action<float[]> OnDataEvent;

        public bool IsRecording(string deviceName)
        {
            if (!microphoneWebGL) return false;
            // The active device matches by its real label or by the requested name, because
            // unknown names fall back to device 0.
            return microphoneWebGL.isRecording && _activeDevice != null &&
                   (_activeDevice.label == deviceName || _requestedDeviceName == deviceName);
        }

        public bool StartRecording(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!microphoneWebGL || !microphoneWebGL.isValid) return false;
            // Example: a name that is not found gives index 0, and an empty list then fails the
            // Count check and returns false.
            var index = _devices.FindIndex(d => d.label == deviceName);
            // unknown device; default to index 0
            if (index < 0) index = 0;
            // No devices available
            if (index >= _devices.Count) return false;
            microphoneWebGL.micIndex = index;
            _activeDevice = _devices[index];
            _requestedDeviceName = deviceName;

            microphoneWebGL.Begin();
            return true;
        }

        public void EndRecording(string deviceName)
        {
            if (!microphoneWebGL) return;
            if (_activeDevice == null || (_activeDevice.label != deviceName && _requestedDeviceName != deviceName)) return;
            microphoneWebGL.End();
        }

        public int GetFrequency(string deviceName)
        {
            // Before any recording starts, this falls back to the first device reported by the
            // component; First throws if that list is empty.
            var frequency = _activeDevice?.sampleRate ?? microphoneWebGL.devices.First().sampleRate;
            return frequency;
        }

        public void OnData(float[] input)
        {
            OnDataEvent?.Invoke(input);
        }

        public void OnDeviceListUpdated(List<uMicrophoneWebGL.Device> devices)
        {
            // A null list is replaced with an empty one, so Devices and StartRecording never see
            // null.
            _devices = devices ?? new List<uMicrophoneWebGL.Device>();
        }
        
        /// <summary>
        /// Starts empty, so Devices returns an empty array until the first list update.
        /// </summary>
        private List<uMicrophoneWebGL.Device> _devices = new List<uMicrophoneWebGL.Device>();
    }
}
