/*
 * Wraps Unity's Microphone API and turns the looping recording clip into fixed 512-sample frames.
 * StartRecording begins a recording and launches an unawaited UniTask loop that checks the
 * device's write cursor once per Update frame and raises OnDataEvent each time a full frame is
 * ready. The loops share one CancellationTokenSource: each StartRecording cancels the previous
 * loop before starting a new one, and EndRecording cancels it before stopping the device.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.Microphone
{
    [UsedImplicitly]
    public sealed class UnityMicrophoneService : IMicrophoneService, IDisposable
    {
        private CancellationTokenSource _cts;
        private const int FrameLength = 512;
        
        public bool IsRecording(string deviceName)
        {
            return UnityEngine.Microphone.IsRecording(deviceName);
        }

        public string[] Devices => UnityEngine.Microphone.devices;
        public event Action<float[]> OnDataEvent;

        public bool StartRecording(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var clip = UnityEngine.Microphone.Start(deviceName, loop, lengthSec, frequency);
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // The loop is not awaited; it ends when the device stops recording or this token is
            // cancelled.
            RecordData(clip, deviceName, _cts.Token).Forget();
            // Success is judged only by whether Unity returned a clip.
            return clip != null;
        }

        private async UniTaskVoid RecordData(AudioClip audioClip, string currentDeviceName, CancellationToken cancellationToken)
        {
            // Pre-allocate array before start
            var sampleBuffer = new float[FrameLength];
            
            var startReadPos = 0;
            while (IsRecording(currentDeviceName) && !cancellationToken.IsCancellationRequested)
            {
                var writePos = UnityEngine.Microphone.GetPosition(currentDeviceName);
                
                // Adjust when the microphone recording loop
                if (writePos < startReadPos)
                {
                    // Unwraps the cursor when it has looped. Example: with a 16000-sample clip,
                    // startReadPos 15800 and writePos 300 give 16300, so 500 samples are ready,
                    // which is fewer than 512, so the loop waits.
                    writePos += audioClip.samples;
                }

                // Wait until the writing cursor has advanced beyond the sampleBuffer length
                if (writePos - startReadPos < FrameLength)
                {
                    // Waits one Update frame and then checks the cursor again.
                    await UniTask.Yield(PlayerLoopTiming.Update, cancellationToken);
                }
                else
                {
                    var endReadPos = startReadPos + FrameLength;
                
                    // The frame crosses the end of the clip. Example: with 16000 samples and a
                    // start of 15800, the end is 16312, so 200 samples are read from the tail and
                    // 312 from index 0.
                    if (endReadPos > audioClip.samples)
                    {
                        // Read out the part on the tail side
                        var firstPart = audioClip.samples - startReadPos;
                        var firstSamples = new float[firstPart];
                        audioClip.GetData(firstSamples, startReadPos);
                
                        // Read out the part on the loop side
                        var secondPart = endReadPos - audioClip.samples;
                        var secondSamples = new float[secondPart];
                        audioClip.GetData(secondSamples, 0);
                
                        Array.Copy(firstSamples, 0, sampleBuffer, 0, firstPart);
                        Array.Copy(secondSamples, 0, sampleBuffer, firstPart, secondPart);
                    }
                    else
                    {
                        // Read data
                        audioClip.GetData(sampleBuffer, startReadPos);
                    }
                    
                    // Update the reading position
                    startReadPos = endReadPos % audioClip.samples;
                    
                    // The same array is passed on every event and overwritten by the next frame,
                    // so handlers that keep the data must copy it.
                    OnDataEvent?.Invoke(sampleBuffer);
                }
            }
        }

        public int GetFrequency(string deviceName)
        {
            UnityEngine.Microphone.GetDeviceCaps(deviceName, out var minFreq, out var maxFreq);
            // Unity reports 0 and 0 when the device supports any frequency; in that case 16000 is
            // returned.
            if (minFreq == 0 && maxFreq == 0)
            {
                return 16000;
            }
            return maxFreq;
        }



        public void EndRecording(string deviceName)
        {
            _cts?.Cancel();
            UnityEngine.Microphone.End(deviceName);
        }

        /// <summary>
        /// Only the token source is disposed here; the device is stopped only through EndRecording.
        /// </summary>
        public void Dispose()
        {
            _cts?.Dispose();
        }
    }
}
