/*
 * Shows a marker sprite over a contact point. TurnOn stores the camera, names the object, and
 * makes the sprite opaque and visible. From then on, each Update rescales the marker by its
 * distance to that camera and, if requested, turns it toward the camera. TurnOff stops the
 * per-frame work and hides the sprite, and SetSpriteRendererTransparent dims a shown marker.
 */
using System;
using UnityEngine;

namespace Core.Abcde.ContactPoints
{
    public class AreaTarget: MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        private Camera _cam;

        private Color _colorValue;
        private bool _isOn;
        private const float DEFAULT_COLOR_ALPHA = 1.0f;
        private const float TRANSPARENT_COLOR_ALPHA = 0.3f;
        private const float FIXED_SIZE = 0.03f;
        private bool _lookAtCamera;

        /// <summary>
        /// Falls back to a renderer found among the children, and throws if there is none.
        /// </summary>
        void Start()
        {
            if(spriteRenderer)
                return;
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            if (!spriteRenderer)
                throw new Exception("Can't find SpriteRenderer component in AreaTarget childrens!");
            _colorValue = spriteRenderer.color;
        }

        void Update()
        {
            if (!_isOn)
                return;
            CheckPointSize();
            if(!_lookAtCamera)
                return;
            LookAtCamera();
        }

        /// <summary>
        /// The camera must be non-null, because the size check runs here at once and reads its
        /// position.
        /// </summary>
        public void TurnOn(Camera cam, string pointName, bool lookAtCam = true)
        {
            _cam = cam;
            CheckPointSize();
            _isOn = true;
            _lookAtCamera = lookAtCam;
            if(_lookAtCamera)
                LookAtCamera();
            gameObject.name = pointName;
            SetSpriteRendererColorAlpha(DEFAULT_COLOR_ALPHA);
            spriteRenderer.enabled = true;
        }

        public void TurnOff()
        {
            _isOn = false;
            // The renderer stays off until TurnOn enables it again.
            spriteRenderer.enabled = false;
        }

        public void SetSpriteRendererTransparent()
        {
            SetSpriteRendererColorAlpha(TRANSPARENT_COLOR_ALPHA);
        }
        
        /// <summary>
        /// Keeps the sprite's RGB and replaces only alpha, looking the renderer up again if the
        /// field is empty.
        /// </summary>
        private void SetSpriteRendererColorAlpha(float alphaValue)
        {
            if(!spriteRenderer)
                spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _colorValue = spriteRenderer.color;
            _colorValue.a = alphaValue;
            spriteRenderer.color = _colorValue;
        }

        private void CheckPointSize()
        {
            // Scale is 0.03 times the camera distance, kept between 0.02 and 0.03. At 0.8 units it
            // is 0.024; from 1 unit on it stays 0.03; below about 0.67 units it stays 0.02.
            float scale = Mathf.Clamp((_cam.transform.position - transform.position).magnitude * FIXED_SIZE, 0.02f, FIXED_SIZE);
            gameObject.transform.localScale = Vector3.one * scale;
        }

        private void LookAtCamera()
        {
            gameObject.transform.LookAt(_cam.transform);
        }
    }
}
