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

        public static T Await<T>(UniTask<T> task)
        {
            Assert.True(PlayerLoopRunner.RunUntil(() => task.Status != UniTaskStatus.Pending, 2000));
            return task.GetAwaiter().GetResult();
        }
    }
}
