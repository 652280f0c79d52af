// Stand-in for UnityEngine.Canvas and RenderMode: a plain stand-in written from this program's callers.
// Keeps its settings; ForceUpdateCanvases rebuilds the meshes of graphics marked dirty (nothing is drawn).

namespace UnityEngine
{

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;
        public static event WillRenderCanvases willRenderCanvases;
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases()
        {
            preWillRenderCanvases?.Invoke();
            UI.CanvasUpdateRegistry.PerformUpdate();
            willRenderCanvases?.Invoke();
        }
    }
}
