// Stand-in for UnityEngine.Rendering.Universal.UniversalAdditionalCameraData: a plain stand-in written from
// this program's callers. Keeps the camera's render-pipeline settings; nothing is rendered.
namespace UnityEngine.Rendering.Universal
{

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
    }
}
