/*
 * Non-VR open-world UI: the panel canvas, action title, timer, close button and developer-only
 * previous/next buttons. It also has its own event system that the controller turns on and off.
 * While that event system is active, Update shows the cursor on middle click or Escape and hides
 * it on a left click outside UI. Answer buttons are built from prefabs and routed back to the
 * controller; hiding the answers destroys them all.
 */
using System.Collections.Generic;
using Core.OpenWorld;
using Core.Signals;
using Core.UI;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CoreNonVr.OpenWorld
{
    public class OpenWorldViewNonVr : OpenWorldView
    {
        public GameObject canvas;
        public EventSystem eventSystem;
        public TextMeshProUGUI actionTitle;
        public TextMeshProUGUI timerText;
        public Button closeButton;
        public Button btnPrev, btnNext;
        private DevModeChangedSignal _devModeChangedSignal;

        private void Awake()
        {
            // The panel starts hidden and is shown only through SetActivePanel when a scenario
            // launches.
            canvas.SetActive(false);
            Signals.Get(out _devModeChangedSignal);
            _devModeChangedSignal.AddListener(OnDevModeChange);
            ToggleCustomEventSystem(false);
        }

        public void ToggleCustomEventSystem(bool active)
        {
            eventSystem.gameObject.SetActive(active);
        }

        private void Update()
        {
            // turn off cursor when clicking outside of answer panel, turn on, if pressed esc or middle mouse button
            if (!eventSystem.gameObject.activeInHierarchy)
                return;
            if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Escape))
            {
                // show it
                Signals.Get<ToggleCursorSignal>().Dispatch(true);
            }

            // Clicks that land on UI keep the cursor visible so answer buttons stay usable.
            if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
            {
                // hide it
                Signals.Get<ToggleCursorSignal>().Dispatch(false);
            }
        }

        private void OnDevModeChange(bool enable)
        {
            // Prev and next buttons are visible only while developer mode is enabled.
            btnPrev.gameObject.SetActive(enable);
            btnNext.gameObject.SetActive(enable);
        }

        public void SetActivePanel(bool val)
        {
            canvas.SetActive(val);
            // Hiding the panel also disables the custom event system, so the cursor handling in
            // Update stops with it.
            if (!val)
                ToggleCustomEventSystem(false);
        }

        public override void HideMultipleAnswer()
        {
            // Destroys every answer button under the container and then hides the container,
            // leaving it empty for the next SetupActions call.
            for (var i = container.childCount - 1; i >= 0; --i)
            {
                var child = container.GetChild(i);
                Destroy(child.gameObject);
            }

            container.gameObject.SetActive(false);
        }

        public override void SetActionName(string val)
        {
            actionTitle.text = val;
            // A new action title always clears the previous answer description; a null or empty
            // title hides the title's parent.
            SetAnswerDescription(null);
            actionTitle.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(val));
        }

        public void SetAnswerDescription(string val)
        {
            answerDescription.text = val;
            // A null or empty text hides the description's parent, which is how the states clear
            // it.
            answerDescription.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(val));
        }

        private void OnDestroy()
        {
            // Null-conditional because Awake may not have run, leaving the signal unassigned.
            _devModeChangedSignal?.RemoveListener(OnDevModeChange);
        }

        protected override void SetupActions<T>(List<OpenWorldScenarioButtonAction> actions, OpenWorldController<T> controller)
        {
            foreach (var action in actions)
            {
                var button = Instantiate(answerButtonPrefab, container, false);
                button.tmp.text = action.description;
                // Each button's listener captures its own action and button, so a click reports
                // the matching action to the controller.
                button.btn.onClick.AddListener(() => controller.DoButtonAction(action, button.btn));
            }
        }
    }
}
