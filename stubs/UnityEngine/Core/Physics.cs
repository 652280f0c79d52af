// Stand-in for UnityEngine.Physics: a plain stand-in written from this program's callers.
// Rays are cast against the world bounds of the live, enabled colliders on active objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        private static IEnumerable<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var b = c.bounds;
                // For SphereCast, the bounds grow by the radius on each side and a plain ray is
                // cast, instead of Unity's sphere sweep.
                if (radius > 0f) b.Expand(radius * 2f);
                if (!b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                var p = ray.GetPoint(d);
                // Unlike Unity, which hits collider shapes, the hit lands on the collider's bounds
                // box, and the normal points from the box centre to the hit point rather than off
                // the struck face.
                hits.Add(new RaycastHit { point = p, distance = d, normal = (p - b.center).normalized, collider = c });
            }
            return hits.OrderBy(h => h.distance);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = Cast(ray, 0f, maxDistance, layerMask, q).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var h in Cast(ray, 0f, maxDistance, layerMask, q))
            {
                if (n >= results.Length) break;
                results[n++] = h;
            }
            return n;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = Cast(new Ray(origin, direction), radius, maxDistance, layerMask, q).FirstOrDefault();
            return hitInfo.collider != null;
        }
    }
}
