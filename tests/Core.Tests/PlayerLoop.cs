using System;
using System.Diagnostics;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Core.Tests
{
    // Tests that step the simulated player loop or touch the static signals and player prefs.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class PlayerLoop
    {
        public const string Name = "Player loop";

        // Runs frames until done, for at most ten seconds of real time (file and web requests
        // finish off the loop's thread).
        public static bool RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            PlayerLoopRunner.RunUntil(() => done() || clock.Elapsed > TimeSpan.FromSeconds(10), int.MaxValue);
            return done();
        }

        // A user's left click on a control: a hidden or disabled one takes none.
        public static void Click(Component control) => ExecuteEvents.Execute(control.gameObject,
            new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);

        // A user's left click on a point of the scene: the mouse pointed at it through the main camera, then pressed.
        public static void ClickAt(Vector3 point)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(point);
            PlayerLoopRunner.RunFrames(2);
            Input.Press(KeyCode.Mouse0);
        }

        public static void Await(UniTask task)
        {
            Assert.True(RunUntil(() => task.Status != UniTaskStatus.Pending));
            task.GetAwaiter().GetResult();
        }

        public static T Await<T>(UniTask<T> task)
        {
            Assert.True(RunUntil(() => task.Status != UniTaskStatus.Pending));
            return task.GetAwaiter().GetResult();
        }
    }
}
