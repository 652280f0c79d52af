using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.SceneLoader
{
    /// <summary>Loads the location scenes (addressables) the scenarios run in, and the start scene.</summary>
    public interface ISceneLoader
    {
        string CurrentSceneKey { get; }

        /// <summary>Loads the scene with this addressable key in place of the current one.</summary>
        UniTask<ICaseLoadStatus> Init(string sceneKey, bool initAssetsInScene = true);

        /// <summary>Goes back to the start scene (the menu's location).</summary>
        UniTask<ICaseLoadStatus> InitStartScene();
    }
}
