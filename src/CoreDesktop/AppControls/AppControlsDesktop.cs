/*
 * Window controls for the desktop build, layered on the shared non-VR app controls: minimize, a
 * windowed/fullscreen toggle, quit behind a confirmation warning, and an optional expo-mode
 * button. Awake wires the buttons and subscribes to two signals, and OnDestroy removes those two
 * subscriptions. Expo-mode requests go out as ToggleExpoModeSignal. ExpoModeToggledSignal
 * notifications then hide or restore the window buttons, the feedback and help buttons, and the
 * expo button itself, all together.
 */
using Core.Books;
using Core.Common;
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;
using Signal = Supyrb.Signal;
using Signals = Supyrb.Signals;

namespace CoreDesktop.AppControls
{
    public class AppControlsDesktop : CoreNonVr.AppControls.AppControls
    {
        [SerializeField] private Button minimize;

        [SerializeField] private Button resize;

        /// <summary>
        /// Optional in the scene; every use below is null-guarded.
        /// </summary>
        [SerializeField] private Button expoMode;

        [SerializeField] private Button close;

        private SetControlBoxSignal _setControlBoxSignal;
        private ExpoModeToggledSignal _toggleExpoModeSignal;

        protected void Awake()
        {
            base.Awake();
            minimize.onClick.AddListener(OnMinimizeButtonClick);
            resize.onClick.AddListener(UpdateScreenMode);
            close.onClick.AddListener(() =>
            {
                // Application.Quit is handed to the warning as its callback, so the app only quits
                // through that dialog.
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(TextData.Get(235), Application.Quit));
            });

            // Starts hidden; only an ExpoModeToggledSignal carrying false makes it visible.
            SetExpoModeButtonActive(false);

            Signals.Get(out _setControlBoxSignal);
            _setControlBoxSignal.AddListener(SetControlBoxStatus);

            Signals.Get(out _toggleExpoModeSignal);
            _toggleExpoModeSignal.AddListener(OnToggleExpoMode);

            expoMode?.onClick.AddListener(() =>
            {
                var lastActiveController = ISelectorController.LastActiveController;
                // While the last active controller is loading or running, a warning is shown and
                // expo mode is not requested.
                if (lastActiveController != null
                    && (lastActiveController.IsLoading()
                        || lastActiveController.IsRunning()))
                {
                    Signals.Get<ShowWarningSignal>()
                        .Dispatch(new Warning1Config(TextData.Get(748)));
                    return;
                }

                Signals.Get<ToggleExpoModeSignal>()
                    .Dispatch(true);
            });
        }

        /// <summary>
        /// Every element follows the inverse of the flag: true hides them all, false shows them
        /// all.
        /// </summary>
        private void OnToggleExpoMode(bool expoEnabled)
        {
            SetControlBoxStatus(!expoEnabled);
            feedback.gameObject.SetActive(!expoEnabled);
            help.gameObject.SetActive(!expoEnabled);
            SetExpoModeButtonActive(!expoEnabled);
        }

        private void SetExpoModeButtonActive(bool active)
        {
            if (expoMode != null)
            {
                expoMode.gameObject.SetActive(active);
            }
        }

        private void SetControlBoxStatus(bool status)
        {
            minimize.gameObject.SetActive(status);
            resize.gameObject.SetActive(status);
            close.gameObject.SetActive(status);
        }

        protected void OnDestroy()
        {
            base.OnDestroy();
            _setControlBoxSignal?.RemoveListener(SetControlBoxStatus);
            _toggleExpoModeSignal?.RemoveListener(OnToggleExpoMode);
        }

        private static void UpdateScreenMode()
        {
            // Listeners receive the new mode before it is applied; from windowed,
            // !Screen.fullScreen is true, so they get true and the screen then becomes fullscreen.
            Signals.Get<SetupResolutionOptionsSignal>().Dispatch(false, !Screen.fullScreen);
            Screen.fullScreen = !Screen.fullScreen;
        }

        #region Unity Window DLL Support

        //https://answers.unity.com/questions/17698/get-the-active-windows-handle-to-set-minimizehide.html
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr GetActiveWindow();

        #endregion Unity Window DLL Support

        #region Button Methods

        private void OnMinimizeButtonClick()
        {
            // Acts on whichever window is active at click time.
            ShowWindow(GetActiveWindow(), 2);
        }

        #endregion Button Methods
    }
}
