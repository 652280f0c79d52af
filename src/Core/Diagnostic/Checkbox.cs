/*
 * Holds one checkbox's toggle, label text and bar object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic
{
    public class Checkbox : MonoBehaviour
    {
        public Toggle toggle;
        public TextMeshProUGUI tmpText;
        public GameObject bar;
    }
}
