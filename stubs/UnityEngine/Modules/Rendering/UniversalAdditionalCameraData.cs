// Stand-in for UnityEngine.Rendering.Universal.UniversalAdditionalCameraData: a plain stand-in written from
// this program's callers. Keeps the camera's render-pipeline settings; nothing is rendered.
namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base = 0, Overlay = 1 }

    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2 }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public CameraRenderType renderType { get; set; }
        public AntialiasingMode antialiasing { get; set; }
        public bool stopNaN { get; set; }
        public bool dithering { get; set; }
        public LayerMask volumeLayerMask { get; set; }
        public Transform volumeTrigger { get; set; }
        public System.Collections.Generic.List<Camera> cameraStack { get; } = new System.Collections.Generic.List<Camera>();
    }
}
