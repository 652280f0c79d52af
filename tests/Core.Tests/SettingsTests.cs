using Core.Common;
using Core.DevelopersMode;
using Core.Settings;
using CoreNonVr.FlashCards.Selector;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The desktop settings panel that the installers create.
    [Collection(PlayerLoop.Name)]
    public class SettingsTests
    {
        // A setting changed in the panel (016's diagnoses switch, 059's zoom of the scene's canvases) changes
        // what it controls, and after a restart over the same data folder it is there again.
        [Fact]
        public void ChangedSettingsTakeEffectAndAreThereAgainAfterARestart()
        {
            string root;
            float zoom;
            var scene = new GameObject("scene canvas", typeof(Canvas));
            var canvas = scene.GetComponent<Canvas>();
            try
            {
                using (var start = new DesktopStart(withBackend: true))
                {
                    root = start.Root;
                    var (settings, zoomDropdown, selector) = Panel(start);
                    Assert.False(selector.EnvironmentFilter.DiagnosesDisabled);
                    var before = canvas.scaleFactor;

                    settings.disableDiagnoses.isOn = true;
                    zoomDropdown.value = zoomDropdown.options.Count - 1;

                    Assert.True(selector.EnvironmentFilter.DiagnosesDisabled);
                    zoom = canvas.scaleFactor;
                    Assert.NotEqual(before, zoom);
                }

                canvas.scaleFactor = 1f;
                using (var restarted = new DesktopStart(withBackend: true, root: root))
                {
                    var (settings, zoomDropdown, selector) = Panel(restarted);
                    Assert.True(settings.disableDiagnoses.isOn);
                    Assert.True(selector.EnvironmentFilter.DiagnosesDisabled);
                    Assert.Equal(zoomDropdown.options.Count - 1, zoomDropdown.value);
                    Assert.Equal(zoom, canvas.scaleFactor);
                }
            }
            finally
            {
                Object.DestroyImmediate(scene);
            }
        }

        // The panel, its zoom (the one dropdown that 059 adds to its content) and a selector that hides diagnoses.
        private static (SettingsView, TMP_Dropdown, FlashCardsSelectorController) Panel(DesktopStart start)
        {
            var settings = start.Container.Resolve<SettingsController>().GetComponent<SettingsView>();
            return (settings, Assert.Single(settings.contentRoot.GetComponentsInChildren<TMP_Dropdown>(true)),
                Object.FindObjectOfType<FlashCardsSelectorController>());
        }

        // The developer-mode toggle asks for the password of the title data: a wrong one is refused, the
        // right one turns developer mode on for the selectors.
        [Fact]
        public void DeveloperModeRefusesAWrongPasswordAndOpensWithTheRightOne()
        {
            using var start = new DesktopStart(withBackend: true,
                prepare: data => Content.SetTitleData(data, "Developers_mode_pass", "pass-of-the-test"));
            var settings = start.Container.Resolve<SettingsController>().GetComponent<SettingsView>();
            var prompt = Object.FindObjectOfType<DevelopersModeView>();
            var selector = Object.FindObjectOfType<FlashCardsSelectorController>();

            settings.developerModeTgl.isOn = true;
            Assert.True(prompt.root.activeSelf);
            prompt.passwordInput.text = "guess";
            prompt.confirmButton.onClick.Invoke();

            Assert.True(prompt.root.activeSelf);
            Assert.True(prompt.errorText.gameObject.activeSelf);
            Assert.False(settings.developerModeTgl.isOn);
            Assert.False(SessionData.Get(SessionData.Key.DeveloperModeOn, false));
            Assert.False(selector.EnvironmentFilter.IsDevMode);

            prompt.passwordInput.text = "pass-of-the-test";
            prompt.confirmButton.onClick.Invoke();

            Assert.False(prompt.root.activeSelf);
            Assert.True(settings.developerModeTgl.isOn);
            Assert.True(SessionData.Get(SessionData.Key.DeveloperModeOn, false));
            Assert.True(selector.EnvironmentFilter.IsDevMode);
        }
    }
}
