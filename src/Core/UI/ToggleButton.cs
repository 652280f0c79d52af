/*
 * Button that flips between active and inactive on each click, runs an activate or deactivate
 * callback and shows a frame while active. Activate and Deactivate act only when the state
 * differs. The Force variants always end in the requested state and fire callbacks. visualOnly
 * changes the frame without callbacks. Interactability is separate: Toggle, SetInteractable and
 * SetVisited choose between the disabled, visited and default colours.
 */
using System;
using Alchemy.Inspector;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class ToggleButton : MonoBehaviour
    {
        [HideInInspector]
        public bool defaultColorIsTransparent = true;

        [SerializeField]
        private Button button = null!;

        [SerializeField]
        private GameObject activeFrame = null!;

        private Action? _onActivate;
        private Action? _onDeactivate;
        private bool _active;
        private bool _visited;

        /// <summary>
        /// Default tint, chosen by defaultColorIsTransparent.
        /// </summary>
        private Color DefaultColor => defaultColorIsTransparent ? Colors.DefaultTransparent : Colors.DefaultOpaque;

        [ShowInInspector]
        public bool Interactable => button?.interactable ?? false;

        [ShowInInspector]
        public bool Active => _active;

        private void Awake()
        {
            // A user click always flips the state and runs callbacks, whatever the current state.
            button.onClick.AddListener(() => OnClick(false));
        }

        public void AssignActions(Action? onActivate, Action? onDeactivate)
        {
            _onActivate = onActivate;
            _onDeactivate = onDeactivate;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
        
        /// <summary>
        /// The same action then runs on both activation and deactivation.
        /// </summary>
        public void AssignAction(Action? universal)
        {
            _onActivate = universal;
            _onDeactivate = universal;
        }

        private void OnClick(bool visualOnly)
        {
            // Every path ends here: the flag flips, callbacks run unless visualOnly is set, and
            // the frame follows the new state.
            _active = !_active;

            if (!visualOnly)
            {
                if (Active)
                {
                    _onActivate?.Invoke();
                }
                else
                {
                    _onDeactivate?.Invoke();
                }
            }

            activeFrame.SetActive(Active);
        }

        /// <summary>
        /// No-op when already active, so callbacks never fire twice. setInteractableNonVisited also
        /// makes the button interactable with the visited mark cleared.
        /// </summary>
        public void Activate(bool visualOnly = false, bool setInteractableNonVisited = false)
        {
            if (Active)
            {
                return;
            }

            OnClick(visualOnly);
            ResetInteractableNonVisited(setInteractableNonVisited);
        }

        public void Deactivate(bool visualOnly = false, bool setInteractableNonVisited = false)
        {
            if (!Active)
            {
                return;
            }

            OnClick(visualOnly);
            ResetInteractableNonVisited(setInteractableNonVisited);
        }

        public void ForceActivate(bool visualOnly = false, bool setInteractableNonVisited = false)
        {
            // Setting the flag to false first makes the flip always end active, so callbacks fire
            // even if the button was already active.
            _active = false;
            OnClick(visualOnly);
            ResetInteractableNonVisited(setInteractableNonVisited);
        }

        public void ForceDeactivate(bool visualOnly)
        {
            // The same step in reverse; this one leaves interactability and the visited mark
            // untouched.
            _active = true;
            OnClick(visualOnly);
        }

        /// <summary>
        /// Controls interactability, not the active state; false also deactivates visually, without
        /// callbacks.
        /// </summary>
        public void Toggle(bool active)
        {
            if (active)
            {
                Enable();
            }
            else
            {
                Disable();
            }
        }

        public void SetInteractable(bool interactable)
        {
            if (!interactable)
            {
                button.targetGraphic.color = Colors.Disabled;
            }
            else
            {
                // An interactable button shows the visited colour if it was marked visited,
                // otherwise the default.
                button.targetGraphic.color = _visited ? Colors.Visited : DefaultColor;
            }

            button.interactable = interactable;
        }

        private void ResetInteractableNonVisited(bool reset)
        {
            if (!reset)
            {
                return;
            }

            _visited = false;
            SetInteractable(true);
        }

        public void SetVisited(bool visited = true)
        {
            _visited = visited;
            // While disabled, only the flag is stored; the visited colour appears on the next
            // SetInteractable(true).
            if (!button.interactable)
            {
                return;
            }

            button.targetGraphic.color = visited ? Colors.Visited : DefaultColor;
        }

        /// <summary>
        /// Inspector button that flips interactability.
        /// </summary>
        [UsedImplicitly]
        [Button]
        [LabelText("Toggle Interactable")]
        private void ToggleInteractable() => Toggle(!Interactable);

        /// <summary>
        /// Inspector button that acts as a user click, callbacks included.
        /// </summary>
        [UsedImplicitly]
        [Button]
        [LabelText("Toggle Active")]
        private void ToggleActive() => OnClick(false);

        private void Enable()
        {
            SetInteractable(true);
        }

        private void Disable()
        {
            // Deactivating first means a disabled button never shows the active frame.
            Deactivate(true);
            SetInteractable(false);
        }
    }
}
