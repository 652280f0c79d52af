/*
 * Shows the course group list in a recycling list and the details popup for a single group. The
 * controller on the same GameObject supplies the list through SetActiveCourses and the popup
 * content through SetPopUpInfo. Rows are filled on demand by PopulateItem, which gives each cell
 * the controller's OpenPopup. devMode, set by the controller, decides whether items with a future
 * available time are listed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using Core.UI.RecyclingListView;
using System.Collections;
using Core.Common;
using Core.Signals;
using Core.Statistics;
using System.Linq;
using Supyrb;
using Zenject;
using Core.Books.V2;

namespace CoreNonVr.ComplexCourses
{
    public class ComplexCoursesSelectorView : MonoBehaviour
    {
        public GameObject selectorRoot;
        public TMP_InputField searchField;
        public Button clearButton;

        [SerializeField]
        private RecyclingListView recyclingListView;

        /// <summary>
        /// The list last given by the controller; row indexes refer into it.
        /// </summary>
        private List<CourseGroup> _activeCourses;
        private ComplexCoursesSelectorController _controller;
        
        [Header("Pop-up")]
        public GameObject popUpRoot;
        public Button closePopUpButton;
        public TextMeshProUGUI itemSelectorTitle;
        public Transform itemSelectorContnetRoot;
        public ComplexCourseItemSelector itemSelectorSelectorPrefab;

        /// <summary>
        /// The group now shown in the popup; the close button steps back to its Parent.
        /// </summary>
        private CourseGroup _selectedGroup;
        public bool devMode;
        
        [Inject]
        private StatisticsManager _statisticsManager;
        
        private void Awake()
        {
            // Hidden until the main menu turns it on through SetActivePanel.
            selectorRoot.SetActive(false);
            recyclingListView.ItemCallback = PopulateItem;
            _controller = GetComponent<ComplexCoursesSelectorController>();
            
            clearButton.onClick.AddListener(() => 
            {
                searchField.text = string.Empty;
            });

            // Close works as "back": a nested group rebuilds the popup for its parent and stays
            // open. A top-level group clears the controller flag, so SetActivePanel will not show
            // the popup again, and removes the popup.
            closePopUpButton.onClick.AddListener(() =>
            {
                if (_selectedGroup.Parent.IsSome(out var parentGroup))
                {
                    SetPopUpInfo(parentGroup, _controller.DbRef.LessonSelectorDataList, _controller.DbRef.ScenarioSelectorDataList);
                
                    return;
                }
                
                _controller.detailsPopUpPresent = false;
                Signals.Get<MainMenuRemovePopupSignal>().Dispatch(MainMenuPopupId.ComplexCourseDetail);
            });
            
            searchField.onSelect.AddListener(_ =>
            {
                Signals.Get<KeyboardOpenSignal>().Dispatch(searchField.gameObject, KeyboardAnchorType.Left);
            });
        }

        /// <summary>
        /// Called by the recycling list for each visible row. Cells of another type are skipped, as
        /// are rows past the current list, e.g. rowIndex 5 when the list holds 5 groups.
        /// </summary>
        private void PopulateItem(RecyclingListViewItem item, int rowIndex)
        {
            var listViewItem = item as ComplexCoursesSelectorPreview;
            if (listViewItem == null)
            {
                return;
            }

            if (_activeCourses.IsNullOrEmpty() || _activeCourses.Count <= rowIndex)
            {
                return;
            }

            listViewItem.ConfigureCell(_activeCourses[rowIndex], _controller.OpenPopup);
        }

        public void SetActivePanel(bool active)
        {
            selectorRoot.SetActive(active);

            if (!active)
            {
                return;
            }

            // Statistics are refreshed every time the panel is shown.
            Signals.Get<UpdateStatisticsSignal>().Dispatch();
        }

        public void SetActiveCourses(List<CourseGroup> courses)
        {
            _activeCourses = courses;

            StopCoroutine(UpdateValueCount());
            StartCoroutine(UpdateValueCount());
        }

        /// <summary>
        /// Waits until the list view is active and enabled, since the panel may be hidden. RowCount
        /// goes to 0 before the real count, so even an equal count is set as a change from zero.
        /// </summary>
        private IEnumerator UpdateValueCount()
        {
            yield return new WaitUntil(() => recyclingListView.isActiveAndEnabled);
            recyclingListView.RowCount = 0;
            recyclingListView.RowCount = _activeCourses.Count;
        }

        public void SetActivePopUp(bool val)
        {
            popUpRoot.SetActive(val);
        }

        /// <summary>
        /// Rebuilds the popup from scratch: old children are destroyed, the title is set, and one
        /// selector is made for each item in order. Items whose available time is after now are
        /// skipped unless devMode is set. Each selector gets the previous one and its index in
        /// group.Items, which counts skipped items, e.g. with item 1 skipped, item 2 gets index 2
        /// and item 0's selector as previous.
        /// </summary>
        public void SetPopUpInfo(CourseGroup group, List<LessonSelectorData> lessons, List<ScenarioSelectorData> scenarios)
        {
            _selectedGroup = group;
            
            // Goes from the last child to the first so the indexes still to be read are not
            // affected as children are removed.
            for (var i = itemSelectorContnetRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(itemSelectorContnetRoot.GetChild(i).gameObject);
            }
            
            itemSelectorTitle.text = group.Name;

            ComplexCourseItemSelector previousItem = null;
            foreach ((var item, var courseItemIndex) in group.Items.Select((i, ii) => (i, ii)))
            {
                if (!devMode && item.AvailableTimeIsAfter(DateTime.UtcNow))
                {
                    continue;
                }

                previousItem = Instantiate(itemSelectorSelectorPrefab, itemSelectorContnetRoot).Init(item, lessons, scenarios, previousItem, courseItemIndex, this, devMode, _statisticsManager);
            }
        }
    }
}
