/*
 * TextButton with a second text label, tmp2.
 */
using TMPro;
using UnityEngine;

namespace Core.UI
{
    public class DoubleTextButton: TextButton
    {
        [SerializeField]
        public TextMeshProUGUI tmp2;
    }
}
