/*
 * Shows end-of-session statistics: the owner fills a Stats object and passes it to Show, which
 * writes the five counts and opens the panel. Each of the three hint buttons swaps the counters
 * for a title and text taken from TextData by id, and the close button or the next Show puts the
 * counters and the usual title back. New-session and end-session clicks go straight to the
 * callbacks given to Init.
 */
using System;
using Core.Books;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.FlashCards.Internal
{
    public class StatisticsView : MonoBehaviour
    {
        [SerializeField] private GameObject panelRoot = null;

        [SerializeField] private TextMeshProUGUI correctAnsweredQuestionsCountTmp = null;
        [SerializeField] private TextMeshProUGUI incorrectAnsweredQuestionsCountTmp = null;
        [SerializeField] private TextMeshProUGUI repeatQuestionsCountTmp = null;
        [SerializeField] private TextMeshProUGUI removedQuestionsCountTmp = null;
        [SerializeField] private TextMeshProUGUI newQuestionsCountTmp = null;
        
        [SerializeField] private Button repeatQuestionsHintButton = null;
        [SerializeField] private Button removedQuestionsHintButton = null;
        [SerializeField] private Button newQuestionsHintButton = null;
        
        [SerializeField] private TextMeshProUGUI totalStatisticsPanelTitleTmp = null;
        [SerializeField] private TextMeshProUGUI hintTextTmp = null;
        [SerializeField] private GameObject totalStatisticsCountersContainer = null;
        [SerializeField] private GameObject totalStatisticsHintContainer = null;
        [SerializeField] private Button closeHintButton = null;

        [SerializeField] private Button newSessionButton = null;
        [SerializeField] private Button endSessionButton = null;

        /// <summary>
        /// Plain counts for Show: the first two cover the finished session only, the other three
        /// cover the whole bundle.
        /// </summary>
        public class Stats
        {
            public int sessionCorrectAnswers = 0;
            public int sessionIncorrectAnswers = 0;
            public int totalBundleRepeatQuestions = 0;
            public int totalBundleRemovedQuestions = 0;
            public int totalBundleNewQuestions = 0;
        }

        /// <summary>
        /// Call once; each hint button passes a title id and a text id, and repeated calls would
        /// add the listeners again.
        /// </summary>
        public void Init(Action onNewSession, Action onEndSession)
        {
            repeatQuestionsHintButton.onClick.AddListener(() => ShowHint(557, 576));
            removedQuestionsHintButton.onClick.AddListener(() => ShowHint(558, 577));
            newQuestionsHintButton.onClick.AddListener(() => ShowHint(559, 578));
            closeHintButton.onClick.AddListener(HideHint);
            newSessionButton.onClick.AddListener(onNewSession.Invoke);
            endSessionButton.onClick.AddListener(onEndSession.Invoke);
        }

        public void Hide()
        {
            panelRoot.SetActive(false);
        }

        /// <summary>
        /// Always opens on the counters, since a hint left open from the last time is closed first.
        /// </summary>
        public void Show(Stats stats)
        {
            HideHint();

            correctAnsweredQuestionsCountTmp.text = stats.sessionCorrectAnswers.ToString();
            incorrectAnsweredQuestionsCountTmp.text = stats.sessionIncorrectAnswers.ToString();
            repeatQuestionsCountTmp.text = stats.totalBundleRepeatQuestions.ToString();
            removedQuestionsCountTmp.text = stats.totalBundleRemovedQuestions.ToString();
            newQuestionsCountTmp.text = stats.totalBundleNewQuestions.ToString();
            
            panelRoot.SetActive(true);
        }
        
        /// <summary>
        /// The hint replaces the panel title as well as the counters, so HideHint has to restore
        /// both.
        /// </summary>
        private void ShowHint(int hintTitleId, int hintTextId)
        {
            totalStatisticsPanelTitleTmp.SetText(TextData.Get(hintTitleId));
            hintTextTmp.SetText(TextData.Get(hintTextId));
            
            totalStatisticsCountersContainer.SetActive(false);
            totalStatisticsHintContainer.SetActive(true);
        }
        
        /// <summary>
        /// Puts back the default title from TextData and shows the counters instead of the hint.
        /// </summary>
        private void HideHint()
        {
            totalStatisticsPanelTitleTmp.SetText(TextData.Get(569));
            totalStatisticsHintContainer.SetActive(false);
            totalStatisticsCountersContainer.SetActive(true);
        }
    }
}
