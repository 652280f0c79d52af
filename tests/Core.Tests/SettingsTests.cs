using System.IO;
using Core.Common;
using Core.DevelopersMode;
using Core.Settings;
using CoreNonVr.FlashCards.Selector;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The desktop settings panel that the installers create.
    [Collection(PlayerLoop.Name)]
    public class SettingsTests
    {
        // A title data value beside the shipped ones, as the PlayFab stand-in keeps them: a string each.
        internal static void SetTitleData(string data, string name, string value)
        {
            var file = Path.Combine(data, "titledata.json");
            var titleData = JObject.Parse(File.ReadAllText(file));
            titleData[name] = value;
            File.WriteAllText(file, titleData.ToString());
        }

        // The developer-mode toggle asks for the password of the title data: a wrong one is refused, the
        // right one turns developer mode on for the selectors.
        [Fact]
        public void DeveloperModeRefusesAWrongPasswordAndOpensWithTheRightOne()
        {
            using var start = new DesktopStart(withBackend: true,
                prepare: data => SetTitleData(data, "Developers_mode_pass", "pass-of-the-test"));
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
