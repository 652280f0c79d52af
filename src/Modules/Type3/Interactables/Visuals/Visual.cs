/*
 * Base for how an interactable is shown and hit-tested. CreateVisual picks a mesh visual when the
 * object has a renderer and a point visual otherwise. SetLayer moves each renderer's object to a
 * named layer chosen from the requested state and from whether the material is opaque or
 * transparent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Modules.Type3.Interactables.Visuals
{
    public abstract class Visual
    {
        public enum InteractableLayer
        {
            Default,
            Outline,
            Highlight
        }

        protected List<Renderer> renderers;

        public abstract void Clean();
        public abstract void ToggleCollider(bool value);

        public static Visual CreateVisual(GameObject interactable, Type3Controller controller)
        {
            // Only a renderer on the object itself counts; children are not checked.
            if (interactable.TryGetComponent(out Renderer _))
            {
                return new MeshVisual(interactable);
            }
            return new PointVisual(interactable, controller);
        }

        public virtual void SetLayer(InteractableLayer layer)
        {
            foreach (var mRenderer in renderers)
            {
                // A material without a RenderType tag is treated as opaque; reading material makes
                // Unity create a per-renderer material instance.
                mRenderer.gameObject.layer = GetOpaqueOrTransparentLayer(mRenderer.material.GetTag("RenderType", false, "Opaque")=="Opaque", layer);
            }
        }

        /// <summary>
        /// Maps state and opacity to a named layer: for example, Outline on a transparent material
        /// gives OutlineTransparentType3, and Default ignores opacity.
        /// </summary>
        private static int GetOpaqueOrTransparentLayer(bool opaque, InteractableLayer layer)
        {
            return layer switch
            {
                InteractableLayer.Default => LayerMask.NameToLayer("Type3Default"),
                InteractableLayer.Outline => opaque
                    ? LayerMask.NameToLayer("OutlineOpaqueType3")
                    : LayerMask.NameToLayer("OutlineTransparentType3"),
                InteractableLayer.Highlight => opaque
                    ? LayerMask.NameToLayer("OutlineOpaque")
                    : LayerMask.NameToLayer("OutlineTransparent"),
                _ => throw new ArgumentOutOfRangeException(nameof(layer), layer, null)
            };
        }
    }
}
