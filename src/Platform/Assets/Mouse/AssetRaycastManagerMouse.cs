/*
 * Each frame, clears the shown asset name and resets the reticule to the pointer, then casts a ray
 * from the mouse through the current camera up to 100 units. When the ray hits an asset through
 * its ColliderBridge, its name is shown, the hover reticule is selected if it has an action, and a
 * left click invokes that action. The camera arrives through a signal subscribed in Awake and
 * released in OnDestroy.
 */
using Core.Assets;
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Platform.Assets.Mouse
{
    public class AssetRaycastManagerMouse : MonoBehaviour
    {
        [Inject] private AssetController _assetController;

        /// <summary>
        /// Null until the camera-changed signal fires, and LateUpdate does nothing until then.
        /// </summary>
        private Camera _cam;
        /// <summary>
        /// Kept so OnDestroy can unsubscribe from the same signal instance.
        /// </summary>
        private PlayerManagerChangedCameraSignal _playerManagerChangedCameraSignal;

        private const float HitRange = 100f;

        private void Awake()
        {
            Signals.Get(out _playerManagerChangedCameraSignal);
            _playerManagerChangedCameraSignal.AddListener(SetCamera);
        }

        private void LateUpdate()
        {
            // Reset first so the name and reticule stay cleared whenever a later check returns
            // early.
            _assetController.ShowAssetName(null);
            Signals.Get<SelectReticuleSignal>().Dispatch( (int) Core.Inventory.Tool.ReticulePointer);
            if (EventSystem.current == null || _cam == null || !_cam.isActiveAndEnabled)
                return;
            
            // Skips when the cursor is over a UI element, so clicks on UI don't reach assets
            // behind it.
            if (EventSystem.current.IsPointerOverGameObject())
                return;

            if (!Physics.Raycast(_cam.ScreenPointToRay(Input.mousePosition), out var raycastHit, HitRange) ||
                raycastHit.transform == null)
            {
                return;
            }

            if (!raycastHit.transform.TryGetComponent<ColliderBridge>(out var hitCollider))
                return;

            if (hitCollider.asset == null)
                return;

            _assetController.ShowAssetName(hitCollider.asset);

            if (hitCollider.asset.Info.Action != null)
            {
                Signals.Get<SelectReticuleSignal>().Dispatch( (int) Core.Inventory.Tool.ReticuleHover);
            }
            
            // True only on the frame the button is pressed, so an action fires once per click.
            if (Input.GetMouseButtonDown(0))
            {
                hitCollider.asset.Info.Action?.Invoke();
            }
        }

        private void SetCamera(Camera cam)
        {
            _cam = cam;
        }

        private void OnDestroy()
        {
            _playerManagerChangedCameraSignal?.RemoveListener(SetCamera);
        }
    }
}
