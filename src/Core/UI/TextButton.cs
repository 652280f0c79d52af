/*
 * Groups a button, its label, an id and an extra click action that TextButtonConfig assigns.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class TextButton : MonoBehaviour
    {
        public string id;
        
        [SerializeField]
        public Button btn = null!;

        [SerializeField]
        public TextMeshProUGUI tmp = null!;
        
        public Action ExternalClickAction;
    }
}
