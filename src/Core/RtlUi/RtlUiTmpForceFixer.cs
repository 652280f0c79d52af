/*
 * Rebuilds the RTL text on this object whenever RTL toggles or a refresh is requested. It supports
 * both the UI and the 3D text components: each one present gets UpdateText, and missing ones are
 * skipped. It subscribes to both signals in Awake and unsubscribes in OnDestroy.
 */
using Core.Signals;
using RTLTMPro;
using UnityEngine;

namespace Core.RtlUi
{
    public class RtlUiTmpForceFixer : MonoBehaviour
    {
        private RTLTextMeshPro _tmp;
        private RTLTextMeshPro3D _tmp3D;
        private RtlToggleSignal _signal;
        private RtlRefreshTextSignal _refresh;

        private void Awake()
        {
            // TryGetComponent leaves the field null when the component is absent, which UpdateText
            // checks.
            TryGetComponent(out _tmp);
            TryGetComponent(out _tmp3D);

            _signal = Supyrb.Signals.Get<RtlToggleSignal>();
            _signal.AddListener(OnRtlToggle);

            _refresh = Supyrb.Signals.Get<RtlRefreshTextSignal>();
            _refresh.AddListener(OnRefresh);
        }

        private void OnRtlToggle(bool rtlOn)
        {
            UpdateText();
        }

        private void OnRefresh(Transform parent)
        {
            // A null parent refreshes every fixer. Otherwise only objects under that parent are
            // refreshed, including the parent itself, since IsChildOf returns true for the same
            // transform.
            if (parent == null || transform.IsChildOf(parent))
            {
                UpdateText();
            }
        }

        private void OnDestroy()
        {
            _signal?.RemoveListener(OnRtlToggle);
            _refresh?.RemoveListener(OnRefresh);
        }

        private void UpdateText()
        {
            if (_tmp != null)
                _tmp.UpdateText();
            if (_tmp3D != null)
                _tmp3D.UpdateText();
        }
    }
}
