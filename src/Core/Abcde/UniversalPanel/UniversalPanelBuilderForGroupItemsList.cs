/*
 * Shows a group check-up's children as buttons, optionally ordered by an id list, and each button
 * passes its child to onCheckUpSelected. Children in the complaint tree are disabled once no
 * unanswered questions remain below them. Other children are disabled when locked. Visited
 * children are tinted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Books.V2;
using Core.Common;
using Core.UI;
using ModestTree;

namespace Core.Abcde.UniversalPanel
{
	public static class UniversalPanelBuilderForGroupItemsList
	{
		public static void BuildGroupItemsList(this UniversalPanelViewController vc, DiagnosticData diagnosticData,
			int rootGroupCheckupId, Opt<List<string>> itemsIdOrderOpt, Action<CheckUpRef> onCheckUpSelected, Action onPanelCloseExternal)
		{
			// The integer id is used as a string key. A missing group throws before the panel
			// opens.
			if (!diagnosticData.ScenarioRuntimeData.CheckUpsById.TryGetValue(rootGroupCheckupId.ToString(), out var rootGroupCheckup))
			{
				throw new Exception($"[ABCDE] Root group checkup with id {rootGroupCheckupId} not found!");
			}
			vc.ShowBegin(onPanelExternalClose: onPanelCloseExternal);

			var lockedCheckupIds = diagnosticData.LockedCheckupIds;

			if (!itemsIdOrderOpt.IsSome(out var itemIdOrder))
			{
				foreach (var checkup in rootGroupCheckup.Children)
				{
					vc.AddGroupItemButton(checkup, lockedCheckupIds, onCheckUpSelected);
				}
			}
			else
			{
				// Works on a copy so removals leave the check-up's own children untouched. Ordered
				// ids come first, then the leftovers in their original order. For example,
				// children [a,b,c] with order [c,a] give c, a, b. An unknown or repeated id throws
				// after earlier buttons are already added.
				var children = new List<CheckUpRef>(rootGroupCheckup.Children);

				foreach (var id in itemIdOrder)
				{
					var child = children.FirstOrDefault(i => i.Id == id);
					if (child != null)
					{
						vc.AddGroupItemButton(child, lockedCheckupIds, onCheckUpSelected);
						children.Remove(child);
					}
					else
					{
						throw new Exception($"Failed to build group items list: item with id {id} not found in status, but it present in check table (group id: {rootGroupCheckupId}).");
					}
				}

				foreach (var child in children)
				{
					vc.AddGroupItemButton(child, lockedCheckupIds, onCheckUpSelected);
				}
			}

			vc.ShowEnd();
		}

		public static void AddGroupItemButton(this UniversalPanelViewController vc, CheckUpRef targetCheckUp,
			List<string> lockedCheckupIds, Action<CheckUpRef> onCheckUpSelected)
		{
			TextButton button = vc.InstantiateInContent(vc.textButtonPrefab);
			// Complaint-tree items ignore lock status and depend only on unanswered questions
			// below them.
			if (targetCheckUp.IsDescendantOf(Status.ComplaintRootCheckUpId, vc.DbRef))
			{
				if (UniversalPanelBuilderForDialog.GetUnansweredQuestions(vc, targetCheckUp).IsEmpty())
				{
					button.btn.interactable = false;
				}
			}
			else if (lockedCheckupIds.Contains(targetCheckUp.Id))
			{
				button.btn.interactable = false;
			}

			button.tmp.text = targetCheckUp.Name;

			if (vc.VisitedCheckUps.Contains(targetCheckUp.Id))
			{
				button.btn.targetGraphic.color = Colors.Visited;
			}

			button.btn.onClick.AddListener(delegate
			{
				onCheckUpSelected?.Invoke(targetCheckUp);
			});
		}
	}
}
