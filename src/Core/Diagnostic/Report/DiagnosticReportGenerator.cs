/*
 * Builds the end-of-scenario diagnostic report. Each entry point first resets the report panel and
 * stops early unless some tracked trigger is done. It then builds a ReportModel from a
 * PreprocessPayload and walks its sections, groups and items with IterateLinear to fill the
 * on-screen panel. Primary also turns the same walk into a prompt string, may ask the "summary"
 * language model for an AI summary, and adds summary headers and the AI chat transcript. Both
 * entry points end in FinishGeneration, which derives a statistics path, writes an HTML copy under
 * it and hands score and path to the debriefing controller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Debriefing;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.PromptReport;
using Core.Diagnostic.Data.Report;
using Core.ArtificialIntelligence;
using Core.Signals;
using Core.Statistics;
using Core.ReportViewer;
using Core.ReportViewer.Document;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic.Report
{
    /// <summary>
    /// Keeps no per-report state: each call builds a fresh ReportModel, and all visible output goes
    /// through the shared ReportController.
    /// </summary>
    public sealed class  DiagnosticReportGenerator 
    {
        private readonly DbRef _dbRef;
        private readonly DebriefingController _debriefingController;
        private readonly IStatisticsDataCollector _statisticsDataCollector;
        private readonly ReportController _reportController;
        private readonly LargeLanguageModelProvider _largeLanguageModelProvider;

        /// <summary>
        /// Prefabs, icons and star bars are read from the report controller on every access, not
        /// cached here.
        /// </summary>
        private ReportUiResources UI => _reportController.reportUiResources;

        public DiagnosticReportGenerator(DbRef dbRef, DebriefingController debriefingController,
            IStatisticsDataCollector statisticsDataCollector, ReportController reportController, LargeLanguageModelProvider largeLanguageModelProvider)
        {
            _dbRef = dbRef;
            _debriefingController = debriefingController;
            _statisticsDataCollector = statisticsDataCollector;
            _reportController = reportController;
            _largeLanguageModelProvider = largeLanguageModelProvider;
        }

        /// <summary>
        /// Returns the model's total score and the debriefing path, or (0, null) when the report is
        /// unavailable. The screenshot capture is awaited before the availability check, so it runs
        /// even when no report follows.
        /// </summary>
        public async UniTask<(int, string)> Primary(DiagnosticController diagnosticController, bool isOlympiad, string username)
        {
            await diagnosticController.LivePalpController.Visualizer.CaptureHistoryScreenshotAsync();

            // ReportUnavailable also resets the report controller, so it has to run before any
            // element is generated.
            if (ReportUnavailable(diagnosticController)) return (0, null);

            var preprocess = new PreprocessPayload(diagnosticController);
            // False is passed as the algo flag here, and the null-conditional passes null history
            // when the view has no chat panel.
            var model = new ReportModel(preprocess, false, username, diagnosticController.View.aiChatPanel?.ChatHistory);

            // The prompt string is built even for olympiad or zero-score runs, because it is also
            // handed to the report controller further down.
            var promptStringData = GeneratePromptReportDataString(model);

            var aiSummary = Opt<string>.None();
            // The AI summary and the statistics upload happen only outside olympiad mode and with
            // a positive score. For example, a score of 0 skips both and leaves aiSummary as None.
            if (!isOlympiad && model.TotalScore > 0)
            {
                // A failed summary is only logged. The report carries on without it, and the
                // statistics upload below still runs.
                if ((await GenerateAiSummary(promptStringData)).IsErr(out var e, out var response)) 
                    Debug.LogError($"[{nameof(DiagnosticReportGenerator)}] Failed to generate AI summary: {e}");
                else
                {
                    aiSummary = response;
                    _debriefingController.SetAiSummary(response);
                    // Writes the summary into the text component on the second child of the
                    // generated element.
                    _reportController.GenerateCustomElement(UI.aiSummaryPrefab.transform).GetChild(1)
                        .GetComponent<TMPro.TextMeshProUGUI>().text = response;
                }
                
                await AddReportToStatisticsManager(model);
            }

            // Generated in this sequence: summary rows, the detailed-report heading, the report
            // body, then the chat transcript.
            RenderSummaryHeaders(model);

            _reportController.GenerateCustomElement(UI.headingDetailedReportPrefab);

            RenderReport(model);

            // Each question and answer pair gets a separator line and two header rows, prefixed
            // with text entries 481 and 482.
            if (model.AiChatHistory.Any())
            {
                _reportController.GenerateCustomElement(UI.subheadingAiDialogPrefab).transform.GetChild(0).GetChild(0)
                    .GetComponent<TMPro.TextMeshProUGUI>().text = TextData.Get(680);
                foreach (var (question, answer) in model.AiChatHistory)
                {
                    GenerateRowLine(-1, false);
                    GenerateRowHeader().Init($"{TextData.Get(481)}: {question}", Color.black);
                    GenerateRowLine(-1, false);
                    GenerateRowHeader().Init($"{TextData.Get(482)}: {answer}", Color.black);
                }
            }

            _reportController.SetPromptReportData(promptStringData);

            // The path is returned to the caller whether or not the HTML was written.
            var debriefingPath = FinishGeneration(model, aiSummary);

            return (model.TotalScore, debriefingPath);
        }
        /// <summary>
        /// Reduced variant: no screenshot capture, AI summary, summary headers or chat. It returns
        /// 0 when unavailable, and uploads statistics only for a positive score.
        /// </summary>
        public async UniTask<int> Algo(DiagnosticController diagnosticController, string username)
        {
            if (ReportUnavailable(diagnosticController)) return 0;

            var preprocess = new PreprocessPayload(diagnosticController);
            var model = new ReportModel(preprocess, true, username, null);
            if (model.TotalScore > 0)
                await AddReportToStatisticsManager(model);

            RenderReport(model);

            FinishGeneration(model, Opt<string>.None());
            // Runs after FinishGeneration, so the circle and footer are hidden once the report is
            // complete.
            _reportController.DisableCircleAndFooter();

            return model.TotalScore;
        }

        /// <summary>
        /// The path comes from the statistics collector using stat data, scenario name and id.
        /// GenerateHtml appends ".html" to it and skips writing for a non-positive score, but the
        /// path still goes to the debriefing controller.
        /// </summary>
        private string FinishGeneration(ReportModel model, Opt<string> aiSummary)
        {
            var path = _statisticsDataCollector.GeneratePath(model.StatData, false,
                model.ScenarioName, model.ScenarioId);
            GenerateHtml(_reportController, path, model, aiSummary);

            _debriefingController.SetScoreAndPath(model.TotalScore, path);

            return path;
        }

        /// <summary>
        /// Fills the fixed header, score and user panels, then emits one separator line plus one
        /// row per section, group and item, in IterateLinear order.
        /// </summary>
        private void RenderReport(ReportModel model)
        {
            _reportController.FillTopHeader(model.ReportTitle, model.ScenarioName);
            _reportController.FillBottomScorePanel(model.Username, model.StatData, model.TotalScore);
            _reportController.FillUserStatusPanel(
                model.Username,
                model.StatData,
                $"{TextData.Get(64)}: {string.Join(", ", model.Specializations.Select(s => s.Name))}",
                model.ModeText,
                model.PatientVitalInfo);
            _reportController.SetScores(model.ScoreCounter);

            _reportController.GenerateCustomElement(UI.subheadingActionsPrefab);
            // IterateLinear calls the first callback per section, the second per group, and the
            // third per item together with that item's not-in-time flag.
            model.IterateLinear(
                section =>
                {
                    GenerateRowLine();
                    GenerateRowHeader().Init(
                        section.Title,
                        section.GradeText(model.Algo),
                        section.GradeHexColor(model.Algo));
                },
                group =>
                {
                    GenerateRowLine();
                    GenerateRow().Init(group.DisplayName(), null, Color.black, Color.white, false, false);
                },
                (item, actionEvaluationNotInTime) =>
                {
                    // A live palpation item shows the screenshot read from disk. If that file
                    // cannot be read, the item produces neither a line nor a row.
                    if (item is LivePalpAssessmentItem lpItem)
                    {
                        if (MightyFileHandler.ReadBytesFile(DirectoryPath.GetLivePalpScreenshotPath())
                            .IsErr(out var e, out var bytes))
                        {
                            return;
                        }
                        GenerateRowLine();
                        _reportController.GenerateLivePalpCombinedElement(bytes, lpItem.StatsText);
                        return;
                    }
                    
                    // Algo reports show no icon. An item type outside Pass, WrongAnswer and Fail
                    // throws here.
                    var icon = model.Algo
                        ? null
                        : item.Type switch
                        {
                            AssessmentItemType.Pass => UI.iconPass,
                            AssessmentItemType.WrongAnswer => UI.iconWrongAnswer,
                            AssessmentItemType.Fail => UI.iconFail,
                            _ => throw new ArgumentOutOfRangeException()
                        };
                    // The late marker is never shown for failed items or in algo mode. A Pass item
                    // flagged not-in-time shows it, and a Fail item with the same flag does not.
                    var notInTime = !model.Algo && item.Type != AssessmentItemType.Fail &&
                                      actionEvaluationNotInTime;
                    GenerateRowLine();
                    GenerateRow().Init(item.DisplayName(), icon, Color.black, Color.white, !model.Algo, notInTime);
                });
        }

        /// <summary>
        /// Mirrors the RenderReport walk as text for the language model. It ignores the algo flag
        /// and has no live palpation case, so those items go through the generic item row.
        /// </summary>
        private static string GeneratePromptReportDataString(ReportModel model)
        {
            var promptReportData = new PromptReportData();
            promptReportData.AddVitalInfos(model.VitalInfos);
            promptReportData.SetScenarioName(model.ScenarioName);
            promptReportData.SetTotalScore(model.TotalScore.ToString());
            promptReportData.AddAiDialog(model.AiChatHistory);

            // Section headers carry the numeric score here rather than the grade text used on
            // screen.
            model.IterateLinear(section => promptReportData.AddHeader(section.Title, section.Score),
                group => promptReportData.AddRowDiagnostic(group.DisplayName(), false, IconType.Action),
                (item, actionEvaluationNotInTime) =>
                {
                    var notInTime = item.Type != AssessmentItemType.Fail && actionEvaluationNotInTime;
                    promptReportData.AddRowDiagnostic(item.DisplayName(), notInTime,
                        item.Type.ToIconType());
                });
            return promptReportData.GeneratePromptString();
        }

        /// <summary>
        /// Fails with an error when the "summary" model cannot be obtained or no source prompt is
        /// marked IsSummary. The first matching prompt is the one used.
        /// </summary>
        private async UniTask<Res<string>> GenerateAiSummary(string promptStringData)
        {
            var model = _largeLanguageModelProvider.GetModel("summary");
            if (model.IsErr(out var modelError, out var summaryModel)) return modelError;
            var prompt = _dbRef.SourceLoader.Prompts.FirstOrDefault(p => p.IsSummary);
            if (prompt is null) return new Exception("Failed to find summary prompt base");

            // Strips the translate="no" attribute from tags, so `<b translate="no">` becomes
            // `<b>`, and then substitutes the report data for the {reportData} placeholder.
            var systemPrompt = Regex.Replace(prompt.PromptText, @"<(.*?) translate=""no"">", "<$1>")
                .Replace("{reportData}", promptStringData);
            summaryModel.AddSystemMessage(systemPrompt);

            // On failure a network-exception signal is dispatched, and the same error is still
            // returned to the caller, which logs it.
            var result = await summaryModel.Send(TextData.Get(360));
            if(result.IsErr(out var e))
                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(DiagnosticReportGenerator), e, nameof(GenerateAiSummary));
            return result;
        }

        /// <summary>
        ///     - CurrentScenarioModel is null
        ///     - No tracked action trigger is done
        /// </summary>
        private bool ReportUnavailable(DiagnosticController diagnosticController)
        {
            // The reset happens before the check, so an unavailable report still leaves the panel
            // cleared.
            _reportController.TotalReset();
            var actions = diagnosticController.CurrentScenarioModel?.AllTrackedActions;
            // A missing scenario model counts as unavailable. Otherwise the report is available as
            // soon as any trigger of any tracked action is done.
            return actions is null || !actions.SelectMany(x => x.Triggers).Any(y => y.IsDone);
        }

        /// <summary>
        /// Writes the HTML version of the report, and does nothing for a total score of zero or
        /// below.
        /// </summary>
        private static void GenerateHtml(ReportController reportController, string path, ReportModel model, Opt<string> aiSummary)
        {
            if (model.TotalScore <= 0) return; //fail
            Debug.Log("REPORT HTML START");

            var htmlCreator = new HtmlCreator(reportController.HtmlResources.GetCopy());

            // Title text 610 is used for algo reports and 289 for the others.
            var reportTitle = TextData.Get(model.Algo ? 610 : 289);
            htmlCreator.GenerateMainTitle(reportTitle, model.ScenarioName);

            // The stored date must be day/month/year with slashes, and ParseExact throws on
            // anything else. It is re-emitted with dots as separators.
            var dateOnlyString = DateTime.ParseExact(model.StatData.date, "dd'/'MM'/'yyyy", CultureInfo.InvariantCulture)
                .ToString("dd'.'MM'.'yyyy");
            htmlCreator.GenerateCurrentUser(model.Username,
                $"{TextData.Get(136)}: {dateOnlyString} {model.StatData.startTime}" +
                $" | {TextData.Get(351)}: {model.StatData.passedTime}" +
                $"<br>{model.ModeText}" +
                $" | {string.Join(", ", model.Specializations.Select(s => s.Name))}",
                model.PatientVitalInfo);

            // Only non-algo reports get the total score and, further down, the per-section summary
            // table.
            if (!model.Algo)
                htmlCreator.GenerateTotalScore(model.ScoreCounter);
            htmlCreator.AddAiSummary(aiSummary);

            if (model.Sections.Any() && !model.Algo)
            {
                htmlCreator.GenerateRowTitleShortDetailsWord(TextData.Get(291));
                htmlCreator.GenerateRowsSummary(model.Sections.Select(
                        section => new DocumentRowSummary
                        {
                            title1 = section.Title,
                            gradeText2 = section.GradeText(false),
                            grade5 = section.Score
                        })
                    .ToList());
            }

            // Algo reports get an empty detailed-report heading.
            htmlCreator.GenerateRowTitleDetialedReportWord(model.Algo ? string.Empty : TextData.Get(264));
            htmlCreator.SetTitleAction(TextData.Get(290));

            byte[] livePalpBytes = null;
            // An unreadable screenshot leaves livePalpBytes null. Live palpation items then fall
            // through to a plain text row, whereas the on-screen walk drops them.
            if (MightyFileHandler.ReadBytesFile(DirectoryPath.GetLivePalpScreenshotPath())
                .IsErr(out var e, out var bytes)) { }
            else
            {
                livePalpBytes = bytes;
            }
            
            var documentRows = new List<IDocumentRow>();
            model.IterateLinear(
                section =>
                {
                    documentRows.Add(new DocumentRowHeader
                    {
                        Title = section.Title,
                        GradeText = section.GradeText(model.Algo),
                        PercentColorCode = section.GradeHexColor(model.Algo)
                    });
                },
                group =>
                {
                    documentRows.Add(new DocumentRowText()
                    {
                        Description = group.DisplayName(),
                        IconType = IconType.Action,
                        NotInTime = false
                    });
                },
                (item, actionEvaluationNotInTime) =>
                {
                    if (item is LivePalpAssessmentItem lpItem && livePalpBytes != null)
                    {
                        documentRows.Add(new DocumentRowLivePalp
                        {
                            ScreenshotBytes = livePalpBytes,
                            StatsText = lpItem.StatsText
                        });
                        return;
                    }
                    
                    var notInTime = !model.Algo && item.Type != AssessmentItemType.Fail && actionEvaluationNotInTime;
                    // Algo reports pass None, so no item-type icon is chosen.
                    Opt<AssessmentItemType> itemType = model.Algo ? Opt<AssessmentItemType>.None() :
                        item.Type;
                    documentRows.Add(new DocumentRowText()
                    {
                        Description = item.DisplayName(),
                        IconType = itemType.ToIconType(),
                        NotInTime = notInTime
                    });
                });
            htmlCreator.GenerateRowsDetailedReport(documentRows);

            // Algo reports never include the AI dialog. Other reports include it only when chat
            // history exists.
            if (model.Algo)
            {
                htmlCreator.FormAlgo();
            }
            else if (model.AiChatHistory.Any())
            {
                htmlCreator.SetTitleAiDialog(TextData.Get(680));
                htmlCreator.AddAiDialog(model.AiChatHistory);
            }

            // The file is written at path plus ".html", while SetLastFilePath receives the path
            // without the extension.
            htmlCreator.Finish(path + ".html");

            Debug.Log("REPORT HTML END");

            reportController.SetLastFilePath(path);
        }

        /// <summary>
        /// A siblingIndex of -1 keeps the line where it was generated, and disableOnStart creates
        /// it hidden.
        /// </summary>
        private void GenerateRowLine(int siblingIndex = -1, bool disableOnStart = false)
        {
            var go = _reportController.GenerateCustomElement(UI.rowLinePrefab);
            // Resets the local position and rotation so the line sits at its parent's origin.
            go.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            if (siblingIndex != -1) go.SetSiblingIndex(siblingIndex);
            if (disableOnStart) go.gameObject.SetActive(false);
        }

        private Row GenerateRow()
        {
            var row = _reportController.GenerateCustomElement(UI.rowPrefab);
            row.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            return row;
        }

        private RowHeader GenerateRowHeader()
        {
            var rowHeader = _reportController.GenerateCustomElement(UI.rowHeaderPrefab);
            rowHeader.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            return rowHeader;
        }

        /// <summary>
        /// Adds nothing, not even the heading, when the model has no sections.
        /// </summary>
        private void RenderSummaryHeaders(ReportModel model)
        {
            if (!model.Sections.Any()) return;

            _reportController.GenerateCustomElement(UI.headingSummaryPrefab);
            foreach (var section in model.Sections)
            {
                var row = _reportController.GenerateCustomElement(UI.rowHeaderSummaryPrefab);
                row.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
                row.Init(section.TitleForSummary, section.GradeText(model.Algo), section.GradeHexColor(model.Algo));
                // Maps score to a star count: 90 gives 5, 75 gives 4, 50 gives 3, 30 gives 2, and
                // 29 gives 1. UI.bars is indexed by that count, so it is read at indices 1 to 5.
                var stars = section.Score switch
                {
                    >= 90 => 5,
                    >= 70 => 4,
                    >= 50 => 3,
                    >= 30 => 2,
                    _ => 1
                };
                row.UpdateIconBar(UI.bars[stars]);

                GenerateRowLine();
            }
        }

        /// <summary>
        /// Uploads the report under the scenario id, with specialization ids converted to strings.
        /// </summary>
        private async UniTask AddReportToStatisticsManager(ReportModel model)
            => await _statisticsDataCollector.AddReport(
                model.ScenarioId,
                model.Specializations.Select(s => s.Id.ToString()).ToArray(),
                model.StatData, false);
    }
}
