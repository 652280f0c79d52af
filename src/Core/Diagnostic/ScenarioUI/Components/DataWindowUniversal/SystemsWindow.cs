/*
 * Shows a window of system buttons built from a prefab under a root object, each with an icon
 * chosen by numeric system index. Showing or hiding the window also hides the left panel buttons
 * and retitles the close button. Hiding deactivates every button under the root. The close button
 * first awaits closing the last opened examination, then hides the window.
 */
using Core.Books;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Cysharp.Threading.Tasks;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal
{
    public class SystemsWindow : Core.Diagnostic.InteractableAssets.ControllerDependent
    {
        [SerializeField] private PanelButton systemButtonPrefab;
        [SerializeField] private GameObject _root;
        [SerializeField] private GameObject _window;
        [SerializeField] private Button closeButton;
        /// <summary>
        /// Icon table keyed by SystemIndex, read only by GenerateSystemButton.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<ResearchSystem> reseachSystems;

        [System.Serializable]
        private struct ResearchSystem
        {
            public int SystemIndex;
            public Sprite SystemIcon;
        }

        private void Start()
        {
            closeButton.onClick.AddListener(() =>
            {
                CloseCurrentExamination().Forget();
            });
            SetVisibility(false);
        }

        private async Cysharp.Threading.Tasks.UniTask CloseCurrentExamination()
        {
            await DiagnosticController.DeactivateLastOpenedExamination();
            SetVisibility(false);
        }

        public void SetVisibility(bool val)
        {
            // The left panel buttons are hidden whether the window is being shown or hidden.
            DiagnosticController.GetPanelButtons_Left().SetVisibility(false);

            var title = TextData.Get(219);
            SetTitleCloseButton(title);
            _window.SetActive(val);
            if (val == false)
            {
                DeactivateAllElementsInRoot();
            }
        }

        public PanelButton GenerateSystemButton(string systemID)
        {
            // The ID must be an integer string or int.Parse throws; for example, "3" selects the
            // entry with SystemIndex 3.
            var systemIndex = int.Parse(systemID);

            PanelButton Button = Instantiate(systemButtonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            // worldPositionStays false keeps the prefab's local layout under the root instead of
            // its world placement.
            Button.transform.SetParent(_root.transform, false);
            Button.name = systemID;

            // FirstOrDefault on a struct list yields a default struct when no index matches, so
            // the icon is then null rather than an exception.
            Button.SetIcon(reseachSystems.FirstOrDefault(x => x.SystemIndex == systemIndex).SystemIcon);
            Button.CurrentSystemID = systemID;

            return Button;
        }

        private void SetTitleCloseButton(string text)
        {
            closeButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }

        public void DeactivateAllElementsInRoot()
        {
            // Enumerating a Transform yields its direct children as object, hence the cast.
            // Buttons are deactivated, not destroyed, so they stay under the root.
            foreach (var child in _root.transform)
            {
                ((Transform)child).gameObject.SetActive(false);
            }
        }
    }
}
