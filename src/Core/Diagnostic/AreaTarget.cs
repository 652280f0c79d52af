/*
 * Marks an examination point with a sprite that, once turned on, faces the camera every frame and
 * scales with its distance from it. Init subscribes to the camera-change signal so the tracked
 * camera follows camera switches, and OnDestroy unsubscribes. TurnOn renames the object to the
 * point name and fades the sprite when every checkup of that point has already been clicked in the
 * physical exam controller.
 */
using System.Linq;
using Core.Books.V2;
using Core.Signals;
using Supyrb;
using UnityEngine;

namespace Core.Diagnostic
{
    public class AreaTarget : MonoBehaviour
    {
        private const float DEFAULT_COLOR_ALPHA = 1f;
        private const float TRANSPARENT_COLOR_ALPHA = 0.3f;
        private const float FIXED_SIZE = 0.03f;

        private Camera _cam;
        private Color _colorValue;
        private bool _isOn;
        private SpriteRenderer _spriteRenderer;
        private PlayerManagerChangedCameraSignal _playerManagerChangedCameraSignal;
        private DiagnosticController _diagnosticController;

        // Инициализация AreaTarget с DiagnosticController
        public AreaTarget Init(DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
            Supyrb.Signals.Get(out _playerManagerChangedCameraSignal);
            _playerManagerChangedCameraSignal.AddListener(CameraChanged);
            return this;
        }

        // Слушатель на изменение камеры
        private void CameraChanged(Camera camera)
        {
            _cam = camera;
        }

        // Начальная инициализация
        private void Start()
        {
            _spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
            // Start throws if no child SpriteRenderer exists, since the alpha changes depend on
            // it.
            if (_spriteRenderer == null)
            {
                throw new System.Exception($"Can't find SpriteRenderer component in AreaTarget childrens!");
            }
            _colorValue = _spriteRenderer.color;
        }

        // Обновление состояния AreaTarget каждый кадр
        private void Update()
        {
            if (!_isOn)
            {
                return;
            }

            CheckPointSize();
        }

        // Включение AreaTarget
        public void TurnOn(Camera cam, string pointName)
        {
            _cam = cam;
            // Sizing runs before _isOn is set, so the point already has its scale and facing
            // before Update takes over.
            CheckPointSize();
            _isOn = true;
            name = pointName;
            CheckPointIsVisited(pointName);
        }

        // Проверка, посещалась ли точка
        private void CheckPointIsVisited(string pointName)
        {
            var AllClickedFullCheckUps = _diagnosticController.physicalExamController.AllClickedFullCheckUps;
            var pointFullCheckUps = _diagnosticController.physicalExamController.GetCheckUpsByPointName(pointName);
            var alphaValue = DEFAULT_COLOR_ALPHA;

            // Alpha stays 1 if any checkup of the point is not yet clicked, and the loop stops at
            // the first such checkup. It becomes 0.3 only when all are clicked. For example, 2 of
            // 3 clicked gives 1, and a point with no checkups keeps 1.
            foreach (var fullCheckUp in pointFullCheckUps)
            {
                alphaValue = AllClickedFullCheckUps.FirstOrDefault(x => x.Id == fullCheckUp.Id) == null
                    ? DEFAULT_COLOR_ALPHA
                    : TRANSPARENT_COLOR_ALPHA;
                if (alphaValue == DEFAULT_COLOR_ALPHA)
                {
                    break;
                }
            }

            SetSpriteRendererColorAlpha(alphaValue);
        }

        // Установка прозрачности спрайта
        private void SetSpriteRendererColorAlpha(float alphaValue)
        {
            // TurnOn can run before Start, so the renderer is fetched here if it is not cached
            // yet.
            if (_spriteRenderer == null)
            {
                _spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
            }

            _colorValue = _spriteRenderer.color;
            _colorValue.a = alphaValue;
            _spriteRenderer.color = _colorValue;
        }

        // Проверка размера точки
        private void CheckPointSize()
        {
            // Scale is the distance times 0.03, clamped to 0.02..0.03. At 0.5 units this gives
            // 0.015, raised to 0.02; at 2 units it gives 0.06, capped at 0.03. _cam must already
            // be set by TurnOn or the signal.
            var newLocalScale = Mathf.Clamp( (_cam.transform.position - transform.position).magnitude * FIXED_SIZE, 0.02f, FIXED_SIZE);
            transform.localScale = Vector3.one * newLocalScale;
            var camTransform = _cam.transform;
            transform.LookAt(camTransform);
        }

        // Отписка от слушателя при уничтожении объекта
        private void OnDestroy()
        {
            // The null check is needed because Init may never have been called on this instance.
            _playerManagerChangedCameraSignal?.RemoveListener(CameraChanged);
        }
    }
}
