/*
 * Adds a full-screen button to the shared app controls and wires it after the base Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Platform.Web
{
    /// <summary>The shared app controls plus the browser's full-screen switch.</summary>
    public class AppControlsWeb : CoreNonVr.AppControls.AppControls
    {
        [SerializeField] private Button fullScreen;

        protected new void Awake()
        {
            base.Awake();
            fullScreen.onClick.AddListener(ToggleFullScreen);
        }

        /// <summary>
        /// Each press flips the current full-screen state.
        /// </summary>
        private static void ToggleFullScreen() => Screen.fullScreen = !Screen.fullScreen;
    }
}
