using UnityEngine;

namespace Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons
{
    /// <summary>
    /// A side panel that the scenario stages fill with their buttons.
    /// </summary>
    public class PanelButtons : MonoBehaviour
    {
        [SerializeField] private PanelButton _buttonPrefab;
        [SerializeField] private Transform _root;
        [SerializeField] private GameObject _panel;

        public bool IsVisible { get; private set; }

        /// <summary>
        /// Adds a button with the text to the panel; the caller owns (and destroys) it.
        /// </summary>
        public PanelButton GenerateButton(string text)
        {
            var parent = _root != null ? _root : transform;
            var button = Instantiate(_buttonPrefab, parent);
            button.name = text;
            button.SetText(text);
            button.gameObject.SetActive(true);
            return button;
        }

        public void SetVisibility(bool visible)
        {
            IsVisible = visible;
            var panel = _panel != null ? _panel : gameObject;
            panel.SetActive(visible);
        }
    }
}
