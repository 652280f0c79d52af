/*
 * Fills the scenario selector's recycled list rows and sets how the mannequin toggle in its pop-up
 * is shown. Each row gets its scenario data, the shared database reference, the controller's
 * pop-up opener, the diagnoses-disabled flag and the statistics manager. Showing the panel
 * dispatches a statistics update signal, and the pop-up root is hidden once awake.
 */
using System;
using Core.Bluetooth.Common;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Prefetch;
using Core.Selector;
using Core.Signals;
using Core.Statistics;
using Core.UI;
using Core.UI.RecyclingListView;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Core.Common.Extensions;

namespace Core.ScenarioSelector
{
    public class ScenarioSelectorView
        : CaseSelectorView<ScenarioPreview.Factory, ScenarioPreview>
    {
        public Button[] launchButton;
        public Button clearButton;

        [Inject] private StatisticsManager _statisticsManager;
        [Inject] private DbRef _dbRef;

        protected override void PopulateItem(RecyclingListViewItem item, int rowIndex)
        {
            // The controller is cast to CaseDependentController, and the flag is read before the
            // item type check, so this runs for every populated row.
            var diagnosesDisabled = ((CaseDependentController)Controller).EnvironmentFilter.DiagnosesDisabled;
            if (item is not ScenarioPreview e) return;
            // Rows past the end of ActiveCases, or any row when IsCorrect fails, are left as they
            // were; with 3 active cases, row 3 is not configured.
            if (ActiveCases.IsCorrect() && ActiveCases.Count > rowIndex)
                e.ConfigureCell(
                    ActiveCases[rowIndex] as ScenarioSelectorData,
                    _dbRef,
                    Controller.OpenPopup,
                    diagnosesDisabled,
                    _statisticsManager
                );
        }

        protected override void PostAwake()
        {
            popUpRoot.SetActive(false);
        }

        [Header("Additional Pop-up controls")]
        public Toggle useMannequinToggle;

        protected override void PostSetActivePanel(bool val)
        {
            // Only showing the panel triggers the update; hiding it does nothing.
            if (!val) return;
            Supyrb.Signals.Get<UpdateStatisticsSignal>().Dispatch();
        }

        public void SetUseMannequinToggleVisibleStatus(MannequinToggleStatus status)
        {
            // Returns without change when no toggle is assigned, so callers need no checks of
            // their own.
            if (useMannequinToggle == null || useMannequinToggle.gameObject == null)
            {
                return;
            }

            switch (status)
            {
                case MannequinToggleStatus.Disabled:
                    useMannequinToggle.gameObject.SetActive(false);
                    break;
                case MannequinToggleStatus.EnabledToggle:
                    useMannequinToggle.gameObject.SetActive(true);
                    // Reactivates the child images, inactive ones included, and resets the toggle
                    // to off so it appears as a usable option.
                    useMannequinToggle.GetComponentsInChildren<Image>(true).ForEach(ic => ic.gameObject.SetActive(true));
                    useMannequinToggle.GetComponentInChildren<TMP_Text>(true).text = TextData.Get(484);
                    useMannequinToggle.isOn = false;
                    break;
                case MannequinToggleStatus.EnabledWarning:
                    useMannequinToggle.gameObject.SetActive(true);
                    // Hides the images so only the warning text shows; isOn is left as it was.
                    useMannequinToggle.GetComponentsInChildren<Image>(true).ForEach(ic => ic.gameObject.SetActive(false));
                    useMannequinToggle.GetComponentInChildren<TMP_Text>(true).text = TextData.Get(729);
                    break;
                default:
                    // Any value outside the three defined members throws.
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
