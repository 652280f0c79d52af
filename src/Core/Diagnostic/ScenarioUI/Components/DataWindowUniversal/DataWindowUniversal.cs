/*
 * Builds and shows a scrollable panel of generated UI content and runs its row of up to three
 * action buttons. Callers add titles, text, buttons, raw images and checkboxes under _root, then
 * show the window with SetVisibility, which ties a remembered scroll position to the sender's hash
 * code. FixedUpdate keeps the scroll view's height matched to the active children. That height is
 * capped by the canvas height minus a safe zone, which depends on whether the button row is shown.
 * Checkboxes are grouped by ids from GenerateGroupId, and the group maps let a press uncheck the
 * group's previous box.
 */
using System;
using System.Linq;
using Core.Diagnostic.InteractableAssets;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Skin;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal
{
    public class DataWindowUniversal : ControllerDependent
    {
        /// <summary>
        /// Vertical space kept free around the scroll view while the button row is shown. The next
        /// field is used when the row is hidden, and ResizeWindow picks between them.
        /// </summary>
        [SerializeField] private float _bottomAndUpperSafeZone = 470;
        [SerializeField] private float _bottomAndUpperSafeZoneWithDisalbedButtons = 360;
        /// <summary>
        /// Maps each checkbox made by GenerateCheckBox to its group id. UnpressPreviousCheckbox
        /// looks a pressed box up here.
        /// </summary>
        private readonly Dictionary<CheckBoxBigButton, int> _checkBoxesBigButtons = new();
        /// <summary>
        /// Per group id, the box currently recorded as pressed. A group has at most one entry.
        /// </summary>
        private readonly Dictionary<int, CheckBoxBigButton> _lastPressedCheckBoxBigButtons = new();
        /// <summary>
        /// Normalized vertical scroll position (1 is the top) per sender hash code, so reopening
        /// the window for the same sender returns to where it was scrolled.
        /// </summary>
        private readonly Dictionary<int, float> _scrollBarPositions = new();
        /// <summary>
        /// Hash code of the sender last passed to SetVisibility, and the key under which scroll
        /// changes are saved.
        /// </summary>
        private int _currentSender;
        private Color _defaultColorLeftButton;
        private Color _defaultColorRightButton;
        private Color _defaultRegisterVisualExButton;
        private int _groupIdGenerator;
        private bool _isLeftButtonDisabled;
        private bool _isRegisterVisualExButtonDisabled;
        /// <summary>
        /// Public and cleared on every hide; this class never sets it otherwise.
        /// </summary>
        public object LastSender;
        [SerializeField] GameObject _topPanel;
        [SerializeField] Button buttonClose;
        [SerializeField] GameObject _title_prefab;
        [SerializeField] GameObject _text_prefab;
        [SerializeField] GameObject _checkboxBigButton_prefab;
        [SerializeField] GameObject _rawImage_prefab;
        [SerializeField] GameObject _button_prefab;
        [SerializeField] ScrollRect _scrollRect;
        [SerializeField] GameObject _root;
        [SerializeField] GameObject _window;
        [SerializeField] Button _leftButton;
        [SerializeField] Button _rightButton;
        [SerializeField] Button _registerVisualExAnswerButton;
        [SerializeField] GameObject _buttonsRoot;
        [SerializeField] GameObject _leftEmptySpace;
        [SerializeField] GameObject _rightEmptySpace;
        [SerializeField] GameObject _space;
        [SerializeField] RectTransform _callarixCanvasT;
        [SerializeField] RectTransform _scrollViewT;
        [SerializeField] HorizontalLayoutGroup _horizontalLayoutGroup;

        public bool IsVisible => _window.activeSelf;

        /// <summary>
        /// Only DisableRightButton and EnableRightButton change it.
        /// </summary>
        public bool IsRightButtonDisabled { get; private set; }

        /// <summary>
        /// The left and right callbacks are cleared on every hide, so callers set them again for
        /// each showing. The register visual exam callback is kept.
        /// </summary>
        public Action OnPressLeftButton { get; set; }

        public Action OnPressRightButton { get; set; }

        public Action OnPressRegisterVisualExButton { get; set; }

        private void Start()
        {
            if (_leftButton != null)
            {
                _leftButton.onClick.AddListener(PressedLeftButton);

                // The colour returned by ColorManager.GetNewColor is kept as the default, so
                // EnableLeftButton can restore it after DisableLeftButton has greyed the button.
                _defaultColorLeftButton = ColorManager.GetNewColor(_leftButton.image.color);
                _leftButton.image.color = _defaultColorLeftButton;
            }

            if (_rightButton != null)
            {
                _rightButton.onClick.AddListener(PressedRightButton);

                _defaultColorRightButton = ColorManager.GetNewColor(_rightButton.image.color);
                _rightButton.image.color = _defaultColorRightButton;
            }

            if (_registerVisualExAnswerButton != null)
            {
                _registerVisualExAnswerButton.onClick.AddListener(PressedVisualExButton);

                _defaultRegisterVisualExButton = ColorManager.GetNewColor(_registerVisualExAnswerButton.image.color);
                _registerVisualExAnswerButton.image.color = _defaultRegisterVisualExButton;
            }

            // Closing hides the window, stops exam audio and unpresses the first marked instrument
            // of the listed types. The loop breaks after one, so any further marked ones stay
            // pressed.
            buttonClose.onClick.AddListener((() =>
            {
                SetVisibility(false, this);
                var instruments = DiagnosticController.GetAllInstrumentButtons();

                DiagnosticController.physicalExamController.StopAudio();

                foreach (var instrument in instruments
                             .Where(btn => btn._instrumentType is InstrumentType.Glucometer
                                 or InstrumentType.Tonometer
                                 or InstrumentType.Ophthalmoscope
                                 or InstrumentType.Otoscope
                                 or InstrumentType.Pulseoximeter
                                 or InstrumentType.Temperaturereader or InstrumentType.Unknow)
                             .Where(btn => btn.IsMarked()))
                {
                    if (!instrument.IsMarked()) continue;
                    instrument.Unpress();
                    break;
                }
            }));

            // Every scroll movement is stored under the current sender, so the position survives
            // hiding and is restored on the next show.
            _scrollRect.onValueChanged.AddListener((_) => { _scrollBarPositions[_currentSender] = _scrollRect.verticalNormalizedPosition; });
            // Starts hidden. Passing this registers this object's hash with position 1.
            SetVisibility(false, this);
        }

        /// <summary>
        /// Restarts group ids, so the next GenerateGroupId returns 1, and forgets all checkbox
        /// groups, so boxes made before this are no longer in the maps. The hide deactivates the
        /// content but does not destroy it.
        /// </summary>
        public void Reset()
        {
            _groupIdGenerator = 0;
            _checkBoxesBigButtons.Clear();
            _lastPressedCheckBoxBigButtons.Clear();
            SetVisibility(false, this);
        }

        /// <summary>
        /// Runs each physics step, so the scroll view follows content that is added, hidden or
        /// re-laid out without callers having to resize it.
        /// </summary>
        private void FixedUpdate()
        {
            ResizeWindow();
        }

        public void SetScrollBarDefaultValue()
        {
            ResizeWindow();
            // 1 is the top of the list in ScrollRect's normalized position.
            SetScrollBarPos(1).Forget();
        }

        /// <summary>
        /// Forgets every sender's saved position, so the next show of any sender starts at the top.
        /// </summary>
        public void ClearScrollBarPositions()
        {
            _scrollBarPositions.Clear();
            _currentSender = 0;
        }

        public void SetTopPanelStatus(bool status)
        {
            _topPanel.SetActive(status);
        }

        public void SetVisibility(bool val, object sender)
        {
            // A null sender keeps the previous sender, so its saved position is used. Example:
            // show with A, scroll to 0.3, hide, then show again with A: TryAdd leaves 0.3 in place
            // and the window reopens at 0.3.
            if (sender != null)
            {
                var currentSenderHash = sender.GetHashCode();
                _scrollBarPositions.TryAdd(currentSenderHash, 1);
                _currentSender = currentSenderHash;
            }

            _window.SetActive(val);
            if (val)
            {
                ResizeWindow();
                // The position is applied a frame later by SetScrollBarPos, so the resized content
                // has a frame to be laid out first.
                SetScrollBarPos(_scrollBarPositions.TryGetValue(_currentSender, out var scrollPos) ? scrollPos : 1).Forget();
            }
            else
            {
                // Hiding also deactivates all generated content and the top panel and drops
                // LastSender and the left and right callbacks.
                DiagnosticController.assets.ReturnItemInHands();
                DeactivateAllElementsInRoot();
                LastSender = null;
                OnPressLeftButton = null;
                OnPressRightButton = null;
            }
        }
        
        private async UniTaskVoid SetScrollBarPos(float pos)
        {
            // Yields to the next player-loop step before setting the position.
            await UniTask.Yield();
            _scrollRect.verticalNormalizedPosition = pos;
        }

        /// <summary>
        /// Pre-increments, so ids start at 1 and do not repeat until Reset.
        /// </summary>
        public int GenerateGroupId()
        {
            _groupIdGenerator++;
            return _groupIdGenerator;
        }

        private void PressedLeftButton()
        {
            // A disabled button still receives clicks, and this flag swallows them.
            if (_isLeftButtonDisabled) return;
            OnPressLeftButton?.Invoke();
        }

        private void PressedRightButton()
        {
            if (IsRightButtonDisabled) return;
            OnPressRightButton?.Invoke();
        }

        private void PressedVisualExButton()
        {
            if (_isRegisterVisualExButtonDisabled) return;
            OnPressRegisterVisualExButton?.Invoke();
        }

        public GameObject GenerateTitle(string text)
        {
            // Each Generate method instantiates a prefab, fills its text and parents it under
            // _root with worldPositionStays false, so the prefab's local layout values are kept.
            // The object is named after its text in the hierarchy.
            var titleObj = Instantiate(_title_prefab, new Vector3(0, 0, 0), Quaternion.identity);
            titleObj.GetComponentInChildren<TextMeshProUGUI>().text = text;
            titleObj.transform.SetParent(_root.transform, false);

            titleObj.name = $"title: {text}";
            return titleObj;
        }

        public GameObject GenerateText(string text)
        {
            var textObj = Instantiate(_text_prefab, new Vector3(0, 0, 0), Quaternion.identity);
            textObj.GetComponentInChildren<TextMeshProUGUI>().text = text;
            textObj.transform.SetParent(_root.transform, false);

            textObj.name = $"text: {text}";
            return textObj;
        }

        public Button GenerateButton(string text, UnityEngine.Events.UnityAction action)
        {
            var btnObj = Instantiate(_button_prefab, new Vector3(0, 0, 0), Quaternion.identity);

            var btn = btnObj.GetComponent<Button>();
            btnObj.GetComponentInChildren<TextMeshProUGUI>().text = text;
            btn.onClick.AddListener(action);
            btnObj.transform.SetParent(_root.transform, false);

            btnObj.name = $"button: {text}";
            return btn;
        }

        public RawImage GenerateEmptyRawImage()
        {
            var rawImageObject = Instantiate(_rawImage_prefab, new Vector3(0, 0, 0), Quaternion.identity);
            // The texture starts empty, and the caller fills the returned RawImage.
            rawImageObject.GetComponentInChildren<RawImage>().texture = null;
            rawImageObject.transform.SetParent(_root.transform, false);

            rawImageObject.name = "RawImage: EmptyRawImage";
            return rawImageObject.GetComponentInChildren<RawImage>();
        }

        /// <summary>
        /// By default the box starts unchecked. With OnlyOneInGroup the box starts checked and is
        /// recorded as its group's last pressed box, so a group takes one such box; Dictionary.Add
        /// throws for a second.
        /// </summary>
        public CheckBoxBigButton GenerateCheckBox(string text, int groupId, bool isCanBeUnchecked = false, CheckBoxState marked = CheckBoxState.None, bool isOnlyOneCanBeActive = true, string id = null)
        {
            var checkBoxObj = Instantiate(_checkboxBigButton_prefab, new Vector3(0, 0, 0), Quaternion.identity);
            var checkBoxBigButton = checkBoxObj.GetComponent<CheckBoxBigButton>();

            checkBoxBigButton.id = id;

            checkBoxBigButton.SetText(text);
            // The box is set unchecked first, then the switch sets its starting state.
            checkBoxBigButton.SetUnchecked(true);
            switch (marked)
            {
                case CheckBoxState.None:
                    checkBoxBigButton.SetUnchecked(true);
                    break;
                case CheckBoxState.OnlyOneInGroup:
                    checkBoxBigButton.SetUnchecked(false);
                    // Records the box as its group's pressed one, so the first press of another
                    // box in that group unchecks it.
                    _lastPressedCheckBoxBigButtons.Add(groupId, checkBoxBigButton);
                    break;
                case CheckBoxState.All:
                    checkBoxBigButton.SetUnchecked(false);
                    break;
            }

            checkBoxBigButton.IsCanBeUnchecked = isCanBeUnchecked;
            // With isOnlyOneCanBeActive, each press runs UnpressPreviousCheckbox. For an
            // OnlyOneInGroup box, a repeat press while it is the recorded box returns early
            // instead of unchecking it.
            if (isOnlyOneCanBeActive)
                checkBoxBigButton.OnPress += () => UnpressPreviousCheckbox(checkBoxBigButton, marked == CheckBoxState.OnlyOneInGroup);
            // Every box is registered here, including boxes without the one-per-group rule.
            _checkBoxesBigButtons.Add(checkBoxBigButton, groupId);

            checkBoxObj.transform.SetParent(_root.transform, false);

            checkBoxObj.name = $"id: {groupId} | {text}";
            return checkBoxBigButton;
        }

        /// <summary>
        /// A box of an answer list that starts unticked and can be unticked again; with multiselect
        /// several boxes of the group can be ticked at once. This window has one checkbox prefab
        /// (the big one), so isCheckBoxesBig does not change the look here.
        /// </summary>
        public CheckBoxBigButton GenerateCheckBox(string text, int groupId, bool isHasMultiselect, bool isCheckBoxesBig = true)
            => GenerateCheckBox(text, groupId, true, CheckBoxState.None, !isHasMultiselect);

        /// <summary>
        /// Hides all three buttons; the buttons root then hides too and the spacer shows.
        /// </summary>
        public void DeactivateAllExamButtons()
        {
            SetVisibilityLeftButton(false);
            SetVisibilityRightButton(false);
            SetVisibilityRegisterVisualExButton(false);
        }

        /// <summary>
        /// The left and register visual exam buttons share the row. Showing left hides and disables
        /// the other one and sets spacing 20. Hiding left leaves its colour state unchanged and
        /// shows an empty placeholder in its slot.
        /// </summary>
        public void SetVisibilityLeftButton(bool isVisible)
        {
            if (isVisible)
            {
                SetVisibilityRegisterVisualExButton(false);
                DisableRegisterVisualExButton();
                EnableLeftButton();
                SetHorizontalGroupSpace(20);
            }

            _leftButton.gameObject.SetActive(isVisible);
            _leftEmptySpace.SetActive(!isVisible);

            EnableOrHideButtonsRoot();
        }

        public void SetVisibilityRightButton(bool isVisible)
        {
            if (isVisible)
            {
                EnableRightButton();
            }

            _rightButton.gameObject.SetActive(isVisible);
            _rightEmptySpace.SetActive(!isVisible);

            EnableOrHideButtonsRoot();
        }

        public void SetVisibilityRegisterVisualExButton(bool isVisible)
        {
            // Showing this button greys the left one without hiding it and sets spacing -120.
            // Unlike the side buttons, it has no placeholder.
            if (isVisible)
            {
                DisableLeftButton();
                EnableRegisterVisualExButton();
                SetHorizontalGroupSpace(-120);
            }

            _registerVisualExAnswerButton.gameObject.SetActive(isVisible);
            EnableOrHideButtonsRoot();
        }

        public void SetTitleLeftButton(string text)
        {
            _leftButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }

        public void SetTitleRightButton(string text)
        {
            _rightButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }

        public void SetTitleRegisterVisualExamButton(string text)
        {
            _registerVisualExAnswerButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }

        public void DisableRegisterVisualExButton()
        {
            // Each Enable and Disable method returns early when the button is already in the
            // wanted state, so colours change only on a real change.
            if (_isRegisterVisualExButtonDisabled) return;
            _isRegisterVisualExButtonDisabled = true;
            _registerVisualExAnswerButton.image.color = DiagnosticController.DisabledColor;
        }

        public void DisableRightButton()
        {
            if (IsRightButtonDisabled) return;
            IsRightButtonDisabled = true;
            _rightButton.image.color = DiagnosticController.DisabledColor;
        }

        public void DisableLeftButton()
        {
            if (_isLeftButtonDisabled) return;
            _isLeftButtonDisabled = true;
            _leftButton.image.color = DiagnosticController.DisabledColor;
        }

        public void EnableRegisterVisualExButton()
        {
            if (!_isRegisterVisualExButtonDisabled) return;
            _isRegisterVisualExButtonDisabled = false;
            _registerVisualExAnswerButton.image.color = _defaultRegisterVisualExButton;
        }

        public void EnableRightButton()
        {
            if (!IsRightButtonDisabled) return;
            IsRightButtonDisabled = false;
            _rightButton.image.color = _defaultColorRightButton;
        }

        public void EnableLeftButton()
        {
            if (!_isLeftButtonDisabled) return;
            _isLeftButtonDisabled = false;
            _leftButton.image.color = _defaultColorLeftButton;
            // Enabling left also disables the register visual exam button, but only when left was
            // disabled before the call.
            DisableRegisterVisualExButton();
        }

        /// <summary>
        /// The box must have been made by GenerateCheckBox since the last Reset, or the lookup
        /// throws. Example in group 3: pressing A with no entry records A. Pressing B then records
        /// B and unchecks A. Pressing B again, with the same-button check off, removes the entry
        /// and unchecks B.
        /// </summary>
        private void UnpressPreviousCheckbox(CheckBoxBigButton checkBoxBigButton, bool dontUncheckSameButton)
        {
            var groupId = _checkBoxesBigButtons[checkBoxBigButton];
            if (_lastPressedCheckBoxBigButtons.ContainsKey(groupId))
            {
                var lastPressedCheckBoxBigButton = _lastPressedCheckBoxBigButtons[groupId];
                if (lastPressedCheckBoxBigButton == checkBoxBigButton)
                {
                    if (dontUncheckSameButton) return;
                    _lastPressedCheckBoxBigButtons.Remove(groupId);
                }
                else _lastPressedCheckBoxBigButtons[groupId] = checkBoxBigButton;

                lastPressedCheckBoxBigButton.SetUnchecked(true);
            }
            else
                _lastPressedCheckBoxBigButtons.Add(groupId, checkBoxBigButton);
        }

        /// <summary>
        /// Height is the sum of the active children, plus 8 for each child with an Outline and 20
        /// for each gap. Example: active heights 100, 50 and 40 with one outline give 190 + 8 + 2 ×
        /// 20 = 238.
        /// </summary>
        private void ResizeWindow()
        {
            float height = 0;
            var counter = 0;
            foreach (Transform child in _root.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    // The cast needs every child of _root to have a RectTransform.
                    var rectTransform = (RectTransform)child;
                    // A fitted child that reports zero height has not been laid out yet. Toggling
                    // its fitter and rebuilding forces a real height before it is summed.
                    if (child.gameObject.TryGetComponent(out ContentSizeFitter sizeFitter) && rectTransform.rect.height == 0)
                    {
                        sizeFitter.enabled = false;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                        sizeFitter.enabled = true;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                    }
                    
                    height += rectTransform.rect.height;
                    if (child.GetComponentInChildren<Outline>() != null) height += 8; //Размер обводки

                    counter++;
                }
            }

            if (counter > 1) height += (counter - 1) * 20; // * Расстояние между блоками

            var parentHeight = _callarixCanvasT.rect.height;
            
            var topAndBottomSafeZone = _buttonsRoot.activeSelf ? _bottomAndUpperSafeZone : _bottomAndUpperSafeZoneWithDisalbedButtons;
            // Example: a canvas of 1080 with the buttons shown leaves 1080 - 470 = 610. Content of
            // 500 gets 500, while content of 700 is capped at 630 and scrolls.
            var difference = parentHeight - topAndBottomSafeZone - height;
            _scrollViewT.sizeDelta = difference >= 0
                ? new Vector2(_scrollViewT.sizeDelta.x, height)
                : new Vector2(_scrollViewT.sizeDelta.x, parentHeight - topAndBottomSafeZone + 20);
        }

        private void EnableOrHideButtonsRoot()
        {
            _horizontalLayoutGroup.enabled = true;

            // The row is shown while any of the three buttons is active, and _space takes its
            // place otherwise. The early returns skip toggling when the row is already in that
            // state, and ResizeWindow reads the row's state to pick the safe zone.
            if (_leftButton.gameObject.activeSelf || _rightButton.gameObject.activeSelf || _registerVisualExAnswerButton.gameObject.activeSelf)
            {
                if (_buttonsRoot.activeSelf) return;
                _space.SetActive(false);
                _buttonsRoot.SetActive(true);
            }
            else
            {
                if (!_buttonsRoot.activeSelf) return;
                _space.SetActive(true);
                _buttonsRoot.SetActive(false);
            }
        }

        private void SetHorizontalGroupSpace(int spacing)
        {
            // Turning the layout group off and on again makes it lay out the buttons again with
            // the new spacing.
            SetHorizontalLgEnabledStatus(false);
            _horizontalLayoutGroup.spacing = spacing;
            SetHorizontalLgEnabledStatus(true);
        }

        private void SetHorizontalLgEnabledStatus(bool status)
        {
            _horizontalLayoutGroup.enabled = status;
        }

        /// <summary>
        /// Children are only deactivated, not destroyed, so they stay under _root, but ResizeWindow
        /// skips them.
        /// </summary>
        public void DeactivateAllElementsInRoot()
        {
            for (var childIdx = 0; childIdx < _root.transform.childCount; childIdx++)
            {
                _root.transform.GetChild(childIdx).gameObject.SetActive(false);
            }

            _topPanel.SetActive(false);
        }

        /// <summary>
        /// None starts unchecked. OnlyOneInGroup starts checked and is recorded as its group's
        /// pressed box. All starts checked without being recorded.
        /// </summary>
        public enum CheckBoxState
        {
            None,
            OnlyOneInGroup,
            All
        }
    }
}
