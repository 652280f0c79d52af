// Stand-ins for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and
// Rigidbody: plain stand-ins written from this program's callers. Colliders give world bounds that
// Physics casts rays against; no simulation runs. Collider is abstract, as no object holds a bare one in
// Unity: a serialized Collider field gets no placeholder (several shapes could stand there).
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public abstract class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isTrigger { get; set; }

        // Local box of the shape (center, size) before the transform is applied.
        internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

        /// <summary>
        /// These bounds are computed even for a disabled collider or an inactive object here; Unity
        /// gives empty bounds then.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(transform.TransformPoint(corner));
                }
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds
        {
            get
            {
                var s = Vector3.one * radius * 2f;
                s[direction] = Math.Max(height, radius * 2f);
                return new Bounds(center, s);
            }
        }
    }

    /// <summary>
    /// Bounds here stay the base unit box and ignore sharedMesh; Unity's follow the mesh.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get { return velocity; } set { velocity = value; } }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float linearDamping { get { return drag; } set { drag = value; } }
        public float angularDrag { get; set; } = 0.05f;
        public float angularDamping { get { return angularDrag; } set { angularDrag = value; } }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void MovePosition(Vector3 p) { transform.position = p; }
        /// <summary>
        /// Every mode but VelocityChange adds force over mass at once here; Unity scales Force and
        /// Acceleration by the fixed time step and ignores mass for Acceleration.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += mode == ForceMode.VelocityChange ? force : force / Math.Max(mass, 1e-6f); }
    }
}
