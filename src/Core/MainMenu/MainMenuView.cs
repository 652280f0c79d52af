/*
 * Listens on signals to add, remove and show modules and popups and to toggle the menu. Each
 * registration parents its panel under a plant target, stores its show/hide callback in a registry
 * and calls it with false. Showing a module first hides every module, and showing a popup first
 * hides every popup. Hiding the root hides all of them and clears both current ids, while showing
 * it turns the cursor on. A running counter gives each shown item a higher view priority than the
 * one before.
 */
using Core.Common;
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.MainMenu
{
    /// <summary>
    /// The desktop main menu (the tablet): modules register themselves with a tab button and a
    /// panel, popups with a panel; the menu moves each panel onto itself and shows one module or
    /// popup at a time.
    /// </summary>
    public class MainMenuView : MonoBehaviour
    {
        /// <summary>
        /// Module callbacks and their buttons are kept in two registries under the same ids, and
        /// RemoveModule clears both.
        /// </summary>
        private readonly MainMenuViewComponentRegistry<MainMenuModuleId, UnityAction<bool>> _modules = new();
        private readonly MainMenuViewComponentRegistry<MainMenuModuleId, Button> _moduleButtons = new();
        private readonly MainMenuViewComponentRegistry<MainMenuPopupId, UnityAction<bool>> _popups = new();

        [SerializeField] private GameObject root;
        [SerializeField] public Transform componentPlantTarget;
        [SerializeField] private Transform popupPlantTarget;
        [SerializeField] private Transform moduleButtonsContainer;
        [SerializeField] private Button moduleButtonPrefab;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Shared by modules and popups and only ever increased, so the most recently shown item of
        /// either kind has the highest priority.
        /// </summary>
        private int _totalViewPriority;

        public bool Visible { get; private set; }
        public MainMenuModuleId? CurrentModule { get; private set; }
        public MainMenuPopupId? CurrentPopup { get; private set; }

        private void Awake()
        {
            Supyrb.Signals.Get<MainMenuAddModuleSignal>().AddListener(AddModule);
            Supyrb.Signals.Get<MainMenuRemoveModuleSignal>().AddListener(RemoveModule);
            Supyrb.Signals.Get<MainMenuShowModuleSignal>().AddListener(ShowModule);
            Supyrb.Signals.Get<MainMenuAddPopupSignal>().AddListener(AddPopup);
            Supyrb.Signals.Get<MainMenuRemovePopupSignal>().AddListener(RemovePopup);
            Supyrb.Signals.Get<MainMenuShowPopupSignal>().AddListener(ShowPopup);
            Supyrb.Signals.Get<MainMenuShowPopupAdjustSortingOrderSignal>().AddListener(ShowPopupWithSortingOrder);
            Supyrb.Signals.Get<MainMenuToggleSignal>().AddListener(Toggle);
            Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>().AddListener(SetVisible);
            // The listeners are added before SetVisible(false), so the menu starts hidden and
            // MainMenuOpen is written as false.
            closeButton.onClick.AddListener(() => SetVisible(false));
            SetVisible(false);
        }

        private void OnDestroy()
        {
            Supyrb.Signals.Get<MainMenuAddModuleSignal>().RemoveListener(AddModule);
            Supyrb.Signals.Get<MainMenuRemoveModuleSignal>().RemoveListener(RemoveModule);
            Supyrb.Signals.Get<MainMenuShowModuleSignal>().RemoveListener(ShowModule);
            Supyrb.Signals.Get<MainMenuAddPopupSignal>().RemoveListener(AddPopup);
            Supyrb.Signals.Get<MainMenuRemovePopupSignal>().RemoveListener(RemovePopup);
            Supyrb.Signals.Get<MainMenuShowPopupSignal>().RemoveListener(ShowPopup);
            Supyrb.Signals.Get<MainMenuShowPopupAdjustSortingOrderSignal>().RemoveListener(ShowPopupWithSortingOrder);
            Supyrb.Signals.Get<MainMenuToggleSignal>().RemoveListener(Toggle);
            Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>().RemoveListener(SetVisible);
        }

        private void AddModule(MainMenuAddModuleSignal.Config config)
        {
            // A second registration of the same module id is ignored, so its panel is not moved
            // again and no second button is made.
            if (_modules.Contains(config.moduleId)) return;

            Plant(config.trans, componentPlantTarget);
            // The count plus one is handed to the config, which turns it into a position. The
            // registry clamps that position to its list, while the button's sibling index is only
            // kept from going below zero.
            var index = config.GetIndex(_modules.Count + 1);
            _modules.Insert(config.moduleId, config.call, index);

            var button = Instantiate(moduleButtonPrefab, moduleButtonsContainer);
            if (config.sprite != null && button.image != null) button.image.sprite = config.sprite;
            button.transform.SetSiblingIndex(Mathf.Max(0, index));
            var id = config.moduleId;
            button.onClick.AddListener(() => ShowModule(id));
            _moduleButtons.Add(id, button);

            // New panels start hidden, whatever state they were built in.
            config.call?.Invoke(false);
        }

        private void RemoveModule(MainMenuModuleId moduleId)
        {
            if (_moduleButtons.TryGetComponent(moduleId, out var button) && button != null) Destroy(button.gameObject);
            _moduleButtons.Remove(moduleId);
            _modules.Remove(moduleId);
            if (CurrentModule == moduleId) CurrentModule = null;
        }

        public void ShowModule(MainMenuModuleId moduleId)
        {
            if (!_modules.TryGetComponent(moduleId, out var call))
            {
                Debug.LogError($"[MainMenuView] Failed to show module: {moduleId}");
                return;
            }

            // HideAll resets CurrentModule, so the id has to be set after it.
            SetRootVisible(true);
            HideAll();
            CurrentModule = moduleId;
            call?.Invoke(true);
            // Example: showing module A, then popup P, then module B gives priorities 1, 2 and 3.
            _modules.SetViewPriority(moduleId, ++_totalViewPriority);
        }

        private void AddPopup(MainMenuAddPopupSignal.Config config)
        {
            // The first registration of an id is kept.
            if (_popups.Contains(config.popupId)) return;

            Plant(config.trans, popupPlantTarget);
            _popups.Add(config.popupId, config.call);
            config.call?.Invoke(false);
        }

        private void RemovePopup(MainMenuPopupId popupId)
        {
            if (_popups.TryGetComponent(popupId, out var call)) call?.Invoke(false);
            _popups.Remove(popupId);
            if (CurrentPopup == popupId) CurrentPopup = null;
        }

        public void ShowPopup(MainMenuPopupId popupId)
        {
            if (!_popups.TryGetComponent(popupId, out var call))
            {
                Debug.LogError($"[MainMenuView] Failed to show popup: {popupId}");
                return;
            }

            SetRootVisible(true);
            // Unlike ShowModule, this leaves the modules as they are, so a popup opens over the
            // current module.
            _popups.ForEach(c => c?.Invoke(false));
            CurrentPopup = popupId;
            call?.Invoke(true);
            _popups.SetViewPriority(popupId, ++_totalViewPriority);
        }

        private void ShowPopupWithSortingOrder(MainMenuPopupId popupId, int sortingOrder)
        {
            ShowPopup(popupId);
            // The sorting order is set after ShowPopup has activated the root and stays on the
            // canvas for later shows. A root without a Canvas just shows the popup.
            if (root.TryGetComponent<Canvas>(out var canvas)) canvas.sortingOrder = sortingOrder;
        }

        private void Toggle() => SetVisible(!Visible);

        public void SetVisible(bool visible)
        {
            // Closing clears both current ids, so the next opening falls back to the first module
            // in registry order.
            SetRootVisible(visible);
            // Opening the menu with nothing chosen shows the first module.
            if (visible && CurrentModule == null && CurrentPopup == null && _modules.Count > 0) ShowModule(_modules.Ids[0]);
        }

        private void SetRootVisible(bool visible)
        {
            Visible = visible;
            root.SetActive(visible);
            // MainMenuOpen in SessionData follows every change of Visible.
            SessionData.Set(SessionData.Key.MainMenuOpen, visible);
            if (!visible)
            {
                HideAll();
                _popups.ForEach(c => c?.Invoke(false));
                CurrentPopup = null;
                return;
            }

            // Only opening dispatches the cursor signal. Closing leaves the cursor as it is.
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
        }

        private void HideAll()
        {
            _modules.ForEach(c => c?.Invoke(false));
            CurrentModule = null;
        }

        private static void Plant(Transform panel, Transform target)
        {
            if (panel == null || target == null) return;
            // With worldPositionStays false the panel keeps its local layout, and a zero
            // anchoredPosition puts a RectTransform panel at its anchor point in the target.
            panel.SetParent(target, false);
            if (panel is RectTransform rect) rect.anchoredPosition = Vector2.zero;
        }
    }
}
