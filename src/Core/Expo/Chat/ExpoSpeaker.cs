/*
 * Turns text into speech. It posts the text to a TTS endpoint, writes the returned MP3 bytes to
 * one fixed file, loads that file back as an AudioClip and plays it until it ends. Speak runs
 * Synthesize (which calls SendRequest) and then ReadAudioClip in that order, all under one
 * CancellationTokenSource. Each Speak call cancels the previous source before replacing it, so a
 * new Speak, Stop or Dispose ends speech already in progress. Failures come back as Res errors,
 * while cancellation is rethrown.
 */
using System;
using System.IO;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Expo.Chat
{
    public sealed class ExpoSpeaker : IDisposable
    {
        /// <summary>
        /// Only the caller assigns it; Speak returns an error while it is null, and Finish in the
        /// assistant clears it.
        /// </summary>
        public AudioSource AudioSource { private get; set; }
        private readonly ExpoSettings.TtsSettings _settings;
        /// <summary>
        /// Replaced on every Speak call; Stop and Dispose cancel whichever source is current.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Every synthesis overwrites this single file, and ReadAudioClip loads from the same path.
        /// </summary>
        private readonly string _audioFilePath;
        public ExpoSpeaker(ExpoSettings.TtsSettings settings)
        {
            this._settings = settings;
            this._audioFilePath = Path.Combine(DirectoryPath.ExpoMedia, "expo_llm_tts.mp3");
        }

        public async UniTask<Res> Speak(string text, Action<TimeSpan> onStartSpeaking)
        {
            // The earlier call is cancelled first, so its network request or playback wait ends
            // before the new one starts.
            this._cts?.Cancel();
            this._cts = new CancellationTokenSource();

            if(this.AudioSource == null) return "[ExpoSpeaker] no audio source for speak";
            this.AudioSource.Stop();

            // The file must be written before it is read back, so these two steps cannot be
            // reordered.
            var synthesisResult = await this.Synthesize(text, this._cts.Token);
            if (synthesisResult.IsErr(out var synthesisError)) return synthesisError;
            var readAudioResult = await this.ReadAudioClip(this._cts.Token);
            if (readAudioResult.IsErr(out var e, out var audioClip)) return e;
            
            this.AudioSource.clip = audioClip;
            this.AudioSource.Play();
            // The callback gets the clip's length, e.g. a 3.5 s clip gives
            // TimeSpan.FromSeconds(3.5), right after playback begins.
            onStartSpeaking?.Invoke(TimeSpan.FromSeconds(audioClip.length));
            
            try
            {
                // Polls isPlaying until the clip ends; a cancel from Stop or a newer Speak throws
                // out of the wait instead.
                await UniTask.WaitWhile(() => this.AudioSource.isPlaying, cancellationToken: this._cts.Token);
                return Res.Ok();
            }
            catch (Exception e1)
            {
                // On cancellation the audio is stopped and the exception rethrown, so the caller
                // sees cancellation rather than a Res; other exceptions become errors.
                if (e1.IsOperationCanceledException())
                {
                    this.AudioSource?.Stop();
                    throw;
                }
                return e1;
            }
        }

        public void Stop()
        {
            this._cts?.Cancel();
        }

        private async UniTask<Res<AudioClip>> ReadAudioClip(CancellationToken token)
        {
            var request = UnityWebRequestMultimedia.GetAudioClip("file://" + this._audioFilePath, AudioType.MPEG);
            await request.SendWebRequest().ToUniTask(cancellationToken: token);
            if (request.result != UnityWebRequest.Result.Success) return request.error;
            
            var audioClip = DownloadHandlerAudioClip.GetContent(request);
            // A successful request can still yield no clip if the bytes are not valid audio.
            if (audioClip == null) return $"Loading AudioClip from {this._audioFilePath} failed, while converting data.";
            return audioClip;
        }

        private async UniTask<Res> Synthesize(string text, CancellationToken cancellationToken)
        {
            // Line endings are normalised and surrounding whitespace trimmed before the text is
            // sent.
            text = text.Replace("\r\n", "\n");
            text = text.Trim();
            var requestBody = ExpoSpeakerRequestBody.FromSettings(text, this._settings);
            var result = await this.SendRequest(requestBody, cancellationToken);
            if (result.IsErr(out var e, out var responseData)) return e;
            
            try
            {
                var streamDirectory = Path.GetDirectoryName(this._audioFilePath);
                // The media directory is created when missing, and the old file is deleted before
                // the new bytes are written.
                if (!Directory.Exists(streamDirectory)) Directory.CreateDirectory(streamDirectory);
                File.Delete(this._audioFilePath);
                await File.WriteAllBytesAsync(this._audioFilePath, responseData, cancellationToken);
                return Res.Ok();
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        private async UniTask<Res<byte[]>> SendRequest(ExpoSpeakerRequestBody requestBody, CancellationToken cancellationToken)
        {
            var json = JsonConvert.SerializeObject(requestBody);
            Debug.Log("[ExpoSpeaker] Request: " + json);
            var bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
            var www = new UnityWebRequest(this._settings.EndPoint, "POST");
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            // UnityWebRequest timeout in seconds.
            www.timeout = 10;
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Authorization", "Bearer " + this._settings.Key);
            
            try
            {
                var result = await www.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
                if (result.result != UnityWebRequest.Result.Success)
                {
                    var errorMessage = $"[{nameof(ExpoSpeaker)}] Failed to send request. Error: {result.error}. Code: {result.responseCode}";
                    var httpCode = result.responseCode;
                    // A 5xx status, e.g. 503, is returned as an Exception value, while other
                    // failures such as 404 become a string error.
                    if (httpCode >= 500 && httpCode < 600)
                    {
                        return new Exception(errorMessage);
                    }
                    return Res<byte[]>.Err(errorMessage);
                }

                var responseData = result.downloadHandler.data;
                Debug.Log($"[{nameof(ExpoSpeaker)}] Response length: {responseData.Length}");
                return Res<byte[]>.Ok(responseData);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown, so Speak's handler can stop playback and pass it on.
                throw;
            }
            catch (UnityWebRequestException e) when (e.Message.ToLower().Contains("timeout"))
            {
                return new Exception(e.Message);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Dispose only cancels the current operation; it does not stop or clear the AudioSource.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }
    }
}
