// Stand-in for UnityEngine.ResourceManagement.ResourceProviders.SceneInstance and IAssetBundleResource:
// plain stand-ins written from this program's callers.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
    }

    // The resource type of asset bundle locations; no bundle is ever loaded here.
    public interface IAssetBundleResource
    {
    }
}
