using System.IO;
using Core.Common;
using Core.DevelopersMode;
using Core.Settings;
using Core.Warning;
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
        // A setting changed in the panel (016's diagnoses switch, 059's zoom of the app's canvases) changes
        // what it controls, and after a restart over the same data folder it is there again.
        [Fact]
        public void ChangedSettingsTakeEffectAndAreThereAgainAfterARestart()
        {
            string root;
            float zoom;
            // A canvas that scene loads keep, as the app's own are.
            var scene = new GameObject("app canvas", typeof(Canvas));
            Object.DontDestroyOnLoad(scene);
            var canvas = scene.GetComponent<Canvas>();
            try
            {
                using (var start = new DesktopStart(withBackend: true))
                {
                    root = start.Root;
                    var (settings, zoomDropdown, selector) = Panel(start);
                    Assert.False(selector.EnvironmentFilter.DiagnosesDisabled);
                    var before = canvas.scaleFactor;

                    PlayerLoop.Click(settings.disableDiagnoses);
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

            PlayerLoop.Click(settings.developerModeTgl);
            Assert.True(prompt.root.activeSelf);
            prompt.passwordInput.text = "guess";
            PlayerLoop.Click(prompt.confirmButton);

            Assert.True(prompt.root.activeSelf);
            Assert.True(prompt.errorText.gameObject.activeSelf);
            Assert.False(settings.developerModeTgl.isOn);
            Assert.False(SessionData.Get(SessionData.Key.DeveloperModeOn, false));
            Assert.False(selector.EnvironmentFilter.IsDevMode);

            prompt.passwordInput.text = "pass-of-the-test";
            PlayerLoop.Click(prompt.confirmButton);

            Assert.False(prompt.root.activeSelf);
            Assert.True(settings.developerModeTgl.isOn);
            Assert.True(SessionData.Get(SessionData.Key.DeveloperModeOn, false));
            Assert.True(selector.EnvironmentFilter.IsDevMode);
        }

        // German beside English: the title data offers both, and the backend serves each English book as
        // the German one too.
        private static void German(string data)
        {
            Content.SetTitleData(data, "Language_V3", @"[{""LanguageCode"":""en"",""Title"":""English""},{""LanguageCode"":""de"",""Title"":""Deutsch""}]");
            foreach (var book in Directory.GetFiles(Path.Combine(data, "storage"), "en.json", SearchOption.AllDirectories))
                File.Copy(book, Path.Combine(Path.GetDirectoryName(book), "de.json"));
        }

        // The language chosen in the panel and confirmed restarts the app: the project context is built
        // again, and the new one runs in that language.
        [Fact]
        public void AChosenLanguageRestartsTheAppInIt()
        {
            using var start = new DesktopStart(withBackend: true, prepare: German);
            var settings = start.Container.Resolve<SettingsController>().GetComponent<SettingsView>();
            var first = start.Container;
            var loaded = false;
            void Loaded() => loaded = true;
            var signal = Supyrb.Signals.Get<Core.Signals.ApplicationLoadedSignal>();
            signal.AddListener(Loaded);

            settings.langDropdown.value = 1;
            var warning = Object.FindObjectOfType<WarningView>();
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf));
            PlayerLoop.Click(warning.warningButton1.btn);

            Assert.True(PlayerLoop.RunUntil(() => loaded));
            signal.RemoveListener(Loaded);
            Assert.NotSame(first, start.Container);
            Assert.True(settings == null);
            Assert.Equal("de", start.Container.Resolve<Language>().CurrentLanguage.LanguageCode);
            Assert.Equal("Deutsch", start.Container.Resolve<SettingsController>().GetComponent<SettingsView>().langDropdown.captionText.text);
        }
    }
}
