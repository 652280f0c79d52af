/*
 * Keeps one RTL text element's alignment and fix mode in step with its own content. It listens to
 * TextMesh Pro's global text-changed event and reacts only to its own component. When the text
 * contains the "<noparse rtl>" marker, it right-aligns with ForceFix on; otherwise it left-aligns
 * with ForceFix off.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using RTLTMPro;
using TMPro;
using UnityEngine;

namespace Core.RtlUi
{
    public class RtlUiLanguageTmpAdapter : MonoBehaviour
    {
        private RTLTextMeshPro _tmp;

        private void Awake()
        {
            _tmp = GetComponent<RTLTextMeshPro>();
            // The event is global, so every instance hears every text change; OnTextChanged
            // filters by reference.
            TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
        }

        private void OnEnable()
        {
            Adapt();
        }

        private void OnDestroy()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
        }

        private void OnTextChanged(Object obj)
        {
            if (obj == _tmp)
            {
                Adapt();
            }
        }

        private void Adapt()
        {
            var forceFix = _tmp.text.Contains("<noparse rtl>");
            _tmp.horizontalAlignment = forceFix ? HorizontalAlignmentOptions.Right : HorizontalAlignmentOptions.Left;
            _tmp.ForceFix = forceFix;

            // The rebuild runs one Update later instead of immediately; the returned task is
            // started and not awaited.
            UpdateTextDelayed().Forget();
        }

        private async UniTaskVoid UpdateTextDelayed()
        {
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update, default(CancellationToken));
            _tmp.UpdateText();
            _tmp.UpdateFontAsset();
        }
    }
}
