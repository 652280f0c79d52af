using System;
using Core.Common;
using Core.Microphone;
using UnityEngine;

namespace Core.SpeechRecognition
{
    /// <summary>
    /// Records from the chosen microphone through the microphone service and hands every captured frame
    /// on; subclasses finish a take in PostProcessAudio when recording stops.
    /// </summary>
    public abstract class BaseRecorder : IDisposable
    {
        private const string MicPrefsKey = "MIC";
        private const int LoopLengthSec = 1;

        public event Action<float[]> OnFrameCaptured;

        protected readonly IMicrophoneService Microphone;
        protected readonly string DeviceName;

        public int CurrentDeviceFrequency { get; }
        public bool IsRecording { get; private set; }

        /// <summary>
        /// Without a frequency the device's own rate is used. Throws when no microphone exists.
        /// </summary>
        protected BaseRecorder(IMicrophoneService mic, Opt<int> frequency)
        {
            Microphone = mic ?? throw new ArgumentNullException(nameof(mic));
            var devices = mic.Devices;
            if (devices == null || devices.Length == 0)
            {
                throw new InvalidOperationException("No microphone found");
            }

            // The device saved in the settings is used while it is still present; otherwise the first one.
            var saved = PlayerPrefs.GetString(MicPrefsKey, "");
            DeviceName = !string.IsNullOrEmpty(saved) && Array.IndexOf(devices, saved) >= 0 ? saved : devices[0];
            CurrentDeviceFrequency = frequency.IsSome(out var rate) ? rate : mic.GetFrequency(DeviceName);
            Microphone.OnDataEvent += OnMicrophoneData;
        }

        public void StartRecording()
        {
            if (IsRecording)
            {
                return;
            }
            IsRecording = Microphone.StartRecording(DeviceName, true, LoopLengthSec, CurrentDeviceFrequency);
            if (!IsRecording)
            {
                Debug.LogError($"[{GetType().Name}] Failed to start recording on {DeviceName}");
            }
        }

        public void StopRecording()
        {
            if (!IsRecording)
            {
                return;
            }
            IsRecording = false;
            Microphone.EndRecording(DeviceName);
            PostProcessAudio();
        }

        /// <summary>
        /// Called once a take ends, after the device stopped.
        /// </summary>
        public abstract void PostProcessAudio();

        protected void InvokeFrameCapture(float[] frame)
        {
            OnFrameCaptured?.Invoke(frame);
        }

        private void OnMicrophoneData(float[] frame)
        {
            if (IsRecording)
            {
                InvokeFrameCapture(frame);
            }
        }

        /// <summary>
        /// Root mean square of the frame's 16-bit samples, scaled to -1..1; 0 for an empty frame.
        /// </summary>
        public static float CalculateRms(short[] frame)
        {
            if (frame == null || frame.Length == 0)
            {
                return 0f;
            }
            var sum = 0.0;
            foreach (var sample in frame)
            {
                var value = sample / (double)short.MaxValue;
                sum += value * value;
            }
            return (float)Math.Sqrt(sum / frame.Length);
        }

        public virtual void Dispose()
        {
            if (IsRecording)
            {
                IsRecording = false;
                Microphone.EndRecording(DeviceName);
            }
            Microphone.OnDataEvent -= OnMicrophoneData;
            OnFrameCaptured = null;
        }
    }
}
