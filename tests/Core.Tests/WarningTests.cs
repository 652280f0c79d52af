using Core.Warning;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The desktop warning panel that the installers create: each of its buttons runs its own callback.
    [Collection(PlayerLoop.Name)]
    public class WarningTests
    {
        // The desktop app controls' close button asks before it quits: No only closes the panel, Yes quits.
        [Fact]
        public void TheCloseButtonQuitsOnceConfirmed()
        {
            using var start = new DesktopStart();
            var view = Object.FindObjectOfType<WarningView>();
            var close = Content.Field<UnityEngine.UI.Button>(Object.FindObjectOfType<CoreDesktop.AppControls.AppControlsDesktop>(), "close");

            PlayerLoop.Click(close);
            Assert.True(view.canvas.activeSelf);
            PlayerLoop.Click(view.warningButton2.btn);
            Assert.False(view.canvas.activeSelf);
            Assert.False(PlayerLoopRunner.QuitRequested);

            PlayerLoop.Click(close);
            PlayerLoop.Click(view.warningButton1.btn);
            Assert.True(PlayerLoopRunner.QuitRequested);
        }
    }
}
