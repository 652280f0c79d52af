/*
 * Visual for objects that have their own renderer. It adds a mesh collider built from that
 * renderer's mesh so raycasts can hit the object, plus a kinematic rigidbody, and starts on the
 * default layer. A skinned mesh is first baked into a new mesh for the collider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Modules.Type3.Interactables.Visuals
{
    public sealed class MeshVisual : Visual
    {
        private readonly List<MeshCollider> _meshColliders = new();
        public MeshVisual(GameObject interactable)
        {
            // Only the renderer on the object itself is used, not those on its children.
            renderers = new List<Renderer> { interactable.GetComponent<Renderer>() };
            
            foreach (var mRenderer in renderers)
            {
                var mc = mRenderer.gameObject.AddComponent<MeshCollider>();
                if (mRenderer.gameObject.GetComponent<SkinnedMeshRenderer>() != null)
                {
                    var mesh = new Mesh();
                    // The collider gets a baked snapshot of the skinned mesh in its current pose,
                    // so later deformation is not followed.
                    mRenderer.gameObject.GetComponent<SkinnedMeshRenderer>().BakeMesh(mesh, true);
                    mc.sharedMesh = mesh;
                }
                else
                {
                    mc.sharedMesh = mRenderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
                }

                _meshColliders.Add(mc);
            }

            var rb = interactable.AddComponent<Rigidbody>();
            // Kinematic, so physics does not move the object.
            rb.isKinematic = true;
            SetLayer(InteractableLayer.Default);
        }

        /// <summary>
        /// Destroys the mesh colliders added in the constructor.
        /// </summary>
        public override void Clean()
        {
            foreach (var meshCollider in _meshColliders)
            {
                Object.Destroy(meshCollider);
            }
        }

        public override void ToggleCollider(bool value)
        {
            _meshColliders.ForEach(mc => mc.enabled = value);
        }
    }
}
