/*
 * Each frame adds one to a counter and the unscaled frame time to a sum, so a time scale of zero
 * does not stop the count. Visibility is read from PlayerPrefs on Awake and saved again on every
 * change.
 */
using TMPro;
using UnityEngine;

namespace Core.FPS
{
    /// <summary>Counts frames per second over half-second windows and shows the rate when enabled ("SHOW_FPS").</summary>
    public class FPSController : MonoBehaviour
    {
        private const float Window = 0.5f;
        private const string PrefKey = "SHOW_FPS";

        [SerializeField] private TextMeshProUGUI fpsText;

        private float _elapsed;
        private int _frames;

        public float CurrentFps { get; private set; }

        private void Awake()
        {
            SetVisible(PlayerPrefs.GetInt(PrefKey, 0) == 1);
        }

        public void SetVisible(bool visible)
        {
            PlayerPrefs.SetInt(PrefKey, visible ? 1 : 0);
            fpsText.gameObject.SetActive(visible);
        }

        private void Update()
        {
            _frames++;
            _elapsed += Time.unscaledDeltaTime;
            if (_elapsed < Window) return;

            // Dividing by the real elapsed time, not by Window, keeps the rate right when a long
            // frame overshoots: 31 frames over 0.52 s gives about 59.6, shown as 60.
            CurrentFps = _frames / _elapsed;
            _frames = 0;
            _elapsed = 0f;
            fpsText.text = Mathf.RoundToInt(CurrentFps).ToString();
        }
    }
}
