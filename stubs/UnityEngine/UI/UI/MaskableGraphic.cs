// Stand-in for UnityEngine.UI.MaskableGraphic and the mesh-modifier interfaces: a plain stand-in written
// from this program's callers.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaskable
    {
    }

    public interface IClippable
    {
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IClippable
    {
    }
}
