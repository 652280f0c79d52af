/*
 * Builds the examination result screens of the universal panel: a list of examination points, one
 * point, an image view, a pupillary photoreaction view and a plain text result. Each builder
 * follows the same order: NavigateTo(null), then ShowBegin with a routing table whose "back" key
 * holds the caller's callback, then the content, then ShowEnd. The points list hands each point a
 * back callback that calls the list builder again, so returning from a point draws the list anew.
 * The two async builders await BuildCheckUpContent before ShowEnd, and the single-point panel
 * stops audio through a Supyrb signal when it hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine.Events;
using static Core.Abcde.AbcdeSignals;
using Core.Signals;
using UnityEngine.Assertions;
using static Supyrb.Signals;

namespace Core.Abcde.UniversalPanel {
    /// <summary>
    /// Builders for examination result panels. Each calls NavigateTo before ShowBegin so "back"
    /// maps to the given onBackFromPanel.
    /// </summary>
    public static class UniversalPanelBuilderForCheckUp {
        /// <summary>
        /// Shows one physical examination point. Closing it dispatches a stop-clip signal so audio
        /// started by the content stops.
        /// </summary>
        public static void BuildCheckUpForPhysicalPoint(this UniversalPanelViewController vc,
                                                        CheckUpRef fullCheckUp,
                                                        CheckUpRef statusCheckUp,
                                                        Action onBackFromPanel,
                                                        Action onPanelExternalClose,
                                                        CaseMode caseMode) {
            vc.NavigateTo(null);
            // The header back arrow and the footer button do not call onBackFromPanel directly;
            // both go through NavigateTo("back"), which is resolved through the dictionary passed
            // last. The sixth argument runs on hide and tags the stop-clip signal with this
            // method's name.
            vc.ShowBegin(
                fullCheckUp.Name,
                null,
                () => vc.NavigateTo("back"),
                new TextButtonConfig(TextData.Get(76), () => vc.NavigateTo("back")),
                null,
                () => Get<AudioManagerStopClipSignal>().Dispatch(tag: nameof(BuildCheckUpForPhysicalPoint)),
                onPanelExternalClose,
                new Dictionary<string, Action>() { { "back", onBackFromPanel } });
            // The content gets the same "back" route key, so controls inside the point can leave
            // through the same dictionary entry as the header.
            vc.BuildPhysicalPointContent(fullCheckUp, statusCheckUp, caseMode, "back");
            vc.ShowEnd();
        }

        /// <summary>
        /// Lists examination points. The back callback handed to each point rebuilds this list, so
        /// the list is redrawn on return rather than restored.
        /// </summary>
        public static void BuildCheckUpForPhysicalPoints(this UniversalPanelViewController vc,
                                                         List<(CheckUpRef full, CheckUpRef status)> checkUps,
                                                         Action onBackFromPanel,
                                                         Action onPanelExternalClose,
                                                         CaseMode caseMode) {
            vc.NavigateTo(null);
            vc.ShowBegin(
                null,
                null,
                () => vc.NavigateTo("back"),
                null,
                null,
                null,
                onPanelExternalClose,
                new Dictionary<string, Action>() { { "back", onBackFromPanel } });

            // The tuple is deconstructed per iteration, so each button's lambda captures its own
            // fullCheckUp and statusCheckUp. It also captures the whole checkUps list, which the
            // rebuild below needs.
            foreach (var (fullCheckUp, statusCheckUp) in checkUps) {
                var btn = vc.InstantiateInContent(vc.textButtonPrefab);
                btn.tmp.text = fullCheckUp.Name;
                // The back callback repeats this method with the same arguments, so it pushes a
                // screen and calls ShowBegin again. For example, with three points, opening the
                // second and pressing back draws three fresh buttons in place of a restored list.
                btn.btn.onClick.AddListener(() => vc.BuildCheckUpForPhysicalPoint(fullCheckUp,
                                                                                  statusCheckUp,
                                                                                  () => vc.BuildCheckUpForPhysicalPoints(checkUps,
                                                                                                                         onBackFromPanel,
                                                                                                                         onPanelExternalClose,
                                                                                                                         caseMode),
                                                                                  onPanelExternalClose,
                                                                                  caseMode));
            }

            vc.ShowEnd();
        }

        /// <summary>
        /// Shows an examination image with one level flattened: the children of the first child are
        /// attached to a copy of checkUp without its own children. Children must not be empty, or
        /// First throws.
        /// </summary>
        public static async UniTask BuildCheckUpForShowImageOnce(this UniversalPanelViewController vc,
                                                                 CheckUpRef checkUp,
                                                                 Action onBackFromPanel,
                                                                 Action onPanelExternalClose,
                                                                 CaseMode caseMode) {
            vc.NavigateTo(null);
            vc.ShowBegin(
                checkUp.Name,
                null,
                () => vc.NavigateTo("back"),
                null,
                null,
                null,
                onPanelExternalClose,
                new Dictionary<string, Action>() { { "back", onBackFromPanel } });

            // This makes a copy of checkUp, and the next line appends the grandchildren that sit
            // under its first child. For example, if checkUp has children [A(a1, a2), B], a1 and
            // a2 are added, while A and B are not.
            var bodyPartModel = checkUp.GetCopyWithoutChildren();
            bodyPartModel.Children.AddRange(checkUp.Children.First().Children);

            // ShowEnd waits until the content has been built asynchronously.
            await vc.BuildCheckUpContent(bodyPartModel, caseMode, "back");

            // ShowEnd comes after the await. If BuildCheckUpContent throws, the exception leaves
            // the method and ShowEnd is not reached.
            vc.ShowEnd();
        }

        /// <summary>
        /// Plain text result panel. The footer button goes back and also dispatches
        /// UniversalPanelFooterButtonSignal with true.
        /// </summary>
        public static void BuildCheckUpForSimpleText(this UniversalPanelViewController vc,
                                                     string title,
                                                     string text,
                                                     Action onBackFromPanel,
                                                     Action onPanelExternalClose) {
            vc.NavigateTo(null);
            // The footer config takes two actions. The first navigates back and then signals, and
            // the second only navigates back. The external close is wrapped in a lambda with ?. so
            // a null onPanelExternalClose is tolerated when the panel closes.
            vc.ShowBegin(title,
                         text,
                         () => vc.NavigateTo("back"),
                         new TextButtonConfig(TextData.Get(76),
                                              () => {
                                                  vc.NavigateTo("back");
                                                  // The signal is dispatched after NavigateTo("back")
                                                  // has run, so listeners see it once the back route
                                                  // has already been taken.
                                                  Get<UniversalPanelFooterButtonSignal>().Dispatch(true);
                                              },
                                              () => vc.NavigateTo("back")),
                         null,
                         null,
                         () => { onPanelExternalClose?.Invoke(); },
                         new Dictionary<string, Action>() { { "back", onBackFromPanel } });
            vc.ShowEnd();
        }
        /// <summary>
        /// Same shell as the image panel, but the check-up tree is passed to BuildCheckUpContent
        /// without flattening.
        /// </summary>
        public static async UniTask BuildCheckUpForPupillaryPhotoreaction(this UniversalPanelViewController vc,
                                                                                CheckUpRef checkUp,
                                                                                Action onBackFromPanel,
                                                                                Action onPanelExternalClose,
                                                                                CaseMode caseMode) {
            vc.NavigateTo(null);
            vc.ShowBegin(
                checkUp.Name,
                null,
                () => vc.NavigateTo("back"),
                null,
                null,
                null,
                onPanelExternalClose,
                new Dictionary<string, Action>() { { "back", onBackFromPanel } });
            // The check-up is passed as given, so its own children stay in the tree. As in the
            // image builder, ShowEnd waits for this await to complete.
            await vc.BuildCheckUpContent(checkUp, caseMode, "back");
            vc.ShowEnd();
        }
    }
}
