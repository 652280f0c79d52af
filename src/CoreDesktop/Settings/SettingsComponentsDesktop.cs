using Core.Books;
using Core.Common;
using CoreNonVr.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace CoreDesktop.Settings
{
    /// <summary>
    /// The desktop build's part of the settings panel: a full-screen toggle, kept in "FULLSCREEN"
    /// (on unless switched off); the device shown is this installation's id.
    /// </summary>
    public class SettingsComponentsDesktop : SettingsComponentsNV
    {
        private const string FullScreenPrefKey = "FULLSCREEN";

        protected override void PostInit(Transform root)
        {
            var title = TextData.Get("SettingsFullScreen");
            Toggle fullScreen = CreateComponent(togglePrefab, root, string.IsNullOrEmpty(title) ? "Full screen" : title, GetToggleOffset());
            fullScreen.isOn = PlayerPrefs.GetInt(FullScreenPrefKey, 1) == 1;
            Screen.fullScreen = fullScreen.isOn;
            fullScreen.onValueChanged.AddListener(SetFullScreen);
        }

        private static void SetFullScreen(bool value)
        {
            Screen.fullScreen = value;
            PlayerPrefs.SetInt(FullScreenPrefKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }

        public override string GetDeviceIdToDisplay() => SessionData.DeviceUid;
    }
}
