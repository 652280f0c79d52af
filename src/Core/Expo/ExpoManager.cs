/*
 * Switches the app in and out of an expo mode driven by signals, a wake-word recognizer and
 * function keys. A toggle signal covers the screen with a blackout and a loading view, builds
 * display objects on a scene canvas and makes sure the recognizer's language package is present.
 * Enable then recreates the remote assistant, initializes the character and starts wake-word
 * listening. When activation fails or the mode is turned off, the display objects are destroyed,
 * and turning the mode off also stops recognition. The session flag IsExpoModeActive records the
 * outcome, and the reset path reads it before a full teardown and rebuild.
 */
using System;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Blackout;
using Core.Common;
using Core.Expo.Service;
using Core.PF;
using Core.PF.TitleData;
using Core.Signals;
using Core.UI.ChatAi;
using Core.UI.MessageHint;
using Core.Loading;
using Core.CorrectnessIndicator;
using Core.SpeechRecognition;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Core.Expo
{
    public class ExpoManager : MonoBehaviour
    {
        private ToggleExpoModeSignal _toggleExpoModeSignal;

        /// <summary>
        /// Replaced on every Enable, after the previous instance is finished and disposed; the last
        /// instance is disposed in OnDestroy.
        /// </summary>
        private RemoteAssistantServiceBase _assistantService;

        [SerializeField] private CharacterManager characterManager;
        [SerializeField] private ExpoVideoPlayer videoPlayerPrefab;
        [SerializeField] private VolumeDataVisualizer volumeDataVisualizerPrefab;
        [SerializeField] private MessageHintController hintControllerPrefab;
        [SerializeField] private ChoiceButton choiceButtonPrefab;

        [Inject] private readonly PlayfabTitleData _titleData;
        [Inject] private readonly PlayfabService _playfabService;
        [Inject] private readonly IBlackout _blackout;
        [Inject] private readonly ICorrectnessIndicator _correctnessIndicator;
        [Inject] private readonly IWakeWordRecognizer _wakeWordRecognizer;
        [Inject] private readonly ILoading _loading;

        private ResetExpoSessionSignal _resetExpoSessionSignal;

        /// <summary>
        /// Flipped by F6 and read through MuteAssistant, which is handed to the assistant service
        /// as a delegate, so each call returns the current value.
        /// </summary>
        private bool _muteAssistant = false;

        /// <summary>
        /// Handles to the display objects made by SetupLcdCanvas, kept so that DisableLcdCanvas can
        /// destroy them later.
        /// </summary>
        private GameObject _lcdMaskPanel;
        private ExpoVideoPlayer _lcdVideoPlayer;
        private VolumeDataVisualizer _lcdVolumeDataVisualizer;

        public bool MuteAssistant()
        {
            return _muteAssistant;
        }

        /// <summary>
        /// Subscribes to the two signals and the recognizer event; OnDestroy removes the same three
        /// handlers.
        /// </summary>
        private void Awake()
        {
            Supyrb.Signals.Get(out _toggleExpoModeSignal);
            _toggleExpoModeSignal.AddListener(OnToggleExpoMode);

            _wakeWordRecognizer.OnStartWordRecognized += OnStartWordRecognized;

            Supyrb.Signals.Get(out _resetExpoSessionSignal);
            _resetExpoSessionSignal.AddListener(OnResetExpoSessionSignal);
        }

        /// <summary>
        /// Ignored until Enable has created a service, and while IsWsAlive reports true, so
        /// repeated start words do not reconnect. Otherwise it shows the indicator, connects and
        /// stops wake-word recording.
        /// </summary>
        private void OnStartWordRecognized()
        {
            if (_assistantService == null)
            {
                return;
            }

            if (_assistantService.IsWsAlive())
            {
                return;
            }

            _correctnessIndicator.Show(true)
                .Forget();

            _assistantService.Connect();
            _wakeWordRecognizer.StopRecording();
        }

        private void OnToggleExpoMode(bool active)
        {
            OnToggleExpoModeAsync(active).Forget();
        }

        private async UniTaskVoid OnToggleExpoModeAsync(bool active)
        {
            // The blackout is awaited before any setup. Its hide task is fired in finally, so the
            // screen is uncovered even if a step throws.
            var bs = await _blackout.ShowAndGetHideTask(showDelay: 0, hideDelay: 0);
            _loading.Show(TextData.Get(8));
            try
            {
                if (active)
                {
                    SetupLcdCanvas(out var videoPlayer, out var choicesContainer, out var messageHintController,
                        out var volumeDataVisualizer);

                    // The language package is checked before Enable, and a failure here skips
                    // Enable entirely.
                    if ((await _wakeWordRecognizer.CheckAndDownloadLanguagePackage(_loading,
                            _playfabService.GetApiAccess(), CancellationToken.None)).IsErr(out var err))
                    {
                        Supyrb.Signals.Get<ShowWarningSignal>()
                            .Dispatch(new Warning1Config($"error: {err}"));

                        // Setting active to false makes the code below tear down the display
                        // objects and report the mode as off.
                        active = false;
                    }
                    else if (Enable(videoPlayer, choicesContainer, messageHintController, volumeDataVisualizer)
                                 .IsErr(out var err1))
                    {
                        Supyrb.Signals.Get<ShowWarningSignal>()
                            .Dispatch(new Warning1Config($"error: {err1}"));

                        active = false;
                    }
                }
                else
                {
                    Disable();
                }

                // Runs both for a requested deactivation and for a failed activation, removing the
                // canvas objects in both cases.
                if (!active)
                {
                    DisableLcdCanvas();
                }

                // Listeners and the session flag get the final outcome, not the requested value.
                Supyrb.Signals.Get<ExpoModeToggledSignal>()
                    .Dispatch(active);
                SessionData.Set(SessionData.Key.IsExpoModeActive, active);
            }
            finally
            {
                _loading.Hide();
                bs.FireOperation();
            }
        }

        private void DisableLcdCanvas()
        {
            // Removes the MaskPanel, video player and volume meter made by SetupLcdCanvas.
            if (_lcdMaskPanel != null)
            {
                // The choices container and the hint controller are children of the mask, so they
                // are destroyed with it. Unity's overloaded null checks also skip objects that are
                // already destroyed.
                Destroy(_lcdMaskPanel);
            }

            if (_lcdVideoPlayer != null)
            {
                Destroy(_lcdVideoPlayer.gameObject);
            }

            if (_lcdVolumeDataVisualizer != null)
            {
                Destroy(_lcdVolumeDataVisualizer.gameObject);
            }

            // Clearing the fields makes a second call do nothing.
            _lcdMaskPanel = null;
            _lcdVideoPlayer = null;
            _lcdVolumeDataVisualizer = null;
        }

        /// <summary>
        /// Picks a canvas from the loaded scenes, inactive ones included, and skips objects in
        /// DontDestroyOnLoad. With FindObjectsSortMode.None, the choice among several canvases
        /// follows no defined order. SetupLcdCanvas needs a non-null result.
        /// </summary>
        protected virtual Canvas GetLcdCanvas()
        {
            return FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .FirstOrDefault(c => c.gameObject.scene.name != "DontDestroyOnLoad");
        }

        private void SetupLcdCanvas(out ExpoVideoPlayer videoPlayer, out Transform choicesContainer,
            out MessageHintController messageHintController, out VolumeDataVisualizer volumeDataVisualizer)
        {
            var canvas = GetLcdCanvas();

            // Existing display objects are removed first, so repeated setup does not stack copies.
            DisableLcdCanvas();

            var mask = new GameObject { name = "MaskPanel" };
            _lcdMaskPanel = mask;
            mask.transform.SetParent(canvas.transform, false);
            // Adding a UI component gives the object a RectTransform in place of its Transform,
            // which GetComponent<RectTransform> then finds below.
            mask.AddComponent<RectMask2D>();

            mask.AddComponent<UnityEngine.UI.Image>().color =
                ColorUtility.TryParseHtmlString("#3F3F3F", out var color) ? color : Color.white;

            var rect = mask.GetComponent<RectTransform>();
            rect.pivot = new Vector2(0.5f, 0.5f);
            // Anchors from 0 to 1 with zero offsets stretch the mask over the whole canvas.
            rect.anchorMax = new Vector2(1, 1);
            rect.anchorMin = new Vector2(0f, 0f);
            rect.sizeDelta = new Vector2(1f, 1f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;


            var choicesContainerTmp = new GameObject { name = "ChoicesContainer" };
            choicesContainerTmp.transform.SetParent(mask.transform, false);

            var flowLayoutGroup =
                choicesContainerTmp.AddComponent<UnityEngine.UI.Extensions.FlowLayoutGroup>();

            var choicesContainerRect = choicesContainerTmp.GetComponent<RectTransform>();
            choicesContainer = choicesContainerRect;
            choicesContainerRect.pivot = new Vector2(0.5f, 0.5f);
            choicesContainerRect.anchorMax = new Vector2(1, 1);
            choicesContainerRect.anchorMin = new Vector2(0f, 0f);
            choicesContainerRect.sizeDelta = new Vector2(1f, 1f);
            // offsetMin is (left, bottom) and offsetMax is (right, top), with negative values
            // pointing inward. The container is therefore inset 100 on each side, 200 at the
            // bottom and 100 at the top.
            choicesContainerRect.offsetMin = new Vector2(100, 200);
            choicesContainerRect.offsetMax = new Vector2(-100, -100);

            flowLayoutGroup.padding = new RectOffset(0, 0, 0, 0);
            flowLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            flowLayoutGroup.SpacingX = 100f;
            flowLayoutGroup.SpacingY = 100f;

            // The hint is placed under the mask, 130 units above its anchor.
            messageHintController = Instantiate(hintControllerPrefab, rect);
            messageHintController.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 130);

            // The video player and the volume meter are parented to the canvas, not to the mask,
            // so they need their own fields to be destroyed.
            videoPlayer = Instantiate(videoPlayerPrefab, canvas.transform);
            _lcdVideoPlayer = videoPlayer;

            volumeDataVisualizer = Instantiate(volumeDataVisualizerPrefab, canvas.transform);
            volumeDataVisualizer.Reset();
            _lcdVolumeDataVisualizer = volumeDataVisualizer;
        }

        /// <summary>
        /// Rebuilds an active expo session. It is skipped while another blackout is running or when
        /// the mode is off. Unlike the toggle path, it shows no loading view and does no language
        /// package check.
        /// </summary>
        private async UniTaskVoid HardReset()
        {
            if (_blackout.IsBlackInProgress())
            {
                return;
            }

            if (!SessionData.Get(SessionData.Key.IsExpoModeActive, false))
            {
                return;
            }

            var bs = await _blackout.ShowAndGetHideTask(showDelay: 0, hideDelay: 0);
            try
            {
                // Teardown runs before SetupLcdCanvas, so the old display objects are removed
                // before new ones are created.
                Disable();
                DisableLcdCanvas();

                SetupLcdCanvas(out var videoPlayer, out var choicesContainer, out var messageHintController,
                    out var volumeDataVisualizer);

                // On failure, the mode is reported as off and the session flag is cleared, so
                // later reset signals are ignored.
                if (Enable(videoPlayer, choicesContainer, messageHintController, volumeDataVisualizer).IsErr(out var err))
                {
                    Supyrb.Signals.Get<ShowWarningSignal>()
                        .Dispatch(new Warning1Config($"error: {err}"));

                    Supyrb.Signals.Get<ExpoModeToggledSignal>()
                        .Dispatch(false);
                    SessionData.Set(SessionData.Key.IsExpoModeActive, false);
                }
            }
            finally
            {
                bs.FireOperation();
            }
        }

        /// <summary>
        /// Each early return gives an error message, which callers show in a warning. The steps run
        /// in order: settings, character, recognizer, and then assistant Init, which receives the
        /// character's audio source and the display objects.
        /// </summary>
        private Res Enable(
            ExpoVideoPlayer videoPlayer,
            Transform choicesContainer,
            MessageHintController messageHintController,
            VolumeDataVisualizer volumeDataVisualizer)
        {
            _assistantService?.Finish();
            _assistantService?.Dispose();

            // The service is created before the settings check, with a null URL if the settings
            // are absent, so a failed Enable still leaves a new service in _assistantService.
            _assistantService =
                new RemoteAssistantServiceBase(choiceButtonPrefab, MuteAssistant, _titleData.ExpoSettings.OrDefault()?.AssistantUrl);

            if (!_titleData.ExpoSettings.IsSome(out var expoSettings))
            {
                return "expo settings not initialized on title data";
            }

            // Looks for a transform named exactly "DA1-F" anywhere, inactive objects included; the
            // result, null if none is found, is passed to characterManager.Init as is.
            var lipSyncSource =
                FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                    ?.FirstOrDefault(t => t.name == "DA1-F");

            if (!characterManager.Init(lipSyncSource).IsSome(out var audioSource))
            {
                return "failed to init character manager";
            }

            if (_wakeWordRecognizer.Initialize(expoSettings.StartWord).IsErr(out var err))
            {
                Debug.LogError(err);
                return "failed to init wake word recognizer";
            }

            // Listening starts only after the recognizer has initialized with the configured start
            // word.
            _wakeWordRecognizer.StartRecording();
            Debug.Log(">>> Wake word recognition started");

            _assistantService.Init(expoSettings,
                audioSource,
                videoPlayer,
                choicesContainer,
                messageHintController,
                volumeDataVisualizer);

            return Res.Ok();
        }

        /// <summary>
        /// Stops listening and finishes the character and the assistant without disposing the
        /// service; the next Enable or OnDestroy disposes it.
        /// </summary>
        private void Disable()
        {
            _wakeWordRecognizer.StopRecording();
            Debug.Log(">>> Wake word recognition stopped");

            characterManager.Finish();
            _assistantService?.Finish();
        }

        private void OnDestroy()
        {
            _wakeWordRecognizer.OnStartWordRecognized -= OnStartWordRecognized;

            _toggleExpoModeSignal?.RemoveListener(OnToggleExpoMode);

            _assistantService?.Dispose();

            _resetExpoSessionSignal?.RemoveListener(OnResetExpoSessionSignal);
        }

        /// <summary>
        /// Acts only while the mode is active; HardReset checks the flag again, together with the
        /// blackout state.
        /// </summary>
        private void OnResetExpoSessionSignal()
        {
            if (!SessionData.Get(SessionData.Key.IsExpoModeActive, false))
            {
                return;
            }

            HardReset().Forget();
        }

        private void Update()
        {
            // F5 does not call HardReset directly; it goes through the reset signal and so through
            // the checks in OnResetExpoSessionSignal.
            if (Input.GetKeyDown(KeyCode.F5))
            {
                Supyrb.Signals.Get<ResetExpoSessionSignal>()
                    .Dispatch();
            }

            // Location sounds toggle system
            if (Input.GetKeyDown(KeyCode.F7))
            {
                // Find the ClinicSound GameObject (assumes it's named "ClinicSound")
                var clinicSound = GameObject.Find("ClinicSound");
                if (clinicSound != null && clinicSound.TryGetComponent<AudioSource>(out var audioSource))
                {
                    audioSource.enabled = !audioSource.enabled;
                    Debug.Log($"Location sounds: {(audioSource.enabled ? "ENABLED" : "DISABLED")}");
                }
            }

            // toggle assistant mute for debug purposes
            if (Input.GetKeyDown(KeyCode.F6))
            {
                _muteAssistant = !_muteAssistant;
                Debug.Log($"Assistant: {(_muteAssistant ? "MUTED" : "UNMUTED")}");
            }
        }
    }
}
