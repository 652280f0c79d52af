/*
 * Fakes touches from two on-screen markers and publishes them through the static touches array,
 * which touchCount and GetTouch read in the manner of Unity's touch API. Key 1 shows or hides the
 * markers and clears touches. While the markers are shown, key 2 toggles one-touch mode and key 3
 * toggles two-touch mode. Each enabled frame builds touches from how far the markers moved since
 * the previous frame.
 */
using UnityEngine;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    public class TouchInputSimulator : MonoBehaviour
    {
        public static SimulatedTouch[] touches = System.Array.Empty<SimulatedTouch>();

        [SerializeField]
        private RectTransform primary;

        [SerializeField]
        private RectTransform secondary;

        private Vector2 _primaryPrevPosition;
        private Vector2 _secondaryPrevPosition;
        private Camera _camera;
        private bool _enabled;
        private int _mode;

        private void Awake()
        {
            Toggle(false);
            _camera = Camera.main;
            UpdatePrevPositions();
        }

        private void UpdatePrevPositions()
        {
            _primaryPrevPosition = GetScreenSpacePosition(primary);
            _secondaryPrevPosition = GetScreenSpacePosition(secondary);
        }

        /// <summary>
        /// Takes the world position, with z dropped, as the screen position.
        /// </summary>
        private Vector2 GetScreenSpacePosition(RectTransform rt)
        {
            return rt.position;
        }

        private void Toggle(bool enable)
        {
            _enabled = enable;
            primary.gameObject.SetActive(_enabled);
            secondary.gameObject.SetActive(_enabled);
        }

        private void Update()
        {
            // Toggle code for touch simulator
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                Toggle(!_enabled);
                // Cleared on both enabling and disabling, so no touch from before the toggle
                // survives.
                touches = System.Array.Empty<SimulatedTouch>();
                return;
            }

            if (!_enabled) return;

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                // Switches to one-touch mode from any other mode, or back to none if already in
                // it.
                _mode = _mode == 1 ? 0 : 1;
                Debug.Log($"[Q] Mode: {_mode}");
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                _mode = _mode == 2 ? 0 : 2;
                Debug.Log($"[Q] Mode: {_mode}");
            }

            if (_mode == 1)
            {
                touches = new[] { GetSimulatedTouch(primary, _primaryPrevPosition) };
            }
            else if (_mode == 2)
            {
                touches = new[]
                {
                    GetSimulatedTouch(primary, _primaryPrevPosition),
                    GetSimulatedTouch(secondary, _secondaryPrevPosition)
                };
            }
            else
            {
                touches = System.Array.Empty<SimulatedTouch>();
            }

            // Skipped while disabled, so the first enabled frame measures movement from the last
            // frame the simulator was on.
            UpdatePrevPositions();
        }
        
        public static int touchCount => touches.Length;

        public static SimulatedTouch GetTouch(int index) => touches[index];

        private SimulatedTouch GetSimulatedTouch(RectTransform rt, Vector2 prevPosition)
        {
            var position = GetScreenSpacePosition(rt);

            var deltaPosition = position - prevPosition;

            return new SimulatedTouch
            {
                position = position,
                deltaPosition = deltaPosition,
                deltaTime = Time.deltaTime
            };
        }
    }

    /// <summary>
    /// Every simulated touch keeps the default phase Moved and fingerId -1, since GetSimulatedTouch
    /// sets neither.
    /// </summary>
    public class SimulatedTouch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public TouchPhase phase = TouchPhase.Moved;
        public int fingerId = -1;
    }
}
