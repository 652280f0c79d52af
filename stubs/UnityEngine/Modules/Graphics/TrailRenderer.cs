// Stand-in for UnityEngine.TrailRenderer: a plain stand-in written from this program's callers.
namespace UnityEngine
{
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public void Clear() { }
    }
}
