/*
 * Wraps a serialized Button so it can be tinted between a default colour taken from ColorManager
 * and a fixed grey when disabled, and so click listeners can be added or cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Core.Skin;

namespace Core.Communication
{
    public class UiButton : MonoBehaviour
    {
        private Color _defaultColor;
        
        [SerializeField]
        private Button button;

        private void Awake()
        {
            // The enabled colour is set only here, so SetDisabled relies on Awake having run
            // first.
            _defaultColor = ColorManager.GetNewColor(new Color(162f / 255f, 0f, 210f / 255f, 171f / 255f));
        }

        public void SetDisabled(bool disabled)
        {
            button.image.color = disabled ? new Color(187f / 255f, 187f / 255f, 187f / 255f, 1f) : _defaultColor;
        }

        public void AddListener(Action listener)
        {
            button.onClick.AddListener(listener.Invoke);
        }

        public void RemoveAllListeners()
        {
            button.onClick.RemoveAllListeners();
        }
    }
}
