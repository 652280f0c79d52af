/*
 * Builds the panel content for one physical-exam point and picks a layout from the shape of the
 * checkup tree. The public entry first walks up the parent chain to the exam root checkup.
 * Palpation and percussion roots get a title plus an immediate selection. A status checkup with
 * one child gets an async layout that shows media and then answer buttons. A checkup with contact
 * points but no children gets a description-only layout. Most layouts record the checkup and its
 * parent in VisitedCheckUps while they build; the answer-button layout records them only when a
 * button is clicked. Any structure that fits no case throws.
 */
using System;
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
    public static class UniversalPanelBuilderForPhysicalPointContent
    {
        /// <summary>
        /// statusCheckUp may be null, and then only fullCheckUp describes the point. The palpation
        /// and percussion roots are tested before that null check, so they accept a null status
        /// too.
        /// </summary>
        public static void BuildPhysicalPointContent(
            this UniversalPanelViewController vc,
            CheckUpRef fullCheckUp,
            CheckUpRef statusCheckUp,
            CaseMode caseMode,
            string backNavigationRoute)
        {
            // Resolves the exam root first, because the root, and not the point itself, decides
            // which layout is used.
            var rootCheckUp = vc.GetPhysicalExamRootCheckUp(fullCheckUp);

            if (rootCheckUp.Id is Status.LungPercussionCheckUpRootId or Status.PulsePalpationCheckUpRootId or Status.MusclePalpationCheckUpRootId or Status.BellyPalpationCheckUpRootId)
            {
                BuildPalpationPercussionContent(vc, fullCheckUp, statusCheckUp);
                return;
            }

            // Without a status checkup the point can still be shown, but only when it has contact
            // point names. It is marked visited along with its parent and is displayed from its
            // own Details.
            if (statusCheckUp == null)
            {
                if (fullCheckUp.ContactPointNames.Any())
                {
                    vc.VisitedCheckUps.Add(fullCheckUp.Id);
                    fullCheckUp.ParentId.IfSome(id => vc.VisitedCheckUps.Add(id));
                    BuildNoAnswerContent(vc, fullCheckUp);
                    return;
                }

                throw new Exception($"[{"ABCDE"}] Failed to build physical point content: invalid checkup structure! Distractor does not have pointId [checkup id: {fullCheckUp.Id}]");
            }

            // BuildSingleAnswerContent is async and fire-and-forget, so this method returns before
            // the media and buttons exist.
            if (statusCheckUp.Children.Count == 1)
            {
                BuildSingleAnswerContent(vc, statusCheckUp, backNavigationRoute, caseMode).Forget();
            }
            else if (statusCheckUp.Children.Count == 0 && statusCheckUp.ContactPointNames.Any())         
            {
                vc.VisitedCheckUps.Add(fullCheckUp.Id);
                fullCheckUp.ParentId.IfSome(id => vc.VisitedCheckUps.Add(id));
                BuildNoAnswerContent(vc, statusCheckUp);
            }
            else
            {
                throw new Exception($"[{"ABCDE"}] Failed to build physical point content: invalid checkup structure! [children count: {fullCheckUp.Children.Count}]");
            }
        }

        /// <summary>
        /// The loop stops only on an id in PhysicalExamRootIds. So the checkup must be a root
        /// itself or have a root somewhere among its ancestors; each step unwraps ParentId.
        /// </summary>
        private static CheckUpRef GetPhysicalExamRootCheckUp(this UniversalPanelViewController vc, CheckUpRef checkUp)
        {
            while (Status.PhysicalExamRootIds.Contains(checkUp.Id) == false)
            {
                checkUp = vc.DbRef.CheckUpsRef.CheckUpsById[checkUp.ParentId.Unwrap()];
            }

            return checkUp;
        }

        private static void BuildPalpationPercussionContent(
            this UniversalPanelViewController vc,
            CheckUpRef fullCheckUp,
            CheckUpRef statusCheckUp)
        {
            // When statusCheckUp is null, fullCheckUp is used in its place.
            // BuildSingleAnswerContent relies on this by passing the status checkup as the first
            // argument and null as the second.
            var checkUp = statusCheckUp ?? fullCheckUp;

            vc.VisitedCheckUps.Add(checkUp.Id);
            checkUp.ParentId.IfSome(id => vc.VisitedCheckUps.Add(id));

            // Children take priority. The first child is treated as the true option, and its name
            // becomes the title. It is selected as SingleAnswer, and contact points are ignored.
            if (checkUp.Children.IsNullOrEmpty() == false)
            {
                var trueOption = checkUp.Children.First();

                var questionTitle = vc.InstantiateInContent(vc.questionTitlePrefab);
                questionTitle.text = vc.ScenarioState.FormatTags(trueOption.Name);
                vc.SelectCheckUp(trueOption, DhType.SingleAnswer);
                
                return;
            }

            // A leaf checkup shows its Details as the title, or an empty title when Details is
            // absent. It is selected as a PointValue.
            if (checkUp.ContactPointNames.Any())
            {
                var questionTitle = vc.InstantiateInContent(vc.questionTitlePrefab);
                questionTitle.text = vc.ScenarioState.FormatTags(checkUp.Details.OrElse(string.Empty));

                vc.SelectCheckUp(checkUp, DhType.PointValue);

                return;
            }

            throw new Exception($"[ABCDE] Failed to build palpation/percussion content: invalid checkup structure! [checkup id: {checkUp.Id}]");
        }

        private static void BuildNoAnswerContent(
            this UniversalPanelViewController vc,
            CheckUpRef fullCheckUp)
        {
            // Details is required here, unlike the palpation layout, which falls back to an empty
            // title.
            if (fullCheckUp.Details.IsSome(out var details))
            {
                var questionTitle = vc.InstantiateInContent(vc.questionTitlePrefab);
                questionTitle.text = vc.ScenarioState.FormatTags(details);
                
                vc.SelectCheckUp(fullCheckUp, DhType.PointValue);
            }
            else
            {
                throw new Exception("No point description and no child selected");
            }
        }

        /// <summary>
        /// Media is awaited before any button is created. If the true option has no media, or the
        /// media fails to load, the checkup is shown with the palpation layout instead.
        /// </summary>
        private static async UniTaskVoid BuildSingleAnswerContent(
            this UniversalPanelViewController vc,
            CheckUpRef statusCheckUp,
            string backNavigationRoute,
            CaseMode caseMode)
        {
            var trueOption = statusCheckUp.Children.First();
            var hasMedia = await Media(vc, trueOption);
            if (hasMedia == false)
            {
                BuildPalpationPercussionContent(vc, statusCheckUp, null);
                return;
            }

            // Practice mode offers only the true option. Every other mode offers all of the true
            // option's siblings, which include the true option itself.
            var allOptions = caseMode != CaseMode.Practice
                ? GetAllSiblings(vc.DbRef, trueOption.Id)
                : new List<CheckUpRef> { trueOption };
            
            foreach (var option in allOptions)
            {
                var buttonObject = vc.InstantiateInContent(vc.toggleAnswerButtonPrefab);
                buttonObject.SetText(option.Name);

                // A click marks the status checkup and its parent as visited. It deselects every
                // other offered option, selects the clicked one and then navigates back to the
                // given route.
                buttonObject.AssignAction(() =>
                {
                    vc.VisitedCheckUps.Add(statusCheckUp.Id);
                    statusCheckUp.ParentId.IfSome(id => vc.VisitedCheckUps.Add(id));

                    foreach (var otherOption in allOptions.Where(checkUp => checkUp != option))
                    {
                        vc.DeselectCheckUp(otherOption, DhType.SingleAnswer);
                    }

                    vc.SelectCheckUp(option, DhType.SingleAnswer);
                    vc.NavigateTo(backNavigationRoute);
                });

                // A button starts out active when the diagnostic data already holds its option, so
                // earlier choices stay visible.
                if (vc.ScenarioState.DiagnosticData.ContainsCheckup(option))
                {
                    buttonObject.Activate(true);
                }
            }
        }

        /// <summary>
        /// Returns false only when there is no media file or loading fails. It returns true once an
        /// asset has loaded, even when the name matches none of the audio or image checks below.
        /// </summary>
        private static async UniTask<bool> Media(UniversalPanelViewController vc, CheckUpRef checkUp)
        {
            if (checkUp.MediaFile.IsSome(out var mediaFileRef) == false)
            {
                return false;
            }

            var result = await vc.MediaWarmupService.Get(mediaFileRef);
            if (result.IsErr(out var error, out var asset))
            {
                Debug.LogError($"[{nameof(UniversalPanelBuilderForPhysicalPointContent)}] Failed to load media file: {error}");
                return false;
            }
            
            var name = mediaFileRef.Name;
            // The type test looks for the extension as a substring anywhere in the name, not just
            // at the end. The asset is then cast to the type that substring implies.
            if (name.Contains("mp3") || name.Contains("ogg") || name.Contains("wav"))
            {
                var clip = (AudioClip)asset;
                Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayClipSignal>().Dispatch(clip);
            }
            else if (name.Contains("jpg") || name.Contains("jpeg") || name.Contains("png"))
            {
                var image = new GameObject();
                vc.PlaceInContent(image);
                var rImg = image.AddComponent<RawImage>();

                var texture = (Texture2D)asset;
                rImg.texture = texture;

                // The height follows the texture's aspect ratio. For example, a 1600x800 texture
                // gives an aspect of 2 and a preferred height of 543 / 2 = 271.5.
                var aspect = (float)texture.width / texture.height;
                var element = image.AddComponent<LayoutElement>();
                element.preferredHeight = 543 / aspect;
            }

            return true;
        }

        /// <summary>
        /// Returns the parent's Children list, which includes the checkup itself. A checkup without
        /// a parent yields a one-item list holding just that checkup.
        /// </summary>
        private static List<CheckUpRef> GetAllSiblings(DbRef dbRef, string checkUpId)
        {
            var checkUpsById = dbRef.CheckUpsRef.CheckUpsById;
            
            if (checkUpsById[checkUpId].ParentId.IsSome(out var parentId))
            {
                return checkUpsById[parentId].Children;
            }

            return new List<CheckUpRef> { checkUpsById[checkUpId] };
        }
    }
}
