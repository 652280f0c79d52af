/*
 * Draws a three-bar microphone level meter. SetVolume maps a volume from 0 to 1 onto bar heights
 * from 0 to 20 units and keeps a ten-slot history. Show and Hide switch the Image on the same
 * object, which Awake fetches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.Settings.MicListener
{
    public class SettingsMicListener : MonoBehaviour
    {
        #region PublicParameters

        [SerializeField] private RectTransform indicator1;
        [SerializeField] private RectTransform indicator2;
        [SerializeField] private RectTransform indicator3;

        #endregion

        #region PrivateParameters

        private Image _backgroundImage;
        private readonly float[] _prevVolumes = new float[10];
        private const float MaxHeight = 20;
        private const float MinHeight = 0;

        #endregion
        
        private void Awake()
        {
            _backgroundImage = GetComponent<Image>();
        }

        public void SetVolume(float volume)
        {
            // Current volume
            indicator2.sizeDelta = new Vector2(indicator2.sizeDelta.x, Mathf.Lerp(MinHeight, MaxHeight, volume));
            // Shift volumes and draw in previous bars
            _prevVolumes[0] = volume;
            // Each call writes the volume to slot 0 and shifts every slot up by one. After the
            // loop, slots 0 and 1 hold the new value and the last slot holds the volume from eight
            // calls earlier. For example, after calls with 0.1 through 0.9 the side bars use 0.1,
            // which is 2 units high; for the first eight calls they stay at 0.
            for (int i = _prevVolumes.Length - 1; i >= 1; i--)
            {
                _prevVolumes[i] = _prevVolumes[i - 1];
            }
            // Both side bars read the same oldest slot.
            indicator1.sizeDelta = new Vector2(indicator1.sizeDelta.x, Mathf.Lerp(MinHeight, MaxHeight, _prevVolumes[^1]));
            indicator3.sizeDelta = new Vector2(indicator3.sizeDelta.x, Mathf.Lerp(MinHeight, MaxHeight, _prevVolumes[^1]));
        }

        public void Show()
        {
            _backgroundImage.enabled = true;
        }
        
        public void Hide()
        {
            _backgroundImage.enabled = false;
        }
    }
}
