using System;
using JetBrains.Annotations;

namespace Core.Microphone
{
    /// <summary>
    /// Contract shared by the engine-backed and browser-backed capture services, so callers can
    /// switch between them without code changes.
    /// </summary>
    public interface IMicrophoneService
    {
        /// <summary>
        /// Check recording-state
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        bool IsRecording(string deviceName);

        /// <summary>
        /// Return all devices for input devices
        /// </summary>
        string[] Devices { get; }

        /// <summary>
        /// Event to fire when data received from the microphone.<br/>
        /// Data resolution is fixed.
        /// 512 samples.
        /// </summary>
        event Action<float[]> OnDataEvent;
        
        /// <summary>
        /// Start Recording
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="loop"></param>
        /// <param name="lengthSec"></param>
        /// <param name="frequency"></param>
        /// <returns></returns>
        bool StartRecording(string deviceName, bool loop, int lengthSec, int frequency);

        /// <summary>
        /// Get frequency from the microphone
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        int GetFrequency(string deviceName);
        
        /// <summary>
        /// End Recording
        /// </summary>
        /// <param name="deviceName"></param>
        void EndRecording(string deviceName);
    }
}
