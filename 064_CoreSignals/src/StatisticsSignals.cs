using Supyrb;

namespace Core.Signals
{
    public class SearchAssetsOnSceneSignal : Signal { }
    
    public class SceneLoadedSignal : Signal { }

    public class UpdateStatisticsSignal : Signal { }
    
    public class StatisticsUpdatedSignal : Signal { }
}
