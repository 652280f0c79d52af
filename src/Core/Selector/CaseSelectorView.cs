/*
 * Drives a case selection screen: a recycling list whose rows subclasses fill through
 * PopulateItem, a set of typed filter dropdowns, and a pop-up with a preview, title and
 * description. Init has to run first, since it hides the panel, hooks the row callback and fetches
 * the controller from the same GameObject before handing over to PostAwake. SetActiveCases stores
 * the case list, which a coroutine later turns into the list's row count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.UI.RecyclingListView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Selector
{
    public abstract class CaseSelectorView<T0, T1> : MonoBehaviour
        where T0 : PlaceholderFactory<T1>
        where T1 : RecyclingListViewItem
    {
        public GameObject selectorRoot;

        public TMP_InputField searchField;

        [UnityEngine.SerializeField]
        public List<Filter> filterDropdowns;

        [UnityEngine.SerializeField]
        protected RecyclingListViewDi<T0, T1> recyclingListView;

        protected List<Case> ActiveCases;

        [Header("Pop-up")]
        public GameObject popUpRoot;

        public Button closePopUpButton;

        public RawImage preview;

        public TextMeshProUGUI caseName;

        public ScenarioDescription caseDescription;

        protected CaseSelectorController<T0, T1> Controller;

        public void Init()
        {
            selectorRoot.SetActive(false);
            recyclingListView.ItemCallback = PopulateItem;
            Controller = GetComponent<CaseSelectorController<T0, T1>>();
            PostAwake();
        }
        
        protected abstract void PostAwake();
        protected abstract void PopulateItem(RecyclingListViewItem item, int rowIndex);

        public void SetActivePanel(bool val)
        {
            selectorRoot.SetActive(val);
            PostSetActivePanel(val);
        }
        
        protected abstract void PostSetActivePanel(bool val);

        public void SetActiveCases(List<Case> cases)
        {
            ActiveCases = cases;
            StopCoroutine(UpdateValueCount());
            StartCoroutine(UpdateValueCount());
        }

        private IEnumerator UpdateValueCount()
        {
            // Checked each frame, so the row update waits while the list view is inactive, and
            // ActiveCases is read only afterwards, so the latest list is used.
            yield return new WaitUntil(() =>
                recyclingListView.isActiveAndEnabled);

            // Zero is set before the real count so the list passes through an empty state even
            // when the new count equals the old one.
            recyclingListView.RowCount = 0;
            recyclingListView.RowCount = ActiveCases.Count;
        }

        public void AddFilterListener(UnityEngine.Events.UnityAction call)
        {
            foreach (var filter in filterDropdowns)
            {
                // Clearing first means a repeated call replaces the earlier callback instead of
                // stacking it; the chosen index is dropped and only call is invoked.
                filter.dropdown.onValueChanged.RemoveAllListeners();
                filter.dropdown.onValueChanged.AddListener((_) => call?.Invoke());
            }
        }

        public void InitFilter(Filter.Type filterType, string filterTitle, List<string> vals)
        {
            // Mutates the caller's list: an entry made of the title plus the localized all text
            // goes to index 0, so ["A","B"] becomes three options, and option 0 stands for no
            // filtering.
            vals.Insert(0, $"{filterTitle} ({TextData.Get(TextData.Key.Selector_FilterAll)})");

            // First throws if no dropdown has this filterType.
            var dropdown = filterDropdowns.First((f) => f.type == filterType).dropdown;
            dropdown.options = vals.Select(text => new TMP_Dropdown.OptionData(text)).ToList();
            // Setting the value silently and then invoking by hand makes listeners run once, even
            // when the value was already 0.
            dropdown.SetValueWithoutNotify(0);
            dropdown.onValueChanged?.Invoke(0);
        }

        public string GetFilterOptionText(Filter.Type filterType)
        {
            // Yields null when no dropdown has this type.
            var dropdown = filterDropdowns.FirstOrDefault((caseFilter) => caseFilter.type == filterType)?.dropdown;
            return dropdown?.options[dropdown.value]?.text;
        }

        public void SetActivePopUp(bool val)
        {
            popUpRoot.SetActive(val);
            if (val)
            {
                // Started without awaiting, so the pop-up shows at once and the order fix runs
                // later.
                caseDescription.UpdateLtrOrderInRtl().Forget();
            }
        }

        public void SetPopUpInfo(string title, string description, string patientInfo = "")
        {
            caseName.text = title;
            caseDescription.SetDescription(description, patientInfo);
        }

        public void SetPreview(Texture2D texture)
        {
            preview.texture = texture;
        }
    }
}
