// Stand-in for UnityEngine.CanvasRenderer: a plain stand-in written from this program's callers.
// Keeps the colour, alpha and the last mesh a graphic produced; nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        public Material material { get; private set; }
        public Texture texture { get; private set; }
        internal int VertexCount { get; set; }

        public void SetColor(Color color) { _color = color; }
        public Color GetColor() { return _color; }
        public void SetAlpha(float alpha) { _color.a = alpha; }
        public void SetMaterial(Material material, Texture texture) { this.material = material; this.texture = texture; }
        public void Clear() { VertexCount = 0; }
    }
}
