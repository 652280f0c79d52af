/*
 * Draggable panel listing text entries under content. Each added entry waits two frames, rebuilds
 * the layout, then waits two more frames and scrolls to the bottom. Dragging the title bar moves
 * the panel by the pointer delta. Subclasses keep group entries in MovingGroups, which Clear
 * empties along with the children.
 */
using System;
using System.Collections.Generic;
using Core.UI.DiseaseHistoryTablet.MovingGroup;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI.DiseaseHistoryTablet
{
	public class DiseaseHistoryPanelViewController : MonoBehaviour
	{
		[SerializeField] protected RectTransform panelRoot;
		[SerializeField] protected Transform content;
		[SerializeField] private TextMeshProUGUI diseaseHistoryEntryPrefab;
		[SerializeField] private Button closeButton;
		[SerializeField] protected TabletTitleBar tabletTitleBar;
		[SerializeField] private ScrollRect contentScrollRect;
		[SerializeField] private DiseaseHistoryMovingGroupEntry movingGroupEntryPrefab;
		
		protected readonly Dictionary<string, DiseaseHistoryMovingGroupEntry> MovingGroups = new ();

		public event Action<bool> OnChangeVisibility;

		protected void Awake()
		{
			closeButton.onClick.AddListener(() =>
			{
				ToggleVisibility(false);
			});

			tabletTitleBar.OnDragEvent += data =>
			{
				panelRoot.anchoredPosition += data.delta;
			};
		}

		private void OnDestroy()
		{
			// Drops every drag subscriber at once, including the one added in Awake.
			tabletTitleBar?.ClearOnDrag();
		}

		public void AddContent(string text)
		{
			var item = Instantiate(diseaseHistoryEntryPrefab, content, false);
			item.text = text;
			Rebuild().Forget();
		}

		private async UniTask ScrollWithDelay()
		{
			await UniTask.DelayFrame(2, PlayerLoopTiming.Update);
			// A value of 0 is the bottom of the scroll area.
			contentScrollRect.verticalNormalizedPosition = 0f;
		}

		public async UniTaskVoid Rebuild()
		{
			await UniTask.DelayFrame(2, PlayerLoopTiming.Update);
			LayoutRebuilder.ForceRebuildLayoutImmediate(content as RectTransform);
			await ScrollWithDelay();
		}

		public void ToggleVisibility(bool visible)
		{
			panelRoot.gameObject.SetActive(visible);
			OnChangeVisibility?.Invoke(visible);
		}

		public void Clear()
		{
			// Unity defers Destroy until the end of the frame, so children still count until then.
			for (var i = content.childCount - 1; i >= 0; i--)
				Destroy(content.GetChild(i).gameObject);
			
			MovingGroups.Clear();
		}

		/// <summary>
		/// The entry is not added to MovingGroups, so callers register it there.
		/// </summary>
		protected DiseaseHistoryMovingGroupEntry AddMovingGroupEntry()
		{
			return Instantiate(movingGroupEntryPrefab, content, false);
		}
	}
}
