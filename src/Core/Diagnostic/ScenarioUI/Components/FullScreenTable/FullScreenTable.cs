/*
 * Builds a scrollable full-screen table from row prefabs. Each Generate method adds a title row, a
 * four-column row or a separator line under the content object and tags it with a group id. Show
 * turns on only the rows of one group, scrolls to the top and opens the window. Reset destroys
 * every generated row. The close button hides the window and then calls CloseAction. The next and
 * previous buttons forward to whatever actions are assigned, and they can be locked or hidden.
 */
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Skin;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.FullScreenTable
{
    public class FullScreenTable : MonoBehaviour
    {
        [SerializeField]
        private GameObject _window;

        [SerializeField]
        private GameObject _rowTitle;

        [SerializeField]
        private GameObject _rowFourText;

        [SerializeField]
        private GameObject _rowBlackLine;

        [SerializeField]
        private GameObject _content;

        [SerializeField]
        private Button _btnClose;

        [SerializeField]
        private Button _btnNext;

        [SerializeField]
        private Button _btnPrev;

        [SerializeField]
        private ScrollRect _scrollRect;

        /// <summary>
        /// Every generated row, paired with its group id, in creation order; many rows can share
        /// one id. Show and Reset both walk this list.
        /// </summary>
        private readonly List<(string idGroup, GameObject)> _uiElements = new List<(string, GameObject)>();
        private int _checkBoxGroupIdGenerator;

        public Action CloseAction { get; set; }

        /// <summary>
        /// The button listeners read NextAction and PrevAction at click time, so those actions can
        /// be assigned or replaced after Awake.
        /// </summary>
        private void Awake()
        {
            _btnClose.onClick.AddListener(Hide);
            _btnNext.onClick.AddListener(() => NextAction?.Invoke());
            _btnPrev.onClick.AddListener(() => PrevAction?.Invoke());
        }

        public Action NextAction { get; set; }
        public Action PrevAction { get; set; }

        public void GenerateTitleRow(string text, string idGroup)
        {
            GameObject newRow = Instantiate(_rowTitle, new Vector3(0, 0, 0), Quaternion.identity);
            newRow.GetComponentInChildren<PanelText>()
                .SetText(text, isBold: true);
            // Passing false keeps the prefab's local transform under the content object, so the
            // row is not shifted to preserve its world position.
            newRow.transform.SetParent(_content.transform, false);
            // Appends the text to the clone's name, for example "TitleRow(Clone): Total" for the
            // text "Total".
            newRow.name = $"{newRow.name}: {text}";
            _uiElements.Add((idGroup, newRow));
        }
        
        public void GenerateRow(string text1, string text2, string text3, string text4, bool isBold, string idGroup)
        {
            GameObject newRow = Instantiate(_rowFourText, new Vector3(0, 0, 0), Quaternion.identity);
            newRow.GetComponentInChildren<RowFourText>()
                .SetText(text1, text2, text3, text4, isBold);
            newRow.transform.SetParent(_content.transform, false);
            newRow.name = $"{newRow.name}: {text1}";
            _uiElements.Add((idGroup, newRow));
        }
        
        public void GenerateBlackLine(string idGroup)
        {
            var newRow = Instantiate(_rowBlackLine, new Vector3(0, 0, 0), Quaternion.identity);
            newRow.transform.SetParent(_content.transform, false);
            _uiElements.Add((idGroup, newRow));
        }
        
        /// <summary>
        /// Rows in other groups are deactivated rather than destroyed, so switching groups is
        /// cheap. An id with no rows hides every row but still opens the window.
        /// </summary>
        public void Show(string idGroup)
        {
            foreach (var data in _uiElements.ToArray())
            {
                var id_Group = data.Item1;
                data.Item2.SetActive(id_Group == idGroup);
            }

            // 1 is the top of a vertical ScrollRect, so each Show starts from the first row.
            _scrollRect.verticalNormalizedPosition = 1f;
            _window.SetActive(true);
        }

        private void Hide()
        {
            _window.SetActive(false);
            CloseAction?.Invoke();
        }
        
        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame. Clearing the list afterwards means
        /// Show no longer touches the destroyed rows.
        /// </summary>
        public void Reset()
        {
            foreach (var row in _uiElements.ToArray())
            {
                Destroy(row.Item2);
            }

            _uiElements.Clear();
        }
        
        public void SetButtonsLock(bool lockPrev, bool lockNext)
        {
            Lock(_btnPrev, lockPrev);
            Lock(_btnNext, lockNext);
        }
        
        /// <summary>
        /// The target graphic is cast to Image. A locked button gets a fixed color and stops
        /// responding, and an unlocked one gets its color from ColorManager.
        /// </summary>
        private static void Lock(Selectable button, bool lockStatus)
        {
            (button.targetGraphic as Image).color = lockStatus ? new Color(0.7333f, 0.7333f, 0.7333f, 1f) : ColorManager.GetNewColor(new UnityEngine.Color(0.6352941f, 0f, 0.8235294f, 0.6705883f));
            button.interactable = !lockStatus;
        }
        
        /// <summary>
        /// Visibility is separate from the lock state, so a hidden button keeps its lock settings
        /// when it is shown again.
        /// </summary>
        public void SetVisiblePrevNextButtons(bool visible)
        {
            _btnPrev.gameObject.SetActive(visible);
            _btnNext.gameObject.SetActive(visible);
        }
    }
}
