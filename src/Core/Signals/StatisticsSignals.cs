using Supyrb;

namespace Core.Signals
{
    public class SearchAssetsOnSceneSignal : Signal { }
    
    public class SceneLoadedSignal : Signal { }

    public class UpdateStatisticsSignal : Signal
    {
        public static UpdateStatisticsSignal Get() => Supyrb.Signals.Get<UpdateStatisticsSignal>();
        public static void Send() => Get().Dispatch();
        /// <summary>The caller's name is not passed on; listeners get a plain dispatch.</summary>
        public void Dispatch(string caller) => Dispatch();
    }
    
    public class StatisticsUpdatedSignal : Signal { }
}
