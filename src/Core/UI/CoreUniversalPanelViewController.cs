/*
 * Drives a reusable panel with an optional header, a scrollable body and an optional footer, shown
 * in two steps. ShowBegin picks which header and footer parts are visible from which arguments are
 * non-null, stores the hide, close and navigation callbacks, and shows the panel at alpha 0.
 * Callers then fill the body through InstantiateInContent or PlaceInContent. ShowEnd rebuilds
 * layout over a few frames, then makes the panel visible and restores a saved scroll position.
 * ExternalClose and NavigateTo share one hide path: it empties the body, fires the stored
 * callbacks once and clears State unless a callback replaced it.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class CoreUniversalPanelViewController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        protected GameObject panelRoot = null!;

        [SerializeField]
        protected CanvasGroup rootCanvasGroup = null!;

        [Header("Header")]
        [SerializeField]
        private GameObject headerRoot = null!;

        [SerializeField]
        private GameObject headerTopRoot = null!;

        [SerializeField]
        private GameObject titleRoot = null!;

        [SerializeField]
        private TextMeshProUGUI titleTmp = null!;

        [SerializeField]
        protected Button closeButton = null!;

        [SerializeField]
        private GameObject headerBotRoot = null!;

        [SerializeField]
        private TextMeshProUGUI subtitleTmp = null!;

        [Header("Body")]
        [SerializeField]
        private Transform content = null!;

        [Header("Footer")]
        [SerializeField]
        protected GameObject footerRoot = null!;

        [SerializeField]
        protected TextButton footerLeftButton = null!;

        [SerializeField]
        protected TextButton footerRightButton = null!;

        [SerializeField]
        protected ScrollRect scrollRect = null!;

        /// <summary>
        /// Saved vertical scroll positions keyed by the hash code of the sender passed to ShowEnd;
        /// senders with equal hash codes share one entry.
        /// </summary>
        private readonly Dictionary<int, float> _scrollBarPositions = new();
        private Action? _onPanelHide;
        private Action? _onPanelExternalClose;
        private Dictionary<string, Action>? _onPanelNavigation;

        /// <summary>
        /// Caller-owned value; a hide clears it only when no hide callback replaced it, see
        /// PostHide.
        /// </summary>
        public object? State;
        private CancellationTokenSource? _recalculateCts;
        /// <summary>
        /// Key under which scroll changes are saved; stays -1 until ShowEnd receives a non-null
        /// sender, and a null sender leaves the previous key in place.
        /// </summary>
        private int _currentSenderHashCode = -1;

        private void Start()
        {
            if (scrollRect == null)
            {
                return;
            }

            scrollRect.onValueChanged.RemoveAllListeners();
            // Records every scroll change, including the restore done by SetScrollBarPos, so
            // reopening for the same sender returns to the last position.
            scrollRect.onValueChanged.AddListener(_ => { _scrollBarPositions[_currentSenderHashCode] = scrollRect.verticalNormalizedPosition; });
        }

        public void ShowBegin(string? titleText = null, string? subtitleText = null, UnityEngine.Events.UnityAction? onBackButtonPressed = null,
            TextButtonConfig? footerLeftButtonConfig = null, TextButtonConfig? footerRightButtonConfig = null, Action? onPanelHide = null, Action? onPanelExternalClose = null,
            Dictionary<string, Action>? onPanelNavigation = null)
        {
            // Stored callbacks replace any from a previous show; passing null clears them.
            _onPanelHide = onPanelHide;
            _onPanelExternalClose = onPanelExternalClose;
            _onPanelNavigation = onPanelNavigation;
            var title = titleText != null;
            titleRoot.SetActive(title);

            if (title)
            {
                titleTmp.text = titleText;
            }

            var close = onBackButtonPressed != null;
            closeButton.gameObject.SetActive(close);

            if (close)
            {
                closeButton.onClick.RemoveAllListeners();
                closeButton.onClick.AddListener(onBackButtonPressed);
            }

            // Each parent root is shown only if one of its children is: a null title and no back
            // action hide headerTopRoot, and with no subtitle as well, headerRoot.
            var hasTitles = title || close;
            headerTopRoot.SetActive(hasTitles);

            var subtitle = subtitleText != null;
            headerBotRoot.SetActive(subtitle);

            if (subtitle)
            {
                subtitleTmp.text = subtitleText;
            }

            var header = hasTitles || subtitle;
            headerRoot.SetActive(header);

            var footerLeft = footerLeftButtonConfig != null;
            footerLeftButton.gameObject.SetActive(footerLeft);

            if (footerLeft)
            {
                footerLeftButtonConfig!.ApplyTo(footerLeftButton);
            }

            var footerRight = footerRightButtonConfig != null;
            footerRightButton.gameObject.SetActive(footerRight);

            if (footerRight)
            {
                footerRightButtonConfig!.ApplyTo(footerRightButton);
            }

            var footer = footerLeft || footerRight;
            footerRoot.SetActive(footer);

            // Alpha 0 keeps the panel invisible while layout is stale; RecalculateAsync sets it
            // back to 1, so ShowEnd has to follow ShowBegin.
            panelRoot.SetActive(true);
            rootCanvasGroup.alpha = 0f;
        }

        public void SetFooterButtonsInteractable(bool interactable)
        {
            footerLeftButton.btn.interactable = interactable;
            footerRightButton.btn.interactable = interactable;
        }

        public void ShowEnd(object? sender = null)
        {
            // Layout components are collected once here; any destroyed before a later frame are
            // skipped by the null checks in RecalculateAsync.
            var behaviours = new List<Behaviour>(panelRoot.GetComponentsInChildren<ContentSizeFitter>());
            behaviours.AddRange(panelRoot.GetComponentsInChildren<LayoutGroup>().ToList());

            // Cancelling the previous run stops it at its next frame wait, so only the latest
            // ShowEnd toggles layouts, reveals the panel and restores scroll.
            _recalculateCts?.Cancel();
            _recalculateCts?.Dispose();
            _recalculateCts = new CancellationTokenSource();
            RecalculateAsync(behaviours, sender, _recalculateCts.Token).Forget();
        }

        /// <summary>
        /// Turns every fitter and layout group off for one frame and on again, so they rebuild for
        /// content added since ShowBegin; after one more frame it shows the panel and restores
        /// scroll.
        /// </summary>
        private async UniTaskVoid RecalculateAsync(List<Behaviour> behaviours, object? sender, CancellationToken cancellationToken)
        {
            var delayTask = UniTask.DelayFrame(1, cancellationToken: cancellationToken);
            await delayTask;
            foreach (var behaviour in behaviours)
            {
                if (behaviour == null)
                {
                    continue;
                }

                behaviour.enabled = false;
            }

            delayTask = UniTask.DelayFrame(1, cancellationToken: cancellationToken);
            await delayTask;
            foreach (var behaviour in behaviours)
            {
                if (behaviour == null)
                {
                    continue;
                }

                behaviour.enabled = true;
            }

            delayTask = UniTask.DelayFrame(1, cancellationToken: cancellationToken);
            await delayTask;

            rootCanvasGroup.alpha = 1f;

            var setScrollBarPosTask = SetScrollBarPos(sender);
            await setScrollBarPosTask;
        }

        public void CleanContent()
        {
            // Destroy takes effect at the end of the frame, so children still count until then;
            // iterating backward keeps each index valid either way.
            for (var i = content.childCount - 1; i >= 0; i--)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }

        public void ExternalClose()
        {
            // Callbacks are copied and the fields cleared before invoking, so a callback that
            // calls ShowBegin keeps its new callbacks and a nested close fires nothing twice.
            var previousState = PreHide();
            var onPanelHide = _onPanelHide;
            var onPanelExternalClose = _onPanelExternalClose;
            _onPanelHide = null;
            _onPanelExternalClose = null;
            _onPanelNavigation = null;
            // The hide callback runs before the external-close callback.
            onPanelHide?.Invoke();
            onPanelExternalClose?.Invoke();
            PostHide(previousState);
        }

        public void NavigateTo(string route)
        {
            var previousState = PreHide();
            var onPanelHide = _onPanelHide;
            var onPanelNavigation = _onPanelNavigation;
            _onPanelHide = null;
            _onPanelNavigation = null;
            _onPanelExternalClose = null;
            onPanelHide?.Invoke();

            // An empty route only hides the panel; a route missing from the map, or no map at all,
            // logs an error after the hide callback has run.
            if (!route.IsNullOrEmpty())
            {
                if (onPanelNavigation != null && onPanelNavigation.TryGetValue(route, out var routeAction))
                {
                    routeAction?.Invoke();
                }
                else
                {
                    Debug.LogError("[ABCDE] Route action was not specified for route named " + route);
                }
            }

            PostHide(previousState);
        }

        private object? PreHide()
        {
            // Footer buttons become interactable again, so the next show does not inherit a state
            // set by SetFooterButtonsInteractable.
            SetFooterButtonsInteractable(true);
            panelRoot.SetActive(false);
            CleanContent();
            return State;
        }

        private void PostHide(object? stateBeforeCall)
        {
            // Reference comparison: if a callback assigned a different State, for example by
            // showing the panel again, that value survives; otherwise the closed panel's State is
            // dropped.
            if (stateBeforeCall == State)
            {
                State = null;
            }
        }

        public T InstantiateInContent<T>(T prefab) where T : MonoBehaviour
        {
            return Instantiate(prefab, content);
        }

        public void PlaceInContent(GameObject obj)
        {
            // worldPositionStays false keeps the object's local layout values instead of
            // preserving its world placement.
            obj.transform.SetParent(content, false);
        }

        private async UniTask SetScrollBarPos(object? sender)
        {
            if (sender == null || scrollRect == null)
            {
                return;
            }
            
            // The key is set before the wait, so scroll events raised meanwhile are saved for this
            // sender.
            _currentSenderHashCode = sender.GetHashCode();
            var hasPosition = _scrollBarPositions.TryGetValue(_currentSenderHashCode, out var position);
            // Waiting one frame lets layout settle before the position is applied; with no saved
            // entry the current position is left as it is.
            await UniTask.Yield();
            if (hasPosition)
            {
                scrollRect.verticalNormalizedPosition = position;
            }
        }
        
        public void ClearScrollbarPositions()
        {
            // With all entries gone, every sender reopens at whatever position the scroll rect
            // already has.
            _scrollBarPositions.Clear();
        }
    }
}
