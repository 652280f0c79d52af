/*
 * Flashes the image green for a correct answer or red for an incorrect one, fading its alpha up to
 * 0.4 and back to 0 over 0.7 seconds each way, then hiding it. Each new flash cancels the previous
 * one's token, as Kill does after hiding the image.
 */
using System;
using System.Threading;
using Core.Common;
using Core.CorrectnessIndicator;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.CorrectnessIndicator
{
    public class CorrectnessIndicatorController : MonoBehaviour, ICorrectnessIndicator
    {
        [SerializeField] private Image image;
        private CancellationTokenSource _cts;
        public bool IsWorked { get; set; }

        private void SetVisible(bool value)
        {
            image.gameObject.SetActive(value);
        }

        public async UniTask Correct()
        {
            await Show(true);
        }

        public async UniTask Incorrect()
        {
            await Show(false);
        }

        public void Kill()
        {
            SetVisible(false);
            _cts?.Cancel();
        }

        public async UniTask Show(bool isCorrect)
        {
            IsWorked = true;
            // Stops an earlier flash so that two runs do not both drive this image's alpha.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var animateTime = TimeSpan.FromSeconds(0.7f);
            // Alpha starts at 0, so the flash fades in from invisible.
            image.color = isCorrect ? new Color(0, 1, 0, 0) : new Color(1, 0, 0, 0);
            SetVisible(true);
            await image.AnimateAlpha(0.4f, animateTime, _cts.Token);
            await image.AnimateAlpha(0f, animateTime, _cts.Token);
            SetVisible(false);
            IsWorked = false;
        }
    }
}
