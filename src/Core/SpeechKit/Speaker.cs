/*
 * Plays characters' spoken lines through Unity AudioSources, either from a clip passed in or from
 * an audio file cached on disk under a key built from the text and voice config. PreloadSpeech
 * asks TtsLoader to synthesize the requests and then batch-downloads the results, so that
 * SpeakPreloaded can load them afterwards. IsSpeaking combines the _isProcessing flag with the
 * current source's playing state. StopSpeaking clears that flag, which also ends the clock-timed
 * waits used when there is no source or no clip. The speak methods stop earlier playback, then use
 * the given source if it is active in the hierarchy, and otherwise the main source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Api.Files.Download;
using Core.Api.Files.Upload;
using Core.Api.Tts;
using Core.Common;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Core.SpeechKit
{
	[UsedImplicitly]
	public sealed class Speaker : IDisposable
	{
		/// <summary>
		/// Set at the start of a speak call and cleared in its finally block, or set on resume
		/// until the clip stops playing; the timed waits in PlayAudioClip and Simulate end as soon
		/// as it reads false.
		/// </summary>
		private bool _isProcessing;

		private readonly AudioSource _mainAudioSource;
		private readonly Language _language;
		private readonly IApiAccessProvider _apiAccessProvider;
		private readonly ILocalSpeechProcessor _speechProcessor;

		public bool IsSpeaking => _isProcessing || IsPlaying;

		/// <summary>
		/// Every type starts as Female. Types missing from this map, such as None or Mamma, make
		/// GetCharacterTypeGender throw KeyNotFoundException until SetCharacterTypeGender adds
		/// them.
		/// </summary>
		private readonly Dictionary<CharacterType, CharacterGender>
			_gendersByCharacterType = new()
			{
				{ CharacterType.Doctor, CharacterGender.Female },
				{ CharacterType.Patient, CharacterGender.Female },
				{ CharacterType.Assistant, CharacterGender.Female },
				{ CharacterType.ParentOfPatient, CharacterGender.Female },
			};

		private AudioSource _currentAudioSource;

		/// <summary>
		/// The main source is consulted only when no current source is set, and both may be null,
		/// which counts as not playing.
		/// </summary>
		private bool IsPlaying => _currentAudioSource != null
			? _currentAudioSource.isPlaying
			: _mainAudioSource != null && _mainAudioSource.isPlaying;

		public Speaker(
			[CanBeNull] AudioSource audioSource,
			Language language,
			IApiAccessProvider apiAccessProvider,
			ILocalSpeechProcessor speechProcessor
		)
		{
			_mainAudioSource = audioSource;
			_currentAudioSource = _mainAudioSource;
			_language = language;
			_apiAccessProvider = apiAccessProvider;
			_speechProcessor = speechProcessor;
		}

		public static CharacterGender SavedDoctorGender
		{
			// Stored as an int where 0 means Female and any other value means Male, so an unset
			// key reads as Female.
			get => PlayerPrefs.GetInt("DOCTOR_GENDER", 0) != 0 ? CharacterGender.Male : CharacterGender.Female;
			set
			{
				PlayerPrefs.SetInt("DOCTOR_GENDER", value == CharacterGender.Female ? 0 : 1);
				PlayerPrefs.Save();
			}
		}

		public void Dispose()
		{
			if (_currentAudioSource != null)
			{
				_currentAudioSource.Pause();
			}
		}

		public async UniTask WaitSpeaking(CancellationToken token = default)
		{
			// Even when idle, state is reset and one frame is yielded, so callers always continue
			// on a later frame.
			if (!IsSpeaking)
			{
				StopSpeaking();

				await UniTask.Yield(token);
				return;
			}

			await UniTask.WaitWhile(() => IsSpeaking, cancellationToken: token);

			// Wait one frame to ensure AudioSource is stopped
			await UniTask.Yield(token);
		}

		public void PauseSpeaking()
		{
			if (_currentAudioSource != null)
			{
				_currentAudioSource.Pause();
			}
		}

		public void ResumeSpeaking()
		{
			// Resumes only when the playback position is more than 0.001 s from zero, so a source
			// sitting at the start of its clip is not restarted.
			if (_currentAudioSource != null && Math.Abs(_currentAudioSource.time) > 0.001f)
			{
				_currentAudioSource.Play();
				_isProcessing = true;
				// Fire-and-forget watcher that clears _isProcessing once the resumed clip stops.
				CheckSpeakerStatusInvoke().Forget();
			}
		}

		/// <summary>
		/// Takes no cancellation token; it also ends if the current source becomes null.
		/// </summary>
		public async UniTask CheckSpeakerStatusInvoke()
		{
			await UniTask.WaitWhile(() => _currentAudioSource != null && _currentAudioSource.isPlaying);
			_isProcessing = false;
		}

		public void StopSpeaking()
		{
			_isProcessing = false;

			if (_currentAudioSource != null)
			{
				_currentAudioSource.Stop();
			}

			if (_mainAudioSource != null)
			{
				_mainAudioSource.Stop();
			}
		}

		public async UniTask SpeakAudioClip(
			string text,
			Opt<AudioClip> audioClipOpt,
			AudioSource audioSource = null,
			CancellationToken cancellationToken = default)
		{
			try
			{
				StopSpeaking();
				_isProcessing = true;

				// If the supplied source is inactive, the main source is used. It may be null, in
				// which case PlayAudioClip only waits out the clip's length.
				_currentAudioSource = audioSource != null && audioSource.gameObject.activeInHierarchy
					? audioSource
					: _mainAudioSource;

				if (audioClipOpt.IsSome(out AudioClip audioClip))
				{
					await PlayAudioClip(audioClip, cancellationToken);
				}
				else
				{
					await Simulate(text, new Exception("No audio clip"), cancellationToken);
				}
			}
			finally
			{
				// Runs on cancellation or exception too, so IsSpeaking cannot stay stuck on the
				// flag.
				_isProcessing = false;
			}
		}

		public async UniTask PreloadAndSpeak(
			string text,
			CharacterType characterType,
			AudioSource audioSource = null,
			CancellationToken token = default)
		{
			var cancellationToken = token;
			Res preloadRes = await PreloadSpeech(new List<SpeechLoadRequest>
			{
				SpeechLoadRequestFromCharacter(
					text, _language.CurrentLanguage, characterType, GetCharacterTypeGender(characterType)
				)
			}, null, null, cancellationToken);
			// A preload failure is only logged. SpeakPreloaded still runs and falls back to
			// Simulate if the file cannot be loaded.
			if (preloadRes.IsErr(out Exception preloadErr))
			{
				Debug.LogError($"[Speaker] Preload failed in PreloadAndSpeak: {preloadErr}");
			}

			await SpeakPreloaded(text, characterType, audioSource, cancellationToken);
		}

		public async UniTask SpeakPreloadedFromFolder(
			string text,
			CharacterType characterType,
			string folderPath = null,
			AudioSource audioSource = null,
			CancellationToken cancellationToken = default)
		{
			// Empty text returns at once and leaves any current playback running.
			if (text.IsNullOrEmpty())
			{
				return;
			}

			try
			{
				StopSpeaking();
				_isProcessing = true;

				VoiceConfig voiceConfig =
					GetVoiceConfigFromLanguage(characterType, GetCharacterTypeGender(characterType),
						_language.CurrentLanguage);
				if (folderPath == null)
				{
					folderPath = DirectoryPath.LocalAudioDir;
				}

				// The file name comes from SpeechLoadRequest.GetKey with the same text and voice
				// config that PreloadAndSpeak sends to PreloadSpeech.
				string filePath = UnixPath.Combine(folderPath, SpeechLoadRequest.GetKey(text, voiceConfig));

				_currentAudioSource = audioSource != null && audioSource.gameObject.activeInHierarchy
					? audioSource
					: _mainAudioSource;

				Res<AudioClip> audioClipRes =
					await _speechProcessor.LoadAudioClipFromFile(filePath, cancellationToken: cancellationToken);
				// A load error does not propagate; it is logged by Simulate, which waits a time
				// based on the word count instead.
				if (audioClipRes.IsErr(out Exception err, out AudioClip audioClip))
				{
					await Simulate(text, err, cancellationToken);
				}
				else
				{
					await PlayAudioClip(audioClip, cancellationToken);
				}
			}
			finally
			{
				_isProcessing = false;
			}
		}

		public UniTask SpeakPreloaded(
			string text,
			CharacterType characterType = CharacterType.Doctor,

			AudioSource audioSource = null,
			CancellationToken cancellationToken = default) =>
			SpeakPreloadedFromFolder(text, characterType, null, audioSource, cancellationToken);

		/// <summary>
		/// Adds or replaces an entry. Alias members share their base member's value, so setting
		/// Player also changes Doctor.
		/// </summary>
		public void SetCharacterTypeGender(CharacterType characterType, CharacterGender gender = CharacterGender.Female) =>
			_gendersByCharacterType[characterType] = gender;

		public CharacterGender GetCharacterTypeGender(CharacterType characterType) =>
			_gendersByCharacterType[characterType];

		private async UniTask PlayAudioClip(AudioClip audioClip, CancellationToken cancellationToken)
		{
			// With no source to play on, the clip's length is waited out so pacing is kept.
			if (_currentAudioSource == null)
			{
				// Uses wall-clock time, so the wait is not affected by Unity's time scale.
				DateTime start = DateTime.Now;
				await UniTask.WaitUntil(
					() => start + TimeSpan.FromSeconds(audioClip.length) < DateTime.Now || !_isProcessing,
					cancellationToken: cancellationToken
				);
				return;
			}
			_currentAudioSource.Stop();
			_currentAudioSource.clip = audioClip;
			_currentAudioSource.Play();

			// A paused source reports isPlaying as false, so PauseSpeaking also ends this wait.
			await UniTask.WaitWhile(
				() => _currentAudioSource != null && _currentAudioSource.isPlaying,
				cancellationToken: cancellationToken
			);

			// Wait one frame to ensure AudioSource is stopped
			await UniTask.Yield(cancellationToken);
		}

		private async UniTask Simulate(string text, Exception exception, CancellationToken cancellationToken)
		{
			// Allows 0.6 s per space-separated part: "see you soon" gives 3 parts, so 1.8 s.
			// Doubled spaces add empty parts, and empty text still counts as one part.
			float simulationSeconds = 0.6f * text.Split(" ").Length;
			Debug.LogError(
				$"[Speaker] Failed to start speaking, falling back to simulation, " +
				$"simulating for {simulationSeconds} seconds. Text and error on next lines... \n{text}\nError: {exception}"

			);
			DateTime start = DateTime.Now;
			await UniTask.WaitUntil(
				() => start + TimeSpan.FromSeconds(simulationSeconds) < DateTime.Now || !_isProcessing,
				cancellationToken: cancellationToken
			);
		}

		public async UniTask<Res> PreloadSpeech(
			List<SpeechLoadRequest> requests,
			Action<string> onSingleSpeechLoaded = null,
			Action<float> onProgress = null,
			CancellationToken cancellationToken = default)
		{
			Res<SpeechLoadResponse> response =
				await TtsLoader.SynthesizeCache(_apiAccessProvider.GetApiAccess(), requests, cancellationToken);
			if (response.IsErr(out Exception err, out SpeechLoadResponse singleSpeechLoadResponse))
			{
				return (Res)$"[{nameof(Speaker)}] Failed to preload speech: {err}";
			}

			// Each Batch entry becomes one download config built from the entry's value and key.
			// onProgress is passed straight through to the downloader.
			Res downloadRes = await BatchFileDownloader.Download(
				singleSpeechLoadResponse.Batch.Select<KeyValuePair<string, string>, BatchFileDownloadConfig>(kvp =>
						new SpeechBinaryBatchFileDownloadConfig(kvp.Value, kvp.Key))
					.ToList(),
				config =>
				{
					// The cast holds because every config in the list above is built as this type.
					var speechConfig = (SpeechBinaryBatchFileDownloadConfig)config;
					onSingleSpeechLoaded?.Invoke(speechConfig.S3RelativeKey);
				},
				onProgress,
				cancellationToken: cancellationToken
			);

			return downloadRes;
		}

		public static SpeechLoadRequest SpeechLoadRequestFromCharacter(
			string name,
			LanguageModel language,
			CharacterType characterType = CharacterType.Assistant,
			CharacterGender gender = CharacterGender.Female
		)
		{
			VoiceConfig voiceConfig = GetVoiceConfigFromLanguage(characterType, gender, language);
			return new SpeechLoadRequest(name, voiceConfig);
		}

		/// <summary>
		/// ParentOfPatient reuses the patient voices. Any type outside the four handled here, such
		/// as None or Child, throws ArgumentOutOfRangeException.
		/// </summary>
		public static VoiceConfig GetVoiceConfigFromLanguage(
			CharacterType type,
			CharacterGender gender,
			LanguageModel language
		) =>
			type switch
			{
				CharacterType.Doctor => gender switch
				{
					CharacterGender.Female => language.Speech.DoctorFemale,
					CharacterGender.Male => language.Speech.DoctorMale,
					_ => throw new ArgumentOutOfRangeException(nameof(gender), gender, null),
				},
				CharacterType.Patient => gender switch
				{
					CharacterGender.Female => language.Speech.PatientFemale,
					CharacterGender.Male => language.Speech.PatientMale,
					_ => throw new ArgumentOutOfRangeException(nameof(gender), gender, null),
				},
				CharacterType.Assistant => gender switch
				{
					CharacterGender.Female => language.Speech.AssistantFemale,
					CharacterGender.Male => language.Speech.AssistantMale,
					_ => throw new ArgumentOutOfRangeException(nameof(gender), gender, null),
				},
				CharacterType.ParentOfPatient => gender switch
				{
					CharacterGender.Female => language.Speech.PatientFemale,
					CharacterGender.Male => language.Speech.PatientMale,
					_ => throw new ArgumentOutOfRangeException(nameof(gender), gender, null),
				},
				_ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
			};
	}

	public enum CharacterGender
	{
		Female,
		Male,
	}

	/// <summary>
	/// Alias members share their base member's numeric value, so they select the same gender entry
	/// and voice. Members from None through Left have no default gender and no voice mapping.
	/// </summary>
	public enum CharacterType
	{
		Doctor,
		Patient,
		Assistant,
		ParentOfPatient,
		None,
		// Speakers named only in the subtitles of the hint panel.
		Mamma,
		Sister,
		Child,
		Model,
		Left,

		// Other names the program uses for the same voices.
		doctor = Doctor,
		student = Doctor,
		Player = Doctor,
		MainPlayer = Doctor,
		patient = Patient,
		PatientSpeaker = Patient,
		Actor = Patient,
		AI = Assistant,
		Ai = Assistant,
		Narrator = Assistant,
		Trainer = Assistant,
		Nurse = Assistant,
		Supporting = Assistant,
		NPC4 = Assistant,
		Other = Assistant,
		Parent = ParentOfPatient,
		ChildAndMother = ParentOfPatient,
		Environment = None,
	}
}
