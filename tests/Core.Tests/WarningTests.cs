using System.Collections.Generic;
using Core.Signals;
using Core.Warning;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The desktop warning panel that the installers create: each of its buttons runs its own callback.
    [Collection(PlayerLoop.Name)]
    public class WarningTests
    {
        [Fact]
        public void ATwoButtonWarningRunsOnlyThePressedButtonsCallback()
        {
            using var start = new DesktopStart();
            var view = Object.FindObjectOfType<WarningView>();
            var pressed = new List<string>();

            new Warning2Config("Leave the case?", () => pressed.Add("yes"), () => pressed.Add("no")).Dispatch();
            Assert.True(view.canvas.activeSelf);
            PlayerLoop.Click(view.warningButton2.btn);

            Assert.Equal(new[] { "no" }, pressed);
            Assert.False(view.canvas.activeSelf);
        }

        // The desktop app controls' close button asks before it quits.
        [Fact]
        public void TheCloseButtonQuitsOnceConfirmed()
        {
            using var start = new DesktopStart();
            var view = Object.FindObjectOfType<WarningView>();
            var controls = Object.FindObjectOfType<CoreDesktop.AppControls.AppControlsDesktop>();

            PlayerLoop.Click(Content.Field<UnityEngine.UI.Button>(controls, "close"));
            Assert.True(view.canvas.activeSelf);
            Assert.False(PlayerLoopRunner.QuitRequested);
            PlayerLoop.Click(view.warningButton1.btn);

            Assert.True(PlayerLoopRunner.QuitRequested);
        }
    }
}
