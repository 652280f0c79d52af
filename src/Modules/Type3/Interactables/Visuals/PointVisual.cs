/*
 * Visual for objects without a renderer: it spawns a point sphere marker as a child and adds a
 * small sphere collider and a kinematic rigidbody to the object. Layer changes go to the marker's
 * sprites instead of render layers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Modules.Type3.Interactables.Visuals
{
    public class PointVisual : Visual
    {
        private readonly PointSphere _pointSphere;
        public PointVisual(GameObject interactable, Type3Controller controller)
        {
            _pointSphere = Object.Instantiate(controller.type3PointSpherePrefab, interactable.transform, false);
            var collider = interactable.AddComponent<SphereCollider>();
            collider.radius = 0.05f;
            // The marker toggles this collider in SetLayer, so it must be assigned before the
            // first SetLayer call below.
            _pointSphere.currentCollider = collider;
            renderers = new List<Renderer> { _pointSphere.GetComponent<Renderer>()};
            var rb = interactable.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            SetLayer(InteractableLayer.Default);
        }

        public sealed override void SetLayer(InteractableLayer layer)
        {
            _pointSphere.SetLayer(layer);
        }

        public override void Clean()
        {
            // Destroys the added collider and the marker object.
            Object.Destroy(_pointSphere.currentCollider);
            Object.Destroy(_pointSphere.gameObject);
        }

        public override void ToggleCollider(bool value)
        {
            _pointSphere.currentCollider.enabled = value;
        }
    }
}
