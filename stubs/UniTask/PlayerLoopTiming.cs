// Stand-in for UniTask's PlayerLoopTiming and DelayType: plain stand-ins written from this program's
// callers. Each timing maps onto one of the Unity stand-in's PlayerLoopRunner events.
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        LastInitialization = 1,
        EarlyUpdate = 2,
        LastEarlyUpdate = 3,
        FixedUpdate = 4,
        LastFixedUpdate = 5,
        PreUpdate = 6,
        LastPreUpdate = 7,
        Update = 8,
        LastUpdate = 9,
        PreLateUpdate = 10,
        LastPreLateUpdate = 11,
        PostLateUpdate = 12,
        LastPostLateUpdate = 13,
        TimeUpdate = 14,
        LastTimeUpdate = 15
    }

    public enum DelayType
    {
        // Scaled game time (Time.deltaTime).
        DeltaTime,
        // Unscaled game time (Time.unscaledDeltaTime).
        UnscaledDeltaTime,
        // Wall clock.
        Realtime
    }
}
