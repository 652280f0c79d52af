using System.Collections.Generic;
using Core.Signals;
using Core.Warning;
using UnityEngine;
using UnityEngine.EventSystems;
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
            view.warningButton2.btn.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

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

            Content.Field<UnityEngine.UI.Button>(controls, "close").onClick.Invoke();
            Assert.True(view.canvas.activeSelf);
            Assert.False(PlayerLoopRunner.QuitRequested);
            view.warningButton1.btn.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

            Assert.True(PlayerLoopRunner.QuitRequested);
        }
    }
}
