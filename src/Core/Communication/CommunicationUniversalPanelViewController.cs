/*
 * Panel controller that exposes prefabs for toggle buttons, text buttons and titles, and switches
 * input for the whole panel through its root canvas group.
 */
using Core.UI;
using TMPro;
using UnityEngine;

namespace Core.Communication
{
    public class CommunicationUniversalPanelViewController : CoreUniversalPanelViewController
	{
		[SerializeField] public ToggleTextButton toggleTextButtonPrefab;
		[SerializeField] public TextButton textButtonPrefab;
		[SerializeField] public TextMeshProUGUI titlePrefab;

        public void SetInteractable(bool interactable)
        {
            rootCanvasGroup.interactable = interactable;
        }
    }
}
