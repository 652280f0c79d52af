/*
 * Library screen view that starts with its selector root hidden and closes the popup whenever the
 * panel is toggled. It fills each recycled row from ActiveCases and wires the row's click to the
 * controller's OpenPopup. The launch and clear buttons are public so that
 * LibrarySelectorController can attach their listeners.
 */
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Selector;
using Core.Signals;
using Core.Statistics;
using Core.UI.RecyclingListView;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Button = UnityEngine.UI.Button;
using Toggle = UnityEngine.UI.Toggle;

namespace CoreNonVr.RensaVo
{
	public class LibrarySelectorView : CaseSelectorView<DCourseLibraryPreview.Factory, DCourseLibraryPreview>
	{
		public Button launchButton;
		public Button clearButton;

        [Inject] private readonly StatisticsManager _statisticsManager;

		protected override void PostAwake()
		{
			selectorRoot.SetActive(false);
		}

		protected override void PostSetActivePanel(bool val) { popUpRoot.SetActive(false); }

		protected override void PopulateItem(RecyclingListViewItem item, int rowIndex)
		{
			var cell = item as DCourseLibraryPreview;
			if (cell == null)
				return;
			// Rows beyond ActiveCases, or rows shown while the list is empty, are left
			// unconfigured.
			if (ActiveCases.IsNullOrEmpty() || ActiveCases.Count <= rowIndex)
				return;

			cell.ConfigureCell(ActiveCases[rowIndex] as LessonSelectorData, Controller.OpenPopup, _statisticsManager);
		} 
    }

	public class RecyclingListViewDiCourseLibraryPreview : RecyclingListViewDi<DCourseLibraryPreview.Factory, DCourseLibraryPreview>
	{
	}
}
