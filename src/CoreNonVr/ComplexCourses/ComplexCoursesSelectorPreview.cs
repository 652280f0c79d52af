/*
 * Acts as one recycled row of the course list: it shows a group's name and, on click, passes the
 * group it was last configured with to the stored callback.
 */
using UnityEngine;
using Core.UI.RecyclingListView;
using UnityEngine.UI;
using System;
using Core.Books.V2;
using TMPro;

namespace CoreNonVr.ComplexCourses
{
    public class ComplexCoursesSelectorPreview : RecyclingListViewItem
    {
        public TextMeshProUGUI courseName;
        public Button button;
        public Image background;
        private CourseGroup _course;
        
        private Action<CourseGroup> _openPopupAction;

        private void Awake()
        {
            button.onClick.AddListener(ButtonListener);
        }

        /// <summary>
        /// Called every time the cell is reused, so the stored group and callback always match the
        /// current row. The background keeps its RGB with alpha set to 0.25, and the text is forced
        /// to black.
        /// </summary>
        public void ConfigureCell(CourseGroup course, Action<CourseGroup> openPopupAction)
        {
            _openPopupAction = openPopupAction;
            _course = course;
            courseName.text = course.Name;
            var bgColor = background.color;
            bgColor.a = .25f;
            background.color = bgColor;
            courseName.color = Color.black;
        }

        private void ButtonListener()
        {
            _openPopupAction?.Invoke(_course);
        }
    }
}
