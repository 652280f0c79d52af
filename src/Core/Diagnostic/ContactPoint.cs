using UnityEngine;

namespace Core.Diagnostic
{
    /// <summary>
    /// One examination point of the body, placed from the book's blueprint, attached to a bone
    /// of the patient's model and then laid on the body's surface.
    /// </summary>
    public class ContactPoint : MonoBehaviour
    {
        public string pointName;
        public string bone;
        public string humanBone;

        // How far in front of the point the ray starts when it looks for the body surface.
        private const float RaycastReach = 0.5f;

        public void SetParent(Transform parent)
        {
            transform.SetParent(parent, true);
        }

        /// <summary>
        /// Casts from in front of the point back along its forward axis and moves it onto the
        /// body it hits, lifted by pointsOffset millimetres along the surface normal. A point
        /// that hits nothing stays where it is.
        /// </summary>
        public void RaycastOn(int pointsOffset)
        {
            var forward = transform.forward;
            var origin = transform.position + forward * RaycastReach;
            if (!Physics.Raycast(origin, -forward, out var hit, RaycastReach * 2f))
            {
                return;
            }

            transform.position = hit.point + hit.normal * (pointsOffset / 1000f);
        }
    }
}
