/*
 * Holds the shared pieces of the answer UI: highlight layers for scene objects, the data behind
 * one answer button, and an abstract view. ShowMultipleAnswer shuffles the actions, shows the
 * container and then hands the actions and the controller to the subclass's SetupActions, which
 * builds the buttons. Subclasses also supply hiding and the action label.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Zenject;
using Core.UI;

namespace Core.OpenWorld
{
    /// <summary>
    /// The alias names share numeric values, so SelectableObject equals Outline and ActiveObject
    /// equals Blink.
    /// </summary>
    public enum IOLayer
    {
        Default = 0,
        Outline = 1,
        Highlight = 2,
        Blink = 3,
        // Names the desktop states use: hover outlines the object, a picked answer blinks.
        SelectableObject = Outline,
        ActiveObject = Blink
    }

    public struct OpenWorldScenarioButtonAction
    {
        public string snapPointName;
        public string description;
        public bool isCorrect;
        public int buttonsActionIndex;
    }

    public abstract class OpenWorldView : MonoBehaviour
    {
        [SerializeField] public Material blinkMaterial;
        [SerializeField] public TextMeshProUGUI answerDescription;
        [SerializeField] protected Transform container;
        [SerializeField] protected TextButton answerButtonPrefab;

        [SerializeField] public Color[] colors;

        protected abstract void SetupActions<T>(List<OpenWorldScenarioButtonAction> actions,
                                                OpenWorldController<T> controller) where T : OpenWorldView;

        public virtual void ShowMultipleAnswer<T>(List<OpenWorldScenarioButtonAction> actions,
                                                  Vector3 snapPosition,
                                                  OpenWorldController<T> controller) where T : OpenWorldView
        {
            // Sorting by a fresh Guid per item gives a new random order on each call. Only the
            // local list is reordered, and the caller's list keeps its order.
            actions = actions.OrderBy(_ => System.Guid.NewGuid()).ToList();
            container.gameObject.SetActive(true);
            SetupActions(actions, controller);
        }
        public abstract void HideMultipleAnswer();

        public abstract void SetActionName(string val);
    }
}
