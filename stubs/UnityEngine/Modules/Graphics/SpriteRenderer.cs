// Stand-in for UnityEngine.SpriteRenderer: a plain stand-in written from this program's
// callers.
namespace UnityEngine
{

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
