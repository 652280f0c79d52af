/*
 * Turns the couch's backrest between the raised and flat angles over _duration seconds, stepping
 * once per Update frame until that time is used up.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The couch: its backrest is raised (for a sitting patient) or laid flat, turning smoothly.
    /// </summary>
    public class Bed : ControllerDependent
    {
        [SerializeField] private Transform _backrest;
        [SerializeField] private Vector3 _raisedEulerAngles = new Vector3(-60f, 0, 0);
        [SerializeField] private Vector3 _flatEulerAngles = Vector3.zero;
        [SerializeField] private float _duration = 1f;

        public async UniTask Set(bool raised, CancellationToken token = default)
        {
            if (_backrest == null)
            {
                return;
            }

            var from = _backrest.localRotation;
            var to = Quaternion.Euler(raised ? _raisedEulerAngles : _flatEulerAngles);
            var elapsed = 0f;
            while (elapsed < _duration)
            {
                elapsed += Time.deltaTime;
                // Clamp01 holds the last frame's overshoot at the target; with _duration 1 and
                // elapsed 1.02, t is 1.
                _backrest.localRotation = Quaternion.Slerp(from, to, Mathf.Clamp01(elapsed / _duration));
                await UniTask.Yield(PlayerLoopTiming.Update, token);
            }

            // Sets the exact end angle, which also covers a zero or negative _duration where the
            // loop never runs.
            _backrest.localRotation = to;
        }
    }
}
