/*
 * Unity view for choosing a flash-card bundle. It fills a recycling list from the bundles passed
 * to SetActiveBundles, runs the filter dropdowns, and shows the preview and statistics pop-ups.
 * Init must be called first: it hides the selector, wires the list and buttons, and resets
 * OnCloseStatistics, so handlers have to subscribe after it. The statistics pop-up loads
 * repetition data asynchronously under _statisticsCts, which is replaced on each open and
 * cancelled when the pop-up closes. From that data it derives the new, repeat and removed counts.
 * The close button first dismisses an open hint, and only a press with no hint showing closes the
 * pop-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.FlashCards.Internal.RepetitionData;
using Core.PF;
using Core.Selector;
using Core.Signals;
using Core.UI.RecyclingListView;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CoreNonVr.FlashCards.Selector
{
    public class FlashCardsSelectorView : MonoBehaviour
    {
        public GameObject selectorRoot;
        public TMP_InputField searchField;
        public Button clearButton;
        
        [SerializeField] private RecyclingListView recyclingListView;

        private List<FlashCardsBundle> _activeBundles;

        [SerializeField] public List<Filter> filterDropdowns;

        private FlashCardsSelectorController _controller;

        [Inject] private PlayfabService _playfabService;
        [Inject] private FlashCardsRef _flashCardsRef;
        [Inject] private readonly Language _language;

        [Header("Preview pop-up")]
        public GameObject popUpRoot;
        public Button closePopUpButton;

        public TextMeshProUGUI bundleName;
        public ScenarioDescription bundleDescription;

        public Button launchButton;
        public Button statisticsButton;
        
        public RawImage preview;
        public Texture2D defaultPreview;
        
        [Header("Statistics pop-up")]
        public GameObject statisticsPopUpRoot;
        public Button statisticsClosePopUpButton;
        public GameObject syncPanel;
        public GameObject statisticsPanel;
        public TextMeshProUGUI titleTmp;
        public GameObject hintContainer;
        public TextMeshProUGUI hintTmp;
        public GameObject countersContainer;
        
        public Button newQuestionsHintButton;
        public TextMeshProUGUI newQuestionsCounterTmp;

        public Button repeatQuestionsHintButton;
        public TextMeshProUGUI repeatQuestionsCounterTmp;
        
        public Button removedQuestionsHintButton;
        public TextMeshProUGUI removedQuestionsCounterTmp;

        /// <summary>
        /// Guards the statistics load currently running. It is replaced each time the pop-up opens
        /// and cancelled through OnCloseStatistics.
        /// </summary>
        private CancellationTokenSource _statisticsCts;
        public event Action OnCloseStatistics;

        public void Init()
        {
            selectorRoot.SetActive(false);

            recyclingListView.ItemCallback = PopulateItem;

            _controller = GetComponent<FlashCardsSelectorController>();

            clearButton.onClick.AddListener(() => searchField.text = string.Empty);

            // Each hint button passes a title text id and a body text id to be looked up in
            // TextData.
            repeatQuestionsHintButton.onClick.AddListener(() => ShowHint(557, 576));
            removedQuestionsHintButton.onClick.AddListener(() => ShowHint(558, 577));
            newQuestionsHintButton.onClick.AddListener(() => ShowHint(559, 578));

            
            // Dropping earlier subscribers means a repeated Init leaves a single cancel handler,
            // but anything subscribed before Init is lost.
            OnCloseStatistics = null;
            OnCloseStatistics += () => _statisticsCts?.Cancel();
            statisticsClosePopUpButton.onClick.AddListener(OnStatisticsClosePopUpButton);
        }

        private void OnStatisticsClosePopUpButton()
        {
            // A visible hint is closed first. The statistics pop-up closes only when no hint was
            // showing.
            if (!HideHint())
            {
                OnCloseStatistics?.Invoke();
            }
        }
        
        private void ShowHint(int hintTitleId, int hintTextId)
        {
            titleTmp.text = TextData.Get(hintTitleId);
            hintTmp.text = TextData.Get(hintTextId);
            
            countersContainer.SetActive(false);
            hintContainer.SetActive(true);
        }

        private bool HideHint()
        {
            // Restores the statistics title and counters whether or not a hint was open. The
            // return value says whether one was, which the close button relies on.
            titleTmp.text = TextData.Get(569);
            
            countersContainer.SetActive(true);
            
            if (!hintContainer.activeInHierarchy)
            {
                return false;
            }

            hintContainer.SetActive(false);
            return true;
        }

        private void PopulateItem(RecyclingListViewItem item, int rowIndex)
        {
            if (item is not FlashCardsSelectorPreview flashCardsSelectorPreview)
            {
                return;
            }
            
            // Rows past the end of the bundle list, and any row before bundles are set, are left
            // unfilled.
            if (_activeBundles.IsNullOrEmpty() || _activeBundles.Count <= rowIndex)
            {
                return;
            }
            
            flashCardsSelectorPreview.ConfigureCell(_activeBundles[rowIndex], _controller.OpenPreviewPopup);
        }

        public void SetActivePanel(bool active)
        {
            selectorRoot.SetActive(active);
        }

        public void SetActiveBundles(List<FlashCardsBundle> bundles)
        {
            _activeBundles = bundles;
            StopCoroutine(UpdateValueCount());
            // UpdateValueCount applies the row count only once the list is active, so bundles set
            // while the panel is hidden appear when it opens.
            StartCoroutine(UpdateValueCount());
        }

        private IEnumerator UpdateValueCount()
        {
            yield return new WaitUntil(() => recyclingListView.isActiveAndEnabled);

            // Passing through zero before the new count means the row count changes even when the
            // new list has the same length as the old one.
            recyclingListView.RowCount = 0;
            recyclingListView.RowCount = _activeBundles.Count;
        }

        public void InitFilter(Filter.Type filterType, string filterTitle, List<string> vals)
        {
            // Changes the caller's list: index 0 becomes a title entry, so the real values start
            // at index 1.
            vals.Insert(0, $"{filterTitle} ({TextData.Get(120)})");
            
            // First throws if no dropdown has this filter type.
            var dropdown = filterDropdowns.First(f => f.type == filterType).dropdown;
            dropdown.options = vals.Select(text => new TMP_Dropdown.OptionData(text)).ToList();
            // The value is set silently and then the change is raised once by hand, so the
            // AddFilterListener handlers run even when the value was already 0.
            dropdown.SetValueWithoutNotify(0);
            dropdown.onValueChanged?.Invoke(0);
        }

        public void AddFilterListener(UnityEngine.Events.UnityAction call)
        {
            foreach (var f in filterDropdowns)
            {
                // Removing all listeners first makes each call replace, rather than add to, the
                // handler on every dropdown. The chosen index is ignored, and the selected text is
                // read through GetFilterOptionText.
                f.dropdown.onValueChanged.RemoveAllListeners();
                f.dropdown.onValueChanged.AddListener(_ => call?.Invoke());   
            }
        }

        public string GetFilterOptionText(Filter.Type filterType)
        {
            var f = filterDropdowns.FirstOrDefault(caseFilter => caseFilter.type == filterType)?.dropdown;
            // Returns null when no dropdown has this type. Otherwise it returns the selected
            // option's text, where index 0 is the title entry added by InitFilter.
            return f?.options[f.value]?.text;
        }

        public void SetPopUpInfo(FlashCardsBundle flashCardsBundle)
        {
            bundleName.text = flashCardsBundle.Name;
            bundleDescription.SetDescription(flashCardsBundle.Description, string.Empty);
        }

        public void SetActivePopUp(bool active)
        {
            popUpRoot.SetActive(active);
        }

        public async UniTaskVoid SetStatisticsPopUpInfo(FlashCardsBundle flashCardsBundle)
        {
            syncPanel.SetActive(true);
            statisticsPanel.SetActive(false);
            
            // Each open starts on the counters, not on a hint left from before.
            HideHint();
            
            try
            {
                // A load still running from an earlier open is cancelled before the new token is
                // made.
                _statisticsCts?.Cancel();
                _statisticsCts = new CancellationTokenSource();
                
                var localData = await FlashCardsSyncService.LoadData(
                    _playfabService,
                    _language.CurrentLanguage,
                    _flashCardsRef.InactiveFlashCardsQuestionIds,
                    _statisticsCts.Token);

                syncPanel.SetActive(false);
                statisticsPanel.SetActive(true);
                
                // Starts from the bundle's full question count. Questions that have repetition
                // data are subtracted below.
                var newQuestionsCount = flashCardsBundle.Questions.Count;
                // Keeps only the active repetitions whose question id belongs to this bundle.
                var bundleRepetitions = localData.ActiveRepetitions
                    .Where(r => flashCardsBundle.Questions.Select(q => q.Id).Contains(r.QuestionId))
                    .ToList();
                
                // A Flawless value below 3 counts as repeat and 3 or more as removed. For example,
                // 20 questions with 5 repetitions under 3 and 3 at 3 or more give 20 − 8 = 12 new,
                // 5 repeat and 3 removed.
                var repeatQuestionsCount = bundleRepetitions.Count(r => r.Flawless < 3);
                var removedQuestionsCount = bundleRepetitions.Count(r => r.Flawless >= 3);

                newQuestionsCount -= (repeatQuestionsCount + removedQuestionsCount);
                
                newQuestionsCounterTmp.text = newQuestionsCount.ToString();
                repeatQuestionsCounterTmp.text = repeatQuestionsCount.ToString();
                removedQuestionsCounterTmp.text = removedQuestionsCount.ToString();

            }
            catch (Exception e)
            {
                // Cancellation comes from closing the pop-up or opening statistics again. It
                // returns without a warning and leaves the sync panel showing.
                if (e is OperationCanceledException)
                {
                    return;
                }
                
                Debug.LogError($"[{nameof(FlashCardsSelectorView)}] Error loading statistics for bundle {flashCardsBundle.Name}: {e}");
                // This goes through OnStatisticsClosePopUpButton. With no hint open, it fires
                // OnCloseStatistics, so the pop-up's close handlers run before the warning is
                // dispatched.
                statisticsClosePopUpButton.onClick.Invoke();
                
                Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(356)));
            }
        }
        
        public void SetActiveStatisticsPopUp(bool active)
        {
            statisticsPopUpRoot.SetActive(active);
        }

        public void SetPreview(Texture2D texture)
        {
            preview.texture = texture;
        }
    }
}
