using System;
using Core.Signals;
using CoreNonVr.PlayerManager;
using UnityEngine;
using Xunit;
using Cursor = UnityEngine.Cursor;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The desktop player that the installers create, moved as a keyboard and mouse would move it.
    [Collection(PlayerLoop.Name)]
    public class PlayerTests
    {
        [Fact]
        public void ThePlayerTurnsWithTheMouseAndWalksWithTheKeys()
        {
            using var start = new DesktopStart();
            var player = Object.FindObjectOfType<FirstPersonController>();
            var body = player.fpsRigidbody.transform;
            // Bootstrap frees the cursor once the server data is in; none is served here.
            Supyrb.Signals.Get<ToggleCursorBlockSignal>().Dispatch(false);

            Input.Press(KeyCode.Mouse0); // a click in the room locks the cursor for mouse look
            PlayerLoopRunner.RunFrames(2);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Input.HoldAxis("Mouse X", 45f / 2f); // twice the mouse sensitivity: 45 degrees
            PlayerLoopRunner.RunFrames(2);
            Assert.Equal(45f, body.eulerAngles.y, 2);

            Input.Press(KeyCode.W, 60);
            PlayerLoopRunner.RunFrames(61);
            var walked = body.position;
            Assert.Equal(60 * player.WalkSpeed * Time.fixedDeltaTime, walked.magnitude, 3);
            Assert.Equal(walked.x, walked.z, 3);

            Input.Press(KeyCode.Escape);
            PlayerLoopRunner.RunFrames(2);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
        }
    }
}
