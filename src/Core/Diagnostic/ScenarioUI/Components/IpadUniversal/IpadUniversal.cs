using System.Collections.Generic;
using System.Linq;
using Core.Diagnostic.ScenarioUI.Components.General;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.IpadUniversal
{
    /// <summary>
    /// The patient's case history on the tablet: the stages write titles, lines and buttons into
    /// it, each under a section key; a section's new entries go after its earlier ones, so the
    /// history stays grouped whatever the order the user works in.
    /// </summary>
    public class IpadUniversal : MonoBehaviour
    {
        [SerializeField] private GameObject _window;
        [SerializeField] private Transform _root;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private PanelText _titlePrefab;
        [SerializeField] private PanelText _textPrefab;
        [SerializeField] private ButtonUI2022 _buttonTextPrefab;

        public Button closeButton;

        private readonly List<(string section, GameObject element)> _elements = new();
        private readonly Dictionary<string, PanelText> _labelsById = new();

        public bool IsVisible { get; private set; }

        private Transform Root => _root != null ? _root : transform;

        public void SetVisible(bool visible)
        {
            IsVisible = visible;
            (_window != null ? _window : gameObject).SetActive(visible);
        }

        public void SetTitle(string title)
        {
            if (_title != null)
            {
                _title.text = title;
            }
        }

        /// <summary>
        /// Removes everything written into the history (a new scenario starts).
        /// </summary>
        public void Reset()
        {
            foreach (var (_, element) in _elements)
            {
                if (element != null)
                {
                    Destroy(element);
                }
            }

            _elements.Clear();
            _labelsById.Clear();
        }

        public GameObject GenerateTitle(string text, string section)
        {
            var title = Instantiate(_titlePrefab, Root);
            title.SetText(text, true);
            return Place(title.gameObject, section, $"title: {text}");
        }

        public GameObject GenerateText(string text, string section, bool isBold = true)
        {
            var line = Instantiate(_textPrefab, Root);
            line.SetText(text, isBold);
            return Place(line.gameObject, section, $"text: {text}");
        }

        /// <summary>
        /// Writes the line with the id, or rewrites it when it is already there; returns the new
        /// element, or null when an existing one was updated.
        /// </summary>
        public GameObject GenerateOrUpdateText(string text, string section, string labelId)
        {
            if (_labelsById.TryGetValue(labelId, out var existing) && existing != null)
            {
                existing.SetText(text, false);
                return null;
            }

            var element = GenerateText(text, section, false);
            _labelsById[labelId] = element.GetComponent<PanelText>();
            return element;
        }

        /// <summary>
        /// A line that can be pressed (it opens the result it names); the ButtonUI2022 is among
        /// the returned object's components.
        /// </summary>
        public GameObject GenerateButtonText(string text, string section)
        {
            var button = Instantiate(_buttonTextPrefab, Root);
            button.SetTitle(text);
            return Place(button.gameObject, section, $"button: {text}");
        }

        /// <summary>
        /// Scrolls the history so that the element is in view.
        /// </summary>
        public void ScrollTo(GameObject element)
        {
            if (_scrollRect == null || element == null)
            {
                return;
            }

            var count = Root.childCount;
            if (count <= 1)
            {
                _scrollRect.verticalNormalizedPosition = 1f;
                return;
            }

            var index = element.transform.GetSiblingIndex();
            _scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01((float)index / (count - 1));
        }

        private GameObject Place(GameObject element, string section, string elementName)
        {
            element.name = elementName;
            element.SetActive(true);
            _elements.RemoveAll(e => e.element == null);

            var lastOfSection = _elements.LastOrDefault(e => e.section == section).element;
            if (lastOfSection != null && lastOfSection.transform.parent == element.transform.parent)
            {
                element.transform.SetSiblingIndex(lastOfSection.transform.GetSiblingIndex() + 1);
                var position = _elements.FindLastIndex(e => e.section == section);
                _elements.Insert(position + 1, (section, element));
            }
            else
            {
                element.transform.SetAsLastSibling();
                _elements.Add((section, element));
            }

            return element;
        }
    }
}
