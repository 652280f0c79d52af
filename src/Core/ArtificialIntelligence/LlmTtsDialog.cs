/*
 * Turns a model answer into a playable clip on demand. GetAudioClip asks TtsLoader which files
 * must be synthesized, downloads them, and then loads the answer's file through the speech
 * processor. After the first success the clip is kept in the instance, so later calls return it
 * without network or disk work. Failures are logged and return None, and nothing is stored, so the
 * next call tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Api.Tts;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.ArtificialIntelligence
{
    /// <summary>
    /// One question and the model's answer, with the voice the answer is to be spoken in. The
    /// audio is synthesized and cached on first request.
    /// </summary>
    public class LlmTtsDialog
    {
        public readonly string Question;
        public readonly string Answer;
        public readonly VoiceConfig VoiceConfig;

        private readonly IApiAccessProvider _apiAccessProvider;
        private readonly ILocalSpeechProcessor _speechProcessor;
        /// <summary>
        /// Set only after a successful load, and checked first on every call.
        /// </summary>
        private Opt<AudioClip> _clip;

        public LlmTtsDialog(string question, string answer, VoiceConfig voiceConfig,
            IApiAccessProvider apiAccessProvider, ILocalSpeechProcessor speechProcessor)
        {
            Question = question;
            Answer = answer;
            VoiceConfig = voiceConfig;
            _apiAccessProvider = apiAccessProvider;
            _speechProcessor = speechProcessor;
        }

        /// <summary>None when there is no voice, no backend or the synthesis failed (logged).</summary>
        public async UniTask<Opt<AudioClip>> GetAudioClip(CancellationToken cancellationToken = default)
        {
            if (_clip.IsSome()) return _clip;
            // With no voice config, a blank answer or no speech processor there is nothing to
            // voice, so None is returned without logging.
            if (VoiceConfig == null || string.IsNullOrWhiteSpace(Answer) || _speechProcessor == null) return Opt<AudioClip>.None();

            var request = new SpeechLoadRequest(Answer, VoiceConfig);
            var access = _apiAccessProvider?.GetApiAccess() ?? Opt<ApiAccess>.None();
            // When the answer's file is already cached, the returned map is empty and the download
            // step gets an empty list.
            var synth = await TtsLoader.SynthesizeCache(access, new List<SpeechLoadRequest> { request }, cancellationToken);
            if (synth.IsErr(out Exception synthErr, out var response))
            {
                Debug.LogError($"[{nameof(LlmTtsDialog)}] Speech synthesis failed: {synthErr}");
                return Opt<AudioClip>.None();
            }

            // Each map entry's address and key are passed, in that order, to build one download
            // config.
            var download = await BatchFileDownloader.Download(
                response.Batch.Select(kvp => (BatchFileDownloadConfig)new SpeechBinaryBatchFileDownloadConfig(kvp.Value, kvp.Key)).ToList(),
                cancellationToken: cancellationToken);
            if (download.IsErr(out Exception downloadErr))
            {
                Debug.LogError($"[{nameof(LlmTtsDialog)}] Speech download failed: {downloadErr}");
                return Opt<AudioClip>.None();
            }

            // The clip is loaded from the same path that TtsLoader checks,
            // DirectoryPath.LocalAudioDir plus the request's key, so a cached file and a freshly
            // downloaded one are found the same way.
            var clipRes = await _speechProcessor.LoadAudioClipFromFile(DirectoryPath.LocalAudioDir + request.Key, cancellationToken);
            if (clipRes.IsErr(out Exception clipErr, out var clip))
            {
                Debug.LogError($"[{nameof(LlmTtsDialog)}] Speech load failed: {clipErr}");
                return Opt<AudioClip>.None();
            }

            _clip = clip;
            return _clip;
        }
    }
}
