/*
 * Builds one entry of a physiology session report as Unity UI rows. It handles a graded or
 * ungraded user action, an action that was never done, an algorithm step, or a question, and
 * appends a row-prefab clone to the left column for each one, with a spacer line before every row.
 * Rows carry hierarchical indices such as {index} for the header and {index, n} for details.
 * Graded actions match each grading matcher against the parameter the trainee submitted.
 * Incomplete and algorithm entries instead list the expected values taken from the grading model's
 * reference. Completed actions then fill the right-side data-request widgets from the action's
 * snapshot, and rows appear in the order the calls are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.Pulse.Wrap;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.Grading;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Models.Report;
using Pulse.Unity;
using UnityEngine;

namespace Core.Physiology.Internal.Report
{
    /// <summary>
    /// One instance renders one report entry, and every Init method appends to the same roots
    /// without clearing them. Calling several Init methods on one instance therefore stacks their
    /// rows one after another.
    /// </summary>
    public class ReportEntryViewController : MonoBehaviour
    {
        /// <summary>
        /// The row prefab is cloned once per row by CreateRowAndEmptyLine, and the empty-line
        /// prefab is cloned as the spacer before each row and at entry ends.
        /// </summary>
        [Header("Prefabs")]
        [SerializeField] private ReportAttributeLineViewController reportAttributeLinePrefab;
        /// <summary>
        /// Spacer clone, created by CreateEmptyLine under leftSideRoot with no further setup.
        /// </summary>
        [SerializeField] private GameObject reportEmptyLinePrefab;
        /// <summary>
        /// Cloned once per entry of the snapshot's CustomDataRequests, under dataRequestsRoot.
        /// </summary>
        [SerializeField] private ReportCustomDataRequestViewController reportCustomDataRequestPrefab;

        /// <summary>
        /// leftSideRoot is the parent of every text row and spacer, so its child order is the
        /// report's reading order.
        /// </summary>
        [Header("Components")]
        [SerializeField] private Transform leftSideRoot;
        // These are public, so the data can be queried scenario control side
        // The field transform marks where the data rendering stops
        [SerializeField] public Transform rightSideRoot;
        /// <summary>
        /// SetupDataRequests activates this root, moves it to the end of its siblings, and parents
        /// the custom request widgets under it.
        /// </summary>
        [SerializeField] public Transform dataRequestsRoot;

        /// <summary>
        /// These widgets are fixed per prefab and are overwritten from each snapshot rather than
        /// instantiated. The three waveform consumers receive Init, and the numeric ones receive
        /// SetData.
        /// </summary>
        [Header("Default Data Requests")]
        [SerializeField] private UILineRendererReportDataConsumer ecgIII;
        [SerializeField] private UILineRendererReportDataConsumer abp;
        [SerializeField] private UILineRendererReportDataConsumer co2;
        /// <summary>
        /// The numeric consumers from heart rate through skin temperature each take one snapshot
        /// field through SetData in SetupDataRequests.
        /// </summary>
        [SerializeField] private UINumberReportDataConsumer heartRate;
        [SerializeField] private UINumberReportDataConsumer systolicArterialPressure;
        [SerializeField] private UINumberReportDataConsumer diastolicArterialPressure;
        [SerializeField] private UINumberReportDataConsumer oxygenSaturation;
        [SerializeField] private UINumberReportDataConsumer endTidalCarbonDioxidePressure;
        [SerializeField] private UINumberReportDataConsumer respirationPressure;
        [SerializeField] private UINumberReportDataConsumer skinTemperature;

        /// <param name="index">devides the reports into smaller sections. Like action one has two = index 2</param>
        public (Transform, Transform) InitCompleteAction(ReportUserAction action, int index, bool addEmptyLine = false)
        {
            // Non-gradable actions are shown entirely as failures with a fixed header. Gradable
            // ones are scored parameter by parameter, and both paths then share the snapshot
            // display.
            if (!action.Gradable)
            {
                DisplayNonGradableActionDetails(action, index);
            } else
            {
                DisplayGradableActionDetails(action, index);
            }

            // The snapshot is shown for both kinds of action, after their rows. This call also
            // appends a spacer of its own before activating the right side.
            SetupDataRequests(action.DataSnapshot);

            // The optional trailing spacer separates this entry from whatever the caller appends
            // next.
            if (addEmptyLine)
            {
                CreateEmptyLine();
            }

            // The tuple order is (dataRequestsRoot, rightSideRoot), so callers must read the
            // data-request root from the first item.
            return (dataRequestsRoot, rightSideRoot);
        }

        /// <summary>
        /// Produces a header row with an overall score and icon, then one row per matcher
        /// comparison, then a time row. All detail rows share one running sub-index.
        /// </summary>
        private void DisplayGradableActionDetails(ReportUserAction action, int index)
        {
            // Global
            var done = ReportAttributeLineViewController.DetailIconType.Done;

            // Error is tested before NotInTime, so an action that is both erroneous and late shows
            // the Error icon, not the Time icon.
            if (action.Error())
            {
                done = ReportAttributeLineViewController.DetailIconType.Error;

            } else if (action.NotInTime())
            {
                done = ReportAttributeLineViewController.DetailIconType.Time;
            }

            // The value is treated as a fraction. The format below multiplies it by 100 and rounds
            // to whole percent, so 0.856 becomes "86%".
            var completePercentage = action.GetCompletePercentageFloorZero();

            // The header is green-teal only when the icon is Done. Both the Time and Error icons
            // use the wrong color.
            CreateRowAndEmptyLine().InitDetailFull(new[] {index},
                action.ActionModel.Name,
                $"{completePercentage*100:0}%",
                GetColor(done == ReportAttributeLineViewController.DetailIconType.Done),
                done
            );

            // The counter is captured by the local CompareParameters, so nested sub-selection rows
            // continue the same flat numbering, for example {index,1}, {index,2}, {index,3},
            // rather than going a level deeper.
            var subIndex = 1;

            // Comparison here uses the parameters the trainee actually entered (ActionModel),
            // unlike the incomplete and algorithm paths, which read the reference.
            CompareParameters(action.GradingModel.Matchers, action.ActionModel.Parameters);

            // Time

            var time = action.GradingModel;

            // The counter is not incremented here, but it is already one past the last parameter
            // row. With two parameter rows, this time row gets {index, 3}. SelfTimeInRange picks
            // the color and chooses between the Done and Time icons.
            CreateRowAndEmptyLine().InitDetailFull(new[] {index, subIndex},
                TextData.Get(Keys.Session_Report_Menu_Item_Time) + ": " + action.TimePretty(),
                time.GetFormatedTimePercentage(action.SelfTimeInRange()),
                GetColor(action.SelfTimeInRange()),
                action.SelfTimeInRange() ? ReportAttributeLineViewController.DetailIconType.Done : ReportAttributeLineViewController.DetailIconType.Time
            );
            // The local function below is still callable from the lines above, because C# local
            // functions are in scope throughout their enclosing method.
            return;

            // Emits exactly one row per matcher, or throws. A matcher is paired with the parameter
            // of the same Id in the given collection only, and a missing parameter yields null.
            void CompareParameters(List<ComplexParameterMatcherModel> matchers, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
            {
                foreach (var matcher in matchers)
                {
                    // If the collection itself is null, or no parameter has the matcher's Id,
                    // parameterOpt is null. Every typed case below then fails, and the default
                    // case throws.
                    var parameterOpt = parameters?.FirstOrDefault(p => p.GetId() == matcher.Id);

                    // Each case requires both the matcher subtype and the parameter subtype to
                    // agree. Any other combination, including a null parameter, reaches the
                    // default case.
                    switch (matcher)
                    {
                        // ############# NUMBER #############
                        case ComplexParameterNumberMatcherModel numberMatcher when parameterOpt is ImmutComplexActionParameterNumberModel parameterNumber: {
                            // The matcher's own Matches decides the outcome, and success shows
                            // only the trainee's value with the full-score percentage.
                            if (numberMatcher.Matches(parameterNumber))
                            {
                                // Done
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    parameterNumber.DescriptionPretty(),
                                    matcher.GetFormatedPercentage(true),
                                    GetColor(true),
                                    ReportAttributeLineViewController.DetailIconType.Done
                                );
                            } else
                            {
                                // Error
                                var rangeDescription = TextData.Get(Keys.Common_OptimumScore) + ": " + numberMatcher.GetRangeDescription();

                                // On failure, the expected range is appended in blue through a
                                // rich-text color tag, and the row shows the matcher's failing
                                // percentage.
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    $"{parameterNumber.DescriptionPretty()}. <color=#0000FF>{rangeDescription}</color>",
                                    numberMatcher.GetFormatedPercentage(false),
                                    GetColor(false),
                                    ReportAttributeLineViewController.DetailIconType.Error
                                );
                            }
                            break;
                        }
                        // ############# UNIT NUMBER #############
                        case ComplexParameterUnitNumberMatcherModel unitNumberMatcher when parameterOpt is ImmutComplexActionParameterUnitNumberModel parameterUnitNumber: {
                            // Same scheme as the number case, using the unit-number matcher and
                            // parameter types.
                            if (unitNumberMatcher.Matches(parameterUnitNumber))
                            {
                                // Done
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    parameterUnitNumber.DescriptionPretty(),
                                    unitNumberMatcher.GetFormatedPercentage(true),
                                    GetColor(true),
                                    ReportAttributeLineViewController.DetailIconType.Done
                                );
                            } else
                            {
                                // Error
                                var rangeDescription = TextData.Get(Keys.Common_OptimumScore) + ": " + unitNumberMatcher.GetRangeDescription(parameterUnitNumber.SelecetedUnitId, parameterUnitNumber);

                                // The range description receives the trainee's selected unit id
                                // together with the parameter, unlike the incomplete and algorithm
                                // paths, which pass null.
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    $"{parameterUnitNumber.DescriptionPretty()}. <color=#0000FF>{rangeDescription}</color>",
                                    unitNumberMatcher.GetFormatedPercentage(false),
                                    GetColor(false),
                                    ReportAttributeLineViewController.DetailIconType.Error
                                );
                            }
                            break;
                        }
                        // ############# SELECTION #############
                        case ComplexParameterSelectionMatcherModel selectionMatcher when parameterOpt is ImmutComplexActionParameterSelectionModel parameterSelection: {
                            // Selection outcome comes from the matcher's Matches against the
                            // trainee's chosen value.
                            if (selectionMatcher.Matches(parameterSelection))
                            {
                                // Done
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    parameterSelection.DescriptionPretty(),
                                    selectionMatcher.GetFormatedPercentage(true),
                                    GetColor(true),
                                    ReportAttributeLineViewController.DetailIconType.Done
                                );
                            } else
                            {
                                // Error

                                var rangeDescription = TextData.Get(Keys.Common_OptimumScore) + ": " + parameterSelection.GetValueName(selectionMatcher.Value);

                                // The expected option's name is resolved through the trainee's
                                // parameter from the matcher's Value, then shown in blue.
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    $"{parameterSelection.DescriptionPretty()}. <color=#0000FF>{rangeDescription}</color>",
                                    selectionMatcher.GetFormatedPercentage(false),
                                    GetColor(false),
                                    ReportAttributeLineViewController.DetailIconType.Error
                                );
                            }
                            break;
                        }
                        // ############# SUBSELECTION #############
                        case ComplexParameterSubSelectionMatcherModel subSelectionMatcher when parameterOpt is ImmutComplexActionParameterSubSelectionModel parameterBase: {
                            // A sub-selection passes only when the trainee picked the same option
                            // id as the matcher. Nested matchers are evaluated only in that case,
                            // so a wrong top-level choice produces a single error row and no
                            // nested rows.
                            if (subSelectionMatcher.SelectedOptionId == parameterBase.SelectedOptionId)
                            {
                                // Done
                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    parameterBase.DescriptionPrettyHeaderOnly(),
                                    subSelectionMatcher.GetFormatedPercentage(true),
                                    GetColor(true),
                                    ReportAttributeLineViewController.DetailIconType.Done
                                );
                                // The recursion checks the nested matchers against the parameters
                                // of the option the trainee selected. First throws if no option
                                // carries that id.
                                if (subSelectionMatcher.SelectedOptionMatchers != null)
                                    CompareParameters(
                                        subSelectionMatcher.SelectedOptionMatchers,
                                        parameterBase.Options.First(o => o.Id == parameterBase.SelectedOptionId).Parameters
                                    );
                            } else
                            {
                                // Error
                                var rangeDescription = TextData.Get(Keys.Common_OptimumScore) + ": " + parameterBase.GetOptionName(subSelectionMatcher.SelectedOptionId);

                                CreateRowAndEmptyLine().InitDetailFull(
                                    new[] {index, subIndex++},
                                    $"{parameterBase.DescriptionPrettyHeaderOnly()}. <color=#0000FF>{rangeDescription}</color>",
                                    subSelectionMatcher.GetFormatedPercentage(false),
                                    GetColor(false),
                                    ReportAttributeLineViewController.DetailIconType.Error
                                );
                            }
                            break;
                        }

                        default:
                        {
                            // The message prints an empty type when no parameter was found,
                            // because parameterOpt is null in that case.
                            throw new Exception($"[Physiology.ReportEntryViewController] Matcher and Parameter types mismatch {matcher.Id} in {parameterOpt?.GetType()}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An ungraded action is always reported as a failure. The header shows the fixed text
        /// "-5%" in the wrong color, and every parameter the trainee set is listed with an Error
        /// icon and no percentage.
        /// </summary>
        private void DisplayNonGradableActionDetails(ReportUserAction action, int index)
        {
            // Global
            CreateRowAndEmptyLine().InitDetailFull(new[] {index},
                action.ActionModel.Name,
                "-5%",
                GetColor(false),
                ReportAttributeLineViewController.DetailIconType.Error
            );

            // Shared with ShowParameters and the final time row, so numbering runs continuously
            // through nested options.
            var subIndex = 1;

            // Walks the trainee's parameters in order and emits one row for each of the four known
            // parameter kinds. Any other kind gets neither a row nor a number.
            void ShowParameters(IEnumerable<IImmutComplexActionParameterModel> parameters)
            {
                foreach (var parameter in parameters)
                {
                    if (parameter is ImmutComplexActionParameterNumberModel parameterNumber)
                    {
                        CreateRowAndEmptyLine().InitDetailFull(
                            new[] {index, subIndex++},
                            parameterNumber.DescriptionPretty(),
                            "",
                            GetColor(false),
                            ReportAttributeLineViewController.DetailIconType.Error
                        );
                    } else if (parameter is ImmutComplexActionParameterUnitNumberModel parameterUnitNumber)
                    {
                        // Error
                        CreateRowAndEmptyLine().InitDetailFull(
                            new[] {index, subIndex++},
                            parameterUnitNumber.DescriptionPretty(),
                            "",
                            GetColor(false),
                            ReportAttributeLineViewController.DetailIconType.Error
                        );
                    } else if (parameter is ImmutComplexActionParameterSelectionModel parameterSelection)
                    {
                        // Error
                        CreateRowAndEmptyLine().InitDetailFull(
                            new[] {index, subIndex++},
                            parameterSelection.DescriptionPretty(),
                            "",
                            GetColor(false),
                            ReportAttributeLineViewController.DetailIconType.Error
                        );
                    } else if (parameter is ImmutComplexActionParameterSubSelectionModel parameterBase)
                    {
                        // Error
                        CreateRowAndEmptyLine().InitDetailFull(
                            new[] {index, subIndex++},
                            parameterBase.DescriptionPrettyHeaderOnly(),
                            "",
                            GetColor(false),
                            ReportAttributeLineViewController.DetailIconType.Error
                        );
                        // Only the selected option's parameters are listed, recursively,
                        // continuing the same sub-index. First throws if the selected id matches
                        // no option.
                        ShowParameters(
                            parameterBase.Options.First(o => o.Id == parameterBase.SelectedOptionId).Parameters
                        );
                    }
                }
            }

            // The parameter rows are written before the time row, so the time row's number follows
            // the last parameter row.
            ShowParameters(action.ActionModel.Parameters);

            // Time
            CreateRowAndEmptyLine().InitDetailFull(new[] {index, subIndex++},
                TextData.Get(Keys.Session_Report_Menu_Item_Time) + ": " + action.TimePretty(),
                "",
                GetColor(false),
                ReportAttributeLineViewController.DetailIconType.Error
            );
        }

        /// <summary>
        /// Public so it can also run outside InitCompleteAction. It adds a spacer on the left,
        /// shows both right-side roots, and moves the data-request root after its siblings so it
        /// sits below earlier content.
        /// </summary>
        public void SetupDataRequests(DataSnapshot snapshot)
        {
            CreateEmptyLine();
            rightSideRoot.gameObject.SetActive(true);
            dataRequestsRoot.gameObject.SetActive(true);
            // Without this, the data-request block could sit before content already added to the
            // same parent.
            dataRequestsRoot.SetAsLastSibling();
            // The three waveform consumers are initialized with their series. The number consumers
            // below take a single value each through SetData.
            ecgIII.Init(snapshot.ECGIII);
            abp.Init(snapshot.ABP);
            co2.Init(snapshot.CO2);
            heartRate.SetData(snapshot.HeartRate);
            systolicArterialPressure.SetData(snapshot.SystolicArterialPressure);
            diastolicArterialPressure.SetData(snapshot.DiastolicArterialPressure);
            oxygenSaturation.SetData(snapshot.OxygenSaturation);
            endTidalCarbonDioxidePressure.SetData(snapshot.EndTidalCarbonDioxidePressure);
            respirationPressure.SetData(snapshot.RespirationPressure);
            skinTemperature.SetData(snapshot.SkinTemperature);

            // Each custom request entry is deconstructed into its key and a pair of values. Each
            // entry gets a fresh widget, and repeated calls add more widgets without removing
            // earlier ones.
            foreach (var (key, (lt, rt)) in snapshot.CustomDataRequests)
            {
                // The widget is parented under dataRequestsRoot with worldPositionStays false, so
                // it takes that parent's local layout.
                var controller = Instantiate(reportCustomDataRequestPrefab, dataRequestsRoot, false);
                controller.Init(key, (lt, rt));
            }
        }

        /// <summary>
        /// For an action the trainee never performed, every row shows what was expected. The header
        /// shows "0%" in the same color GetColor(false) returns, and each expected value gets a
        /// NotDone icon.
        /// </summary>
        public void InitIncompleteAction(ReportUserAction action, int index, bool addEmptyLine = false)
        {
            // Global
            CreateRowAndEmptyLine().InitDetailText(new[] {index},
                action.GradingModel.Reference.Name,
                "0%",
                new Color(0.82f, 0.19f, 0.49f),
                0
            );

            // The counter is shared with CompareParameters below and with the time row, as in the
            // graded path.
            var subIndex = 1;

            // Because these dont have any answer
            CompareParameters(action.GradingModel.Matchers, action.GradingModel.Reference.Parameters);

            // Iterates the reference's matchers and looks each parameter up through FindParameter.
            // A missing parameter throws, because no trainee value exists to fall back on.
            void CompareParameters(List<ComplexParameterMatcherModel> matchers, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
            {
                foreach (var m in matchers)
                {
                    var parameterOpt = ImmutComplexActionModel.FindParameter(m.Id, parameters);
                    if (!parameterOpt.IsSome(out var p))
                        throw new Exception($"[Physiology.ReportEntryViewController] Could not find parameter {m.Id}");

                    // There is no default case here. A matcher whose parameter has a different
                    // type produces no row and consumes no sub-index, where the graded path would
                    // throw.
                    switch (m)
                    {
                        // ############# NUMBER #############

                        case ComplexParameterNumberMatcherModel numberMatcher when p is ImmutComplexActionParameterNumberModel parameterNumber: {
                            CreateRowAndEmptyLine().InitDetailIcon(
                                new[] {index, subIndex++},
                                $"{parameterNumber.Name}: {numberMatcher.GetRangeDescription()}",
                                ReportAttributeLineViewController.DetailIconType.NotDone
                            );

                            break;
                        }
                        // ############# UNIT NUMBER #############

                        case ComplexParameterUnitNumberMatcherModel unitNumberMatcher when p is ImmutComplexActionParameterUnitNumberModel parameterUnitNumber: {
                            // A null unit id is passed because there is no trainee selection to
                            // describe the range in.
                            var rangeDescription = unitNumberMatcher.GetRangeDescription(null, parameterUnitNumber);

                            CreateRowAndEmptyLine().InitDetailIcon(
                                new[] {index, subIndex++},
                                $"{parameterUnitNumber.Name}: " + rangeDescription,
                                ReportAttributeLineViewController.DetailIconType.NotDone
                            );

                            break;
                        }
                        // ############# SELECTION #############

                        case ComplexParameterSelectionMatcherModel selectionMatcher when p is ImmutComplexActionParameterSelectionModel parameterSelection: {
                            // The expected option's name is read from the reference's options.
                            // First throws if the matcher's value is not among them.
                            var valueName = parameterSelection.Options.First(o => o.Id == selectionMatcher.Value).Name;

                            CreateRowAndEmptyLine().InitDetailIcon(
                                new[] {index, subIndex++},
                                $"{parameterSelection.Name}: {valueName}",
                                ReportAttributeLineViewController.DetailIconType.NotDone
                            );

                            break;
                        }
                        // ############# SUBSELECTION #############

                        case ComplexParameterSubSelectionMatcherModel subSelectionMatcher when p is ImmutComplexActionParameterSubSelectionModel parameterBase: {
                            // The sub-selection row names the option the matcher expects, not one
                            // the trainee chose.
                            var valueName = parameterBase.Options.First(o => o.Id == subSelectionMatcher.SelectedOptionId).Name;

                            CreateRowAndEmptyLine().InitDetailIcon(
                                new[] {index, subIndex++},
                                $"{parameterBase.Name}: {valueName}",
                                ReportAttributeLineViewController.DetailIconType.NotDone
                            );

                            // Nested matchers are always expanded here when present, since there
                            // is no trainee choice that could have failed at the top level.
                            if (subSelectionMatcher.SelectedOptionMatchers != null)
                                CompareParameters(subSelectionMatcher.SelectedOptionMatchers, parameterBase.Options.First(o => o.Id == subSelectionMatcher.SelectedOptionId).Parameters);

                            break;
                        }
                    }
                }
            }

            // Time
            CreateRowAndEmptyLine().InitDetailIcon(new[] {index, subIndex++},
                $"{TextData.Get(Keys.Session_Report_Menu_Item_Time)}: {action.GradingModel.TimeRangePretty()}",
                ReportAttributeLineViewController.DetailIconType.NotDone
            );

            // The trailing spacer is added only on request, matching the other Init methods.
            if (!addEmptyLine)
                return;

            CreateEmptyLine();
        }

        /// <summary>
        /// Lists an algorithm step's expected values from the reference in plain black text with no
        /// percentage. It has the same structure and numbering as InitIncompleteAction, but uses
        /// text rows instead of NotDone icon rows.
        /// </summary>
        public void InitAlgoAction(ReportUserAction action, int index, bool addEmptyLine = false)
        {
            // Global
            CreateRowAndEmptyLine().InitDetailText(new[] {index},
                action.GradingModel.Reference.Name,
                "",
                Color.black,
                0
            );

            // Shared counter, as in the other paths, so nested option rows and the final time row
            // continue one sequence.
            var subIndex = 1;

            // The reference parameters are used, so the rows describe the expected answer rather
            // than any trainee input.
            CompareParameters(action.GradingModel.Matchers, action.GradingModel.Reference.Parameters);

            void CompareParameters(List<ComplexParameterMatcherModel> matchers, IReadOnlyCollection<IImmutComplexActionParameterModel> parameters)
            {
                foreach (var m in matchers)
                {
                    var parameterOpt = ImmutComplexActionModel.FindParameter(m.Id, parameters);
                    if (!parameterOpt.IsSome(out var p))
                        throw new Exception($"[Physiology.ReportEntryViewController] Could not find parameter {m.Id}");

                    // As in the incomplete path, there is no default case. Unmatched type pairs
                    // are skipped silently and produce no row.
                    switch (m)
                    {
                        // ############# NUMBER #############

                        case ComplexParameterNumberMatcherModel numberMatcher when p is ImmutComplexActionParameterNumberModel parameterNumber: {
                            CreateRowAndEmptyLine().InitDetailText(
                                new[] {index, subIndex++},
                                $"{parameterNumber.Name}: {numberMatcher.GetRangeDescription()}",
                                "",
                                Color.black,
                                0
                            );

                            break;
                        }
                        // ############# UNIT NUMBER #############

                        case ComplexParameterUnitNumberMatcherModel unitNumberMatcher when p is ImmutComplexActionParameterUnitNumberModel parameterUnitNumber: {
                            // A null unit id is passed, the same as the incomplete path.
                            var rangeDescription = unitNumberMatcher.GetRangeDescription(null, parameterUnitNumber);

                            CreateRowAndEmptyLine().InitDetailText(
                                new[] {index, subIndex++},
                                $"{parameterUnitNumber.Name}: " + rangeDescription,
                                "",
                                Color.black,
                                0
                            );

                            break;
                        }
                        // ############# SELECTION #############

                        case ComplexParameterSelectionMatcherModel selectionMatcher when p is ImmutComplexActionParameterSelectionModel parameterSelection: {
                            var valueName = parameterSelection.Options.First(o => o.Id == selectionMatcher.Value).Name;

                            CreateRowAndEmptyLine().InitDetailText(
                                new[] {index, subIndex++},
                                $"{parameterSelection.Name}: {valueName}",
                                "",
                                Color.black,
                                0
                            );

                            break;
                        }
                        // ############# SUBSELECTION #############

                        case ComplexParameterSubSelectionMatcherModel subSelectionMatcher when p is ImmutComplexActionParameterSubSelectionModel parameterBase: {
                            // First throws if the matcher's selected option id is absent from the
                            // reference options.
                            var valueName = parameterBase.Options.First(o => o.Id == subSelectionMatcher.SelectedOptionId).Name;

                            CreateRowAndEmptyLine().InitDetailText(
                                new[] {index, subIndex++},
                                $"{parameterBase.Name}: {valueName}",
                                "",
                                Color.black,
                                0
                            );

                            // The recursion uses the options of the matcher's expected choice, so
                            // nested rows describe the expected sub-answers.
                            if (subSelectionMatcher.SelectedOptionMatchers != null)
                                CompareParameters(subSelectionMatcher.SelectedOptionMatchers, parameterBase.Options.First(o => o.Id == subSelectionMatcher.SelectedOptionId).Parameters);

                            break;
                        }
                    }
                }
            }

            // Time
            CreateRowAndEmptyLine().InitDetailText(new[] {index, subIndex++},
                $"{TextData.Get(Keys.Session_Report_Menu_Item_Time)}: {action.GradingModel.TimeRangePretty()}",
                "",
                Color.black,
                0
            );

            // The spacer is optional here, so consecutive entries can share a single separator.
            if (!addEmptyLine)
                return;

            CreateEmptyLine();
        }

        /// <summary>
        /// Writes the question text at {index}, then a single answer row at {index, 1}.
        /// </summary>
        public void InitQuestion(QuestionModel question, int index, bool addEmptyLine = false)
        {
            CreateRowAndEmptyLine().InitEmpty(new[] {index}, question.Question);

            // The first answer the trainee selected, which may be wrong. Its Correct flag chooses
            // between the Done and Error icons.
            var selectedAnswer = question.Answers.FirstOrDefault(a => a.Selected);

            // With no selected answer, the row shows the "your reply" label followed by the
            // correct answer in blue, with a NotDone icon. First throws if no answer is flagged
            // Correct.
            if (selectedAnswer == null)
            {
                CreateRowAndEmptyLine().InitDetailIcon(
                    new[] {index, 1},
                    $"{TextData.Get(Keys.Session_Report_Question_Your_Reply)}. <color=#0000FF>{TextData.Get(Keys.Common_OptimumScore)}: " + question.Answers.First(a => a.Correct).Title + "</color>",
                    ReportAttributeLineViewController.DetailIconType.NotDone
                );
            } else
            {
                // A selected answer shows its own title and description. Its Correct flag chooses
                // between Done and Error, so a wrong pick is still displayed as the trainee's
                // reply.
                CreateRowAndEmptyLine().InitDetailIcon(
                    new[] {index, 1},
                    $"{selectedAnswer.Title}. {selectedAnswer.Description}",
                    selectedAnswer.Correct ? ReportAttributeLineViewController.DetailIconType.Done : ReportAttributeLineViewController.DetailIconType.Error
                );
            }

            // The trailing spacer is optional, as in the other Init methods.
            if (!addEmptyLine)
                return;

            CreateEmptyLine();
        }

        /// <summary>
        /// The algorithm variant shows only the correct answer's title in black, ignoring any
        /// selection. It throws if no answer is flagged Correct.
        /// </summary>
        public void InitQuestionAlgo(QuestionModel question, int index, bool addEmptyLine = false)
        {
            CreateRowAndEmptyLine().InitEmpty(new[] {index}, question.Question);

            CreateRowAndEmptyLine().InitDetailText(
                new[] {index, 1},
                question.Answers.First(a => a.Correct).Title,
                "",
                Color.black,
                0
            );

            // The trailing spacer is optional, as in the other Init methods.
            if (!addEmptyLine)
                return;

            CreateEmptyLine();
        }

        /// <summary>
        /// The spacer is instantiated before the row, so every row is preceded by a spacer and a
        /// run of rows alternates spacer and row. The returned clone is blank until the caller
        /// invokes one of its Init methods.
        /// </summary>
        public ReportAttributeLineViewController CreateRowAndEmptyLine()
        {
            CreateEmptyLine();

            return Instantiate(
                reportAttributeLinePrefab,
                leftSideRoot,
                false
            );
        }

        /// <summary>
        /// A plain spacer under the left root, used both before rows and as an optional separator
        /// at entry ends.
        /// </summary>
        public void CreateEmptyLine()
        {
            Instantiate(
                reportEmptyLinePrefab,
                leftSideRoot,
                false
            );
        }

        /// <summary>
        /// Static, so other report code can reuse the same pass and fail colors. The fail color has
        /// the same RGB values as the incomplete-action header.
        /// </summary>
        public static Color GetColor(bool correct)
        {
            var correctColor = new Color(0.18f, 0.67f, 0.65f);
            var wrongColor = new Color(0.82f, 0.19f, 0.49f);

            return correct ? correctColor : wrongColor;
        }
    }
}
