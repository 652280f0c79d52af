/*
 * Init fills one entry from the course data and the user's statistics, works out whether it is
 * passed and unlocked, and wires its button to Open. Passed state compares the best recorded score
 * with the score the entry requires, and a group recurses over its own entries. Unlocking reads
 * the previous selector's IsPassed, so entries must be initialised in order, each given the one
 * before it. Open either refills the same popup with a group's entries or dispatches a signal to
 * open another popup, whose close shows the details popup again.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Signals;
using Core.Statistics;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.ComplexCourses
{
    /// <summary>
    /// One entry of the course detail popup: a nested group, a case or a lesson. An entry opens
    /// only when the entry before it is passed (its best score reaches the required score), or in
    /// dev mode. A group opens in the same popup; a case or lesson opens its selector's popup.
    /// </summary>
    public class ComplexCourseItemSelector : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI scoreText;
        public Button button;
        public GameObject lockedIcon;
        public GameObject passedIcon;

        private CourseItem _item;
        private List<LessonSelectorData> _lessons;
        private List<ScenarioSelectorData> _scenarios;
        private ComplexCoursesSelectorView _view;
        private StatisticsManager _statisticsManager;
        private bool _unlocked;

        public bool IsPassed { get; private set; }

        public ComplexCourseItemSelector Init(CourseItem item, List<LessonSelectorData> lessons,
            List<ScenarioSelectorData> scenarios, ComplexCourseItemSelector previousItem, int courseItemIndex,
            ComplexCoursesSelectorView view, bool devMode, StatisticsManager statisticsManager)
        {
            _item = item;
            _lessons = lessons;
            _scenarios = scenarios;
            _view = view;
            _statisticsManager = statisticsManager;

            // Set here so the following entry's Init can read it through previousItem.
            IsPassed = IsItemPassed(item);
            // The first entry, with no previous one, is always open.
            _unlocked = devMode || previousItem == null || previousItem.IsPassed;

            // The index is zero-based and shown one-based, e.g. index 0 gives "1. Name".
            title.text = $"{courseItemIndex + 1}. {GetItemName(item)}";
            if (item is CourseContent content)
            {
                var best = GetBestScore(content);
                // Best score without decimals over the required score: best 87.6 with 80 required
                // shows "88/80"; no runs shows "-/80".
                scoreText.text = best.HasValue ? $"{best.Value:0}/{content.Score}" : $"-/{content.Score}";
            }
            else
            {
                scoreText.text = string.Empty;
            }

            lockedIcon.SetActive(!_unlocked);
            passedIcon.SetActive(IsPassed);
            button.interactable = _unlocked;
            // Clearing first keeps a re-initialised selector from stacking several Open handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Open);
            return this;
        }

        private void Open()
        {
            switch (_item)
            {
                case CourseGroup group:
                    // A group's entries replace the current popup content instead of opening a new
                    // popup.
                    _view.SetPopUpInfo(group, _lessons, _scenarios);
                    break;
                case CourseContentCase contentCase:
                    Signals.Get<OpenScenarioSelectorPopupExternalSignal>().Dispatch(
                        new OpenScenarioSelectorPopupExternalSignal.Config
                        {
                            CaseId = contentCase.Id.ToString(),
                            Mode = contentCase.CaseMode,
                            Score = contentCase.Score,
                            Interactable = _unlocked,
                            OnClose = ReturnToDetails
                        });
                    break;
                case CourseContentLesson lesson:
                    Signals.Get<OpenLibrarySelectorPopupExternalSignal>().Dispatch(
                        new OpenLibrarySelectorPopupExternalSignal.Config
                        {
                            LessonId = lesson.Id.ToString(),
                            Score = lesson.Score,
                            OnClose = ReturnToDetails
                        });
                    break;
            }
        }

        private static void ReturnToDetails()
        {
            // Called when the case or lesson popup closes, to bring the course details back.
            Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.ComplexCoursesDetails);
        }

        private string GetItemName(CourseItem item)
        {
            var id = item.Id.ToString();
            // A case or lesson is named by matching its id in the lists; when a list is null or
            // has no match, the id itself is shown.
            return item switch
            {
                CourseGroup group => group.Name,
                CourseContentCase => _scenarios?.FirstOrDefault(s => s.id == id)?.name ?? id,
                CourseContentLesson => _lessons?.FirstOrDefault(l => l.id == id)?.name ?? id,
                _ => id
            };
        }

        /// <summary>
        /// A group is passed when every entry in it is passed; a case counts only runs in its
        /// course mode.
        /// </summary>
        private bool IsItemPassed(CourseItem item)
        {
            if (item is CourseGroup group)
            {
                // An empty group has nothing unpassed, so All makes it passed.
                return group.Items.All(IsItemPassed);
            }

            // Every entry that is not a group must be CourseContent; the cast throws otherwise.
            var content = (CourseContent)item;
            var best = GetBestScore(content);
            // With 80 required, a best of 75 is not passed, 80 is; no runs at all is not passed.
            return best.HasValue && best.Value >= content.Score;
        }

        private double? GetBestScore(CourseContent content)
        {
            // Without a statistics manager or loaded data there is no score, shown as "-" and
            // counted as not passed.
            var data = _statisticsManager?.StatisticsData;
            if (data == null)
            {
                return null;
            }

            var id = content.Id.ToString();
            // Cases are looked up among scenario tasks, everything else among course tasks, both
            // by the id's string.
            IEnumerable<StatisticsData.Item> runs = content is CourseContentCase contentCase
                ? data.scenarios?.FirstOrDefault(t => t.id == id)?.items.Where(i => i.mode == contentCase.CaseMode)
                : data.courses?.FirstOrDefault(t => t.id == id)?.items;

            var scores = runs?.Select(i => i.score).ToList();
            // Null when the task is missing or has no matching runs; otherwise the highest score
            // of all runs.
            return scores == null || scores.Count == 0 ? null : scores.Max();
        }
    }
}
