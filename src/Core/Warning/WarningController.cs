/*
 * Shows and hides one warning at a time in response to the global show and hide signals, using the
 * WarningView on the same GameObject. A show blocks input through SessionData, moves the canvas
 * relative to the camera and records the config. A hide unblocks input and clears that record. A
 * timed Warning1Config schedules its own hide, and the record stops that timer from closing a
 * newer warning.
 */
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;

namespace Core.Warning
{
    using Signals = Supyrb.Signals;

    public class WarningController : MonoBehaviour
    {
        private WarningView _warningView;
        private ShowWarningSignal _showWarningSignal;
        private HideWarningSignal _hideWarningSignal;
        private WarningConfig _shownConfig;

        protected void Awake()
        {
            _warningView = GetComponent<WarningView>();
            // Init runs before subscribing, so the default font size is captured and the panel is
            // hidden before any show can arrive.
            _warningView.Init();
            
            Signals.Get(out _showWarningSignal);
            _showWarningSignal.AddListener(OnShowWarningSignal);

            Signals.Get(out _hideWarningSignal);
            _hideWarningSignal.AddListener(OnHideWarningSignal);
        }

        private void OnShowWarningSignal(WarningConfig config)
        {
            SessionData.Set(SessionData.Key.BlockInput, true);
            // Consume ends this dispatch so that later listeners do not also handle it.
            _showWarningSignal.Consume();
            Signals.Get<MoveObjectRelativeToCameraLockXAxisSignal>().Dispatch(new MoveObjectRelativeToCameraLockXAxisSignal.Config
            {
                objectTransform = _warningView.canvas.transform,
                forward = .4f,
                up = .3f
            });
            _warningView.ShowWarning(config);
            _shownConfig = config;
            // Only a non-null duration schedules an auto-hide; a null duration leaves the warning
            // open until a button or a hide signal closes it.
            if (config is Warning1Config { DurationOfWarningInSec: { } seconds }) HideAfter(config, seconds).Forget();
        }

        /// <summary>A timed warning closes by itself unless another one has replaced it.</summary>
        private async UniTaskVoid HideAfter(WarningConfig config, float seconds)
        {
            await UniTask.Delay(System.TimeSpan.FromSeconds(seconds), true);
            // this != null is Unity's destroyed-object check, and the reference comparison skips
            // the hide if another config is now shown or the warning was already hidden.
            if (this != null && _shownConfig == config) Signals.Get<HideWarningSignal>().Dispatch();
        }

        private void OnHideWarningSignal()
        {
            SessionData.Set(SessionData.Key.BlockInput, false);
            _hideWarningSignal.Consume();
            _shownConfig = null;
            _warningView.HideWarnings();
        }

        private void OnDestroy()
        {
            // Signals are global, so without removal they would keep calling into this destroyed
            // component.
            _showWarningSignal.RemoveListener(OnShowWarningSignal);
            _hideWarningSignal.RemoveListener(OnHideWarningSignal);
        }
    }
}
