/*
 * Dispatches ResetExpoSessionSignal each time the Button on the same GameObject is clicked; the
 * component requires that Button.
 */
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Expo
{
    [RequireComponent(typeof(Button))]
    public class ResetExpoButton : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Reset);
        }

        private void Reset()
        {
            Supyrb.Signals.Get<ResetExpoSessionSignal>().Dispatch();
        }
    }
}
