using System;
using System.Diagnostics;
using Cysharp.Threading.Tasks;
using UnityEngine;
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
