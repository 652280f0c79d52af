// Stand-in for UnityEngine.UI.BaseMeshEffect, Shadow and Outline: a plain stand-in written from this
// program's callers. They add offset copies of the graphic's mesh in the effect colour.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }

        public abstract void ModifyMesh(VertexHelper vh);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }
    }

    public class Shadow : BaseMeshEffect
    {
        private Color _effectColor = new Color(0f, 0f, 0f, 0.5f);
        private Vector2 _effectDistance = new Vector2(1f, -1f);

        public Color effectColor { get { return _effectColor; } set { _effectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        /// <summary>
        /// Unlike Unity's Shadow, which clamps each axis of effectDistance to ±600, this stub
        /// stores any value as given.
        /// </summary>
        public Vector2 effectDistance { get { return _effectDistance; } set { _effectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        /// <summary>
        /// Setting useGraphicAlpha here does not mark the graphic's vertices dirty, whereas Unity's
        /// setter does.
        /// </summary>
        public bool useGraphicAlpha { get; set; } = true;

        // Appends a copy of verts[start, end) moved by (x, y) and tinted in the effect colour.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                v.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
                var c = color;
                if (useGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts.Add(v);
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int count = verts.Count;
            ApplyShadow(verts, effectColor, 0, count, effectDistance.x, effectDistance.y);
            Replace(vh, verts, count);
        }

        // The copies go first so the original draws over them.
        protected static void Replace(VertexHelper vh, List<UIVertex> verts, int originalCount)
        {
            var ordered = verts.GetRange(originalCount, verts.Count - originalCount);
            ordered.AddRange(verts.GetRange(0, originalCount));
            vh.Clear();
            vh.AddUIVertexTriangleStream(ordered);
        }
    }

    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int count = verts.Count;
            var d = effectDistance;
            ApplyShadow(verts, effectColor, 0, count, d.x, d.y);
            ApplyShadow(verts, effectColor, 0, count, d.x, -d.y);
            ApplyShadow(verts, effectColor, 0, count, -d.x, d.y);
            ApplyShadow(verts, effectColor, 0, count, -d.x, -d.y);
            Replace(vh, verts, count);
        }
    }
}
