/*
 * Component of the point marker prefab that shows the marker's state through its sprite and
 * collider. Default hides the sprite and disables the collider, while outline and highlight show
 * the matching sprite and enable the collider. The renderer and sprites are serialized fields, and
 * the collider is assigned by PointVisual after instantiation.
 */
using System;
using UnityEngine;

namespace Modules.Type3.Interactables.Visuals
{
    public class PointSphere : MonoBehaviour
    {
        [Header("Components")] 
            
        [SerializeField] private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Must be set before SetLayer is called, since every case touches it.
        /// </summary>
        public Collider currentCollider;

        [Header("Sprites")]
            
        [SerializeField] private Sprite _outline;
        [SerializeField] private Sprite _highlight;

        public void SetLayer(Visual.InteractableLayer layer)
        {
            switch (layer)
            {
                case Visual.InteractableLayer.Default:
                    currentCollider.enabled = false;
                    _spriteRenderer.enabled = false;
                    break;
                case Visual.InteractableLayer.Outline:
                    currentCollider.enabled = true;
                    _spriteRenderer.enabled = true;
                    _spriteRenderer.sprite = _outline;
                    break;
                case Visual.InteractableLayer.Highlight:
                    currentCollider.enabled = true;
                    _spriteRenderer.enabled = true;
                    _spriteRenderer.sprite = _highlight;
                    break;
                default:
                    // Any value outside the three layers throws.
                    throw new ArgumentOutOfRangeException(nameof(layer), layer, null);
            }
        }
        
    }
}
