using UnityEngine;

namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// An object the doctor takes in hand: it goes to the attach point in front of the view and
    /// returns to where it lay with SetDefaultSettings.
    /// </summary>
    public abstract class Carriable : ControllerDependent
    {
        private Transform _defaultParent;
        private Vector3 _defaultLocalPosition;
        private Quaternion _defaultLocalRotation;
        private bool _defaultsSaved;

        public bool IsInHands { get; private set; }

        protected virtual Vector3 GetLocalAttachPosition() => new Vector3(0, -0.2f, 0.5f);

        protected virtual Vector3 GetLocalAttachEulerAngles() => new Vector3(0, 180f, 0);

        /// <summary>
        /// The attach point: the view of the player (the main camera).
        /// </summary>
        protected virtual Transform GetAttachPoint()
        {
            var camera = Camera.main;
            return camera != null ? camera.transform : null;
        }

        public void AttachToHands()
        {
            var assets = DiagnosticController != null ? DiagnosticController.assets : null;
            if (assets != null && assets.assetInHands != null && assets.assetInHands != this)
            {
                assets.assetInHands.SetDefaultSettings();
            }

            SaveDefaults();
            transform.SetParent(GetAttachPoint(), false);
            transform.localPosition = GetLocalAttachPosition();
            transform.localEulerAngles = GetLocalAttachEulerAngles();
            gameObject.SetActive(true);
            IsInHands = true;
            if (assets != null)
            {
                assets.assetInHands = this;
            }
        }

        /// <summary>
        /// Puts the object back where it lay before it was taken.
        /// </summary>
        public void SetDefaultSettings()
        {
            if (_defaultsSaved)
            {
                transform.SetParent(_defaultParent, false);
                transform.localPosition = _defaultLocalPosition;
                transform.localRotation = _defaultLocalRotation;
            }

            IsInHands = false;
            var assets = DiagnosticController != null ? DiagnosticController.assets : null;
            if (assets != null && assets.assetInHands == this)
            {
                assets.assetInHands = null;
            }
        }

        private void SaveDefaults()
        {
            if (IsInHands)
            {
                return;
            }

            _defaultParent = transform.parent;
            _defaultLocalPosition = transform.localPosition;
            _defaultLocalRotation = transform.localRotation;
            _defaultsSaved = true;
        }
    }
}
