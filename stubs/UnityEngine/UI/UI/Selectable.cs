// Stand-in for UnityEngine.UI.Selectable: a plain stand-in written from this program's callers.
// Tracks pointer and selection state and shows it on its target graphic (colour tint or sprite swap).
// A selectable without a target graphic uses the Graphic on its own object, adding an Image if there is none
// (on Awake, as a blank placeholder for the graphic a prefab would carry).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private static readonly List<Selectable> Selectables = new List<Selectable>();

        private Navigation _navigation = Navigation.defaultNavigation;
        private Transition _transition = Transition.ColorTint;
        private ColorBlock _colors = ColorBlock.defaultColorBlock;
        private SpriteState _spriteState;
        private bool _interactable = true;
        private Graphic _targetGraphic;

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }
        public ColorBlock colors { get { return _colors; } set { _colors = value; OnSetProperty(); } }

        public Graphic targetGraphic
        {
            get
            {
                if (_targetGraphic == null && this != null)
                {
                    _targetGraphic = GetComponent<Graphic>();
                    if (_targetGraphic == null) _targetGraphic = gameObject.AddComponent<Image>();
                }
                return _targetGraphic;
            }
            set { _targetGraphic = value; OnSetProperty(); }
        }

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                if (_interactable == value) return;
                _interactable = value;
                var es = EventSystem.Existing;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        // Interactable unless it or an enclosing CanvasGroup (up to one ignoring its parents) says no.
        public virtual bool IsInteractable()
        {
            if (!_interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        private void OnSetProperty()
        {
            // Always instant here, where Unity at play time fades to the new state over
            // fadeDuration.
            if (this != null) DoStateTransition(currentSelectionState, true);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            // Transition.Animation matches no case and does nothing, where Unity sets the animator
            // trigger for the state.
            switch (_transition)
            {
                case Transition.ColorTint:
                    var c = state switch
                    {
                        SelectionState.Highlighted => _colors.highlightedColor,
                        SelectionState.Pressed => _colors.pressedColor,
                        SelectionState.Selected => _colors.selectedColor,
                        SelectionState.Disabled => _colors.disabledColor,
                        _ => _colors.normalColor,
                    };
                    if (_targetGraphic != null) _targetGraphic.CrossFadeColor(c * _colors.colorMultiplier, instant ? 0f : _colors.fadeDuration, true, true);
                    break;
                case Transition.SpriteSwap:
                    var s = state switch
                    {
                        SelectionState.Highlighted => _spriteState.highlightedSprite,
                        SelectionState.Pressed => _spriteState.pressedSprite,
                        SelectionState.Selected => _spriteState.selectedSprite,
                        SelectionState.Disabled => _spriteState.disabledSprite,
                        _ => null,
                    };
                    if (_targetGraphic is Image img) img.overrideSprite = s;
                    break;
            }
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState, false);
        }

        protected void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            DoStateTransition(SelectionState.Normal, true);
        }

        /// <summary>
        /// Only Explicit navigation yields a target; Automatic, Horizontal and Vertical modes give
        /// null here, where Unity searches the other selectables in that direction.
        /// </summary>
        public Selectable FindSelectableOnLeft() { return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnLeft : null; }
        public Selectable FindSelectableOnRight() { return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnRight : null; }
        public Selectable FindSelectableOnUp() { return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnUp : null; }
        public Selectable FindSelectableOnDown() { return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnDown : null; }

        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null,
            };
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
                eventData.Use();
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && _navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        protected override void Awake()
        {
            base.Awake();
            var graphic = targetGraphic;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!Selectables.Contains(this)) Selectables.Add(this);
            var es = EventSystem.Existing;
            if (es != null && es.currentSelectedGameObject == gameObject) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }
    }
}
