/*
 * Fills a panel with the answer controls for one check-up and picks the layout from the check-up's
 * shape. One child gives single-answer buttons that select and then navigate back. Several
 * children give toggles. No children but contact points gives a description that is selected at
 * once. Outside deterministic mode, the options widen to every sibling stored in the database
 * through GetAllSiblings. Each option's media is loaded first through Media. Every selection
 * records the check-up and its parent in VisitedCheckUps before calling SelectCheckUp.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Books.V2;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Abcde.UniversalPanel
{
	public static class UniversalPanelBuilderForCheckUpContent
	{
		/// <summary>
		/// Children are checked before ContactPointNames, so a check-up with both uses an answer
		/// layout. A check-up with neither throws.
		/// </summary>
		public static async UniTask BuildCheckUpContent(this UniversalPanelViewController vc, CheckUpRef checkUp, CaseMode caseMode, string backNavigationRoute)
		{
			if (checkUp.Children.Count == 1)
			{
				await BuildSingleAnswerContent(vc, checkUp, backNavigationRoute, caseMode);
			}
			else if (checkUp.Children.Count > 1)
			{
				await BuildMultipleAnswerContent(vc, checkUp, caseMode);
			}
			else if (checkUp.ContactPointNames.Any())
			{
				await BuildNoAnswerContent(vc, checkUp);
			}
			else
			{
				throw new System.Exception("[ABCDE] Failed to build check up content: invalid checkup structure!");
			}
		}

		// This builder also supports distraction answers
		private static async UniTask BuildMultipleAnswerContent(this UniversalPanelViewController vc, CheckUpRef checkUp, CaseMode caseMode)
		{
			// Outside deterministic mode the children come from the database entry of their own
			// parent rather than the passed ref (which may be a flattened copy holding another
			// entry's children), so the distractor answers stored there are shown too.
			var includeDistractions = caseMode is not CaseMode.Deterministic;

			var children = includeDistractions ?
				GetAllSiblings(vc.DbRef, checkUp.Children.First().Id).ToList() :
				checkUp.Children;

			var toggleButtons = new List<ToggleTextButton>();
			// The toggle closures below capture this variable while it is still null. Once the
			// point-value button is assigned further down, clicking any answer toggle deactivates
			// it. In deterministic mode it stays null and the null-conditional call does nothing.
			ToggleTextButton defaultButton = null;

			foreach (var item in children)
			{
				// Awaited before the toggle is created, so the item's image is added to the
				// content ahead of its toggle.
				await Media(vc, item);
				var toggleButton = vc.InstantiateInContent(vc.toggleAnswerButtonPrefab);
				toggleButtons.Add(toggleButton);

				toggleButton.SetText(item.Name);
				toggleButton.AssignActions(
					() =>
					{
						// Marking the parent as well lets the group list tint that parent's button
						// as visited.
						vc.VisitedCheckUps.Add(checkUp.Id);
						checkUp.ParentId.IfSome(id => { vc.VisitedCheckUps.Add(id); });
						defaultButton?.Deactivate(false);

						vc.SelectCheckUp(item, DhType.MultipleAnswer);
					},
					() =>
					{
						vc.DeselectCheckUp(item, DhType.MultipleAnswer);
					});

				// Restores the toggle state for answers that the diagnostic data already holds, so
				// reopening the panel shows earlier choices.
				if (vc.ScenarioState.DiagnosticData.ContainsCheckup(item))
				{
					toggleButton.Activate();
				}
			}

			// Deterministic mode never offers the point-value option.
			if (!includeDistractions)
			{
				return;
			}

			// create "point value" option, that is "default" option that was in check up itself
			if (checkUp.ContactPointNames.Any())
			{
				// When Details is absent, the option's label is empty.
				var details = checkUp.Details.OrElse(string.Empty);
				details = vc.ScenarioState.FormatTags(details);

				defaultButton = vc.InstantiateInContent(vc.toggleAnswerButtonPrefab);
				defaultButton.GetComponentInChildren<TextMeshProUGUI>().text = details;
				defaultButton.AssignActions(
					() =>
					{
						vc.VisitedCheckUps.Add(checkUp.Id);
						checkUp.ParentId.IfSome(id => { vc.VisitedCheckUps.Add(id); });

						// Choosing the point value clears every answer toggle, and each answer
						// toggle clears the point value. The two kinds are therefore mutually
						// exclusive.
						foreach (var toggleButton in toggleButtons)
						{
							toggleButton.Deactivate(visualOnly: false);
						}

						vc.SelectCheckUp(checkUp, DhType.PointValue);
					},
					() =>
					{
						vc.DeselectCheckUp(checkUp, DhType.PointValue);
					});
				if (vc.ScenarioState.DiagnosticData.ContainsCheckup(checkUp))
				{
					defaultButton.Activate();
				}
			}
		}

		private static async UniTask BuildSingleAnswerContent(this UniversalPanelViewController vc, CheckUpRef checkUp,
			string backNavigationRoute, CaseMode caseMode)
		{
			// Only the first child is treated as the true option. The remaining options come from
			// its siblings in the database.
			var trueOption = checkUp.Children.First();

			await Media(vc, trueOption);

			var checkUpsRef = caseMode != CaseMode.Deterministic
				? GetAllSiblings(vc.DbRef, trueOption.Id)
				: new List<CheckUpRef> { trueOption };

			foreach (var option in checkUpsRef)
			{
				var toggleButton = vc.InstantiateInContent(vc.toggleAnswerButtonPrefab);
				toggleButton.SetText(option.Name);
				toggleButton.AssignAction(() =>
				{
					vc.VisitedCheckUps.Add(checkUp.Id);
					checkUp.ParentId.IfSome(id => { vc.VisitedCheckUps.Add(id); });

					// Every other option is deselected before the chosen one is selected, so at
					// most one single-answer selection remains. Navigation then leaves the panel.
					foreach (var cu in checkUpsRef)
					{
						if (cu != option)
						{
							vc.DeselectCheckUp(cu, DhType.SingleAnswer);
						}
					}

					vc.SelectCheckUp(option, DhType.SingleAnswer);

					vc.NavigateTo(backNavigationRoute);
				});

				if (vc.ScenarioState.DiagnosticData.ContainsCheckup(option))
				{
					toggleButton.Activate();
				}
			}
		}

		private static async UniTask BuildNoAnswerContent(this UniversalPanelViewController vc, CheckUpRef checkUp)
		{
			// A check-up reaching this branch must carry Details, otherwise building fails.
			if (!checkUp.Details.IsSome(out var details))
			{
				throw new System.Exception("No point description and no child selected");
			}

			await Media(vc, checkUp);

			var textTmp = vc.InstantiateInContent(vc.questionTitlePrefab);
			textTmp.text = vc.ScenarioState.FormatTags(details);
			// There is no button here: opening the panel itself counts as choosing the point
			// value.
			vc.VisitedCheckUps.Add(checkUp.Id);
			checkUp.ParentId.IfSome(id => { vc.VisitedCheckUps.Add(id); });
			vc.SelectCheckUp(checkUp, DhType.PointValue);
		}

		/// <summary>
		/// Looks the check-up up by id and returns its parent's children, which include the
		/// check-up itself. A check-up without a parent yields a list holding only itself.
		/// </summary>
		private static List<CheckUpRef> GetAllSiblings(DbRef dbRef, string checkUpId)
		{
			var checkUpsDict = dbRef.CheckUpsRef.CheckUpsById;
			var timedQuestion = checkUpsDict[checkUpId];

			return timedQuestion.ParentId.IsSome(out var parentId) ?
				checkUpsDict[parentId].Children :
				new List<CheckUpRef> { timedQuestion };
		}



		/// <summary>
		/// Does nothing when there is no media. A load failure is logged and skipped, so the panel
		/// still builds. The kind is chosen by a substring of the file name: audio is cast to
		/// AudioClip and played through a signal, and images become a RawImage. A name matching
		/// neither is ignored. For example, "scan.jpeg" contains none of the audio strings and
		/// matches "jpeg".
		/// </summary>
		private static async UniTask Media(UniversalPanelViewController vc, CheckUpRef checkUp)
		{
			if (!checkUp.MediaFile.IsSome(out var mediaFile))
			{
				return;
			}

			var getMediaFileResult = await vc.MediaWarmupService.Get(mediaFile);
			if (getMediaFileResult.IsErr(out var ex, out var mediaFileUnityObject))
			{
				Debug.LogError($"[{nameof(UniversalPanelBuilderForCheckUpContent)}] Failed to load media file: {ex}");
				return;
			}

			var mediaFileName = mediaFile.Name;
			if (mediaFileName.Contains("mp3") || mediaFileName.Contains("ogg") || mediaFileName.Contains("wav"))
			{
				var audioClip = (AudioClip)mediaFileUnityObject;
				Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayClipSignal>().Dispatch(audioClip);
			}
			else if (mediaFileName.Contains("jpg") || mediaFileName.Contains("jpeg") || mediaFileName.Contains("png"))
			{
				var mediaGo = new GameObject();
				vc.PlaceInContent(mediaGo);

				var image = mediaGo.AddComponent<RawImage>();
				var texture = (Texture2D)mediaFileUnityObject;
				image.texture = texture;

				// rough approx: width - 543, height - 788
				var ar = (float)texture.width / texture.height;
				var layout = mediaGo.AddComponent<LayoutElement>();
				// The height follows the aspect ratio at a fixed width of 543. For example, a
				// 1086×543 texture gives ar 2 and a height of 271.5.
				layout.preferredHeight = 543.0f / ar;
			}
		}
	}
}
