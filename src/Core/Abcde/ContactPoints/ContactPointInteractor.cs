/*
 * Lets the user point at contact-point markers with the mouse. Each LateUpdate while enabled, it
 * casts a ray from the current camera through the cursor and shows the name the Init lookup gives
 * for the hit object's name. On a left click it reports that name to the Init callback and dims
 * the marker. The camera comes only from the player-manager camera signal, so nothing happens
 * until that signal has fired.
 */
using Core.Common;
using Core.PlayerManager;
using Core.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Core.Abcde.ContactPoints
{
    public class ContactPointInteractor : MonoBehaviour
    {
        [SerializeField] private GameObject cpNameDisplayRoot;
        [SerializeField] private TextMeshProUGUI cpNameTmp;
        
        private bool _active;
        private Camera _camera;
        
        private PlayerManagerChangedCameraSignal _playerManagerChangedCameraSignal;
        private System.Func<string, string> _getPointNameById;
        private System.Action<string> _pointClicked;

        public void Init(System.Func<string, string> getPointNameById, System.Action<string> onPointClicked)
        {
            _getPointNameById = getPointNameById;
            _pointClicked = onPointClicked;
        }

        private void Awake()
        {
            Supyrb.Signals.Get(out _playerManagerChangedCameraSignal);
            _playerManagerChangedCameraSignal.AddListener(SetCamera);

            _active = false;
        }

        private void LateUpdate()
        {
            if (!_active)
                return;

            if (EventSystem.current == null || _camera == null)
                return;

            //Хак для того, чтобы кнопка нажималась из под кликастера
            if (EventSystem.current.IsPointerOverGameObject())
                return;
            
            // The label is cleared every frame first, so it stays visible only while the cursor is
            // over a marker.
            HideNameDisplay();
            // The ray reaches 100 units. The AreaTarget must sit on the same object as the hit
            // collider, since GetComponent does no parent search.
            if (!Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out var hit, 100f) ||
                hit.transform == null)
                return;
            var areaTarget = hit.transform.GetComponent<AreaTarget>();
            if (areaTarget == null)
                return;
            
            ToggleNameDisplay(hit.transform.name);
                
            if(Input.GetMouseButtonDown(0))
            {
                _pointClicked?.Invoke(hit.transform.name);
                HideNameDisplay();
                areaTarget.SetSpriteRendererTransparent();
            }
        }

        private void OnDestroy()
        {
            _playerManagerChangedCameraSignal?.RemoveListener(SetCamera);
        }

        /// <summary>
        /// Turning off hides the label at once, and the next LateUpdate returns before any raycast.
        /// </summary>
        public void Toggle(bool active)
        {
            _active = active;
            if (_active == false)
                HideNameDisplay();
        }
        
        /// <summary>
        /// The root is shown only for a name that passes the non-empty check, and only then is the
        /// text updated, so a hidden label keeps its last text.
        /// </summary>
        private void ToggleNameDisplay(string contactPointId)
        {
            var cpName = _getPointNameById?.Invoke(contactPointId);
            var isNameToDisplay = !cpName.IsNullOrEmpty();

            cpNameDisplayRoot.SetActive(isNameToDisplay);
            if (!isNameToDisplay)
                return;
            
            cpNameTmp.text = cpName;
        }

        private void HideNameDisplay() => ToggleNameDisplay(null);

        private void SetCamera(Camera cam) => _camera = cam;
    }
}
