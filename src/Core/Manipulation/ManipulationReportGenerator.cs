/*
 * Builds the results report for a finished manipulation scenario, both as on-screen UI rows
 * through the report controller and as an HTML file. Primary and Algo follow the same path: they
 * reset the shared state, turn each scored answer into a row through FillRow, compute a percentage
 * score, store it in statistics, fill the header and status panels, and write the HTML through
 * GenerateDocuments only when the score is above zero. FillRow is where the pass, wrong and
 * not-completed tallies are updated and where an HTML row is added, either to the general list or
 * to the cycle list most recently opened by GenerateRowAction. Primary also handles Brayden
 * cycles: it captures their screenshots, then adds per-cycle visualizers, rows and a JSON dump,
 * and folds the cycle counts into the score. All of this lives in instance fields, so TotalReset
 * has to run first, and two reports built at the same time would mix their rows and tallies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Core.Bluetooth.CodeBase.BleModules;
using Core.Bluetooth.CodeBase.Managers;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Compression;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;
using Core.Bluetooth.CodeBase.Models.Report.Visualizers;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Debriefing;
using Core.ReportViewer;
using Core.ReportViewer.Document;
using Core.Statistics;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Core.Manipulation
{
    /// <summary>
    /// Unity component whose controllers are supplied by Zenject field injection, so those fields
    /// stay unset until the container injects this object.
    /// </summary>
    public class ManipulationReportGenerator : MonoBehaviour
    {
        /// <summary>
        /// Prefab instantiated once per Brayden cycle by SetupBraydenCycleResults.
        /// </summary>
        [SerializeField] 
        private BraydenCycleVisualizer cycleVisualizerPrefab;

        [Inject] 
        private ReportController _reportController;
        [Inject] 
        private StatisticsManager _statisticsManager;
        [Inject] 
        private IBleController _bleController;
        [Inject] 
        private DebriefingController _debriefingController;

        /// <summary>
        /// Shortcut to the prefabs and icons held by the report controller, read again on every
        /// access.
        /// </summary>
        private ReportUiResources UI => _reportController.reportUiResources;

        /// <summary>
        /// Title, subtitle and score are cached here while a report is built and read later by
        /// CreateHtmlReport. TotalReset does not clear them, so each run overwrites them before any
        /// document is written.
        /// </summary>
        private string _pdfTitle;
        private string _pdfSubtitle;
        private int _pdfTotalScore;
        
        /// <summary>
        /// Running row number shown as the "N. " prefix. It is reset per report and is not
        /// restarted for cycles, so cycle rows continue the numbering of the action rows.
        /// </summary>
        private int _rowBasicCount;

        private readonly List<IDocumentRow> _htmlRowsDetails = new List<IDocumentRow>();
        /// <summary>
        /// One inner list per Brayden cycle. GenerateRowAction appends a new list, and FillRow with
        /// cycleInfo true adds to the last one, so such rows need a cycle list to exist first.
        /// </summary>
        private readonly List<List<IDocumentRow>> _htmlCycleRowsDetails = new List<List<IDocumentRow>>();
        /// <summary>
        /// Set by SetPdfUserStatusPanel and used in the HTML user block.
        /// </summary>
        private string _pdfUserName;
        private string _pdfDetailsHtmlVersion;
        
        /// <summary>
        /// Tallies are incremented only by CalculateAnswers and then passed to statistics, the
        /// score panel and the HTML total.
        /// </summary>
        private int _totalScorePass;
        private int _totalScoreWrongAnswer;
        private int _totalScoreNotCompleted;
        private int _totalScoreNotInTime;

        /// <summary>
        /// Sibling position for the next cycle visualizer. It starts at 4 and grows by one per
        /// cycle, so visualizers are placed in cycle order at consecutive positions.
        /// </summary>
        private int _lastIndex = 4;

        /// <summary>
        /// Returns the score and the report path, or (0, null) when there are no answers or an
        /// exception escapes. answers[i] belongs to items[i], and an answer of 1 counts as correct.
        /// </summary>
        public async UniTask<(int, string)> Primary<T>(ScenarioSelectorData scenario, ContextData<T>.ReportInfo reportInfo, bool isCritical, List<BraydenCycle> braydenCycleResults, string userName) where T : IManipulationReportInfoItem
        {
            Debug.Log("[ManipulationReport] Started creating report...");

            // Runs before the empty check, so rows and tallies from a previous report are cleared
            // even when this call returns early.
            TotalReset();

            if (reportInfo.answers.Length == 0)
            {
                return new ValueTuple<int, string>(0, null);
            }

            try
            {
                Debug.Log("[ManipulationReport] Init base data: date, time, etc");
            
                var correctCounter = 0;
                var totalCounter = 0;
                
                Debug.Log("[ManipulationReport] Checking complex actions");
                var complexActionFirstStepHeading = string.Empty;
                // Both headings are created before the loop so they sit above every action row.
                _reportController.GenerateCustomElement<GameObject>(UI.headingDetailedReportPrefab);
                _reportController.GenerateCustomElement<GameObject>(UI.subheadingActionsPrefab);
                // The loop is bounded by items but also indexes answers, so answers must be at
                // least as long as items.
                for (var i = 0; i < reportInfo.items.Count; i++)
                {
                    var item = reportInfo.items[i];
                    var answer = reportInfo.answers[i];
                    var isCorrect = answer == 1;
                    var complexHeading = item.Heading;
                    var originalActionName = item.ActionLabel;

                    // With a user-selected mannequin, a mannequin-capable item stores its label as
                    // a marker and is reported normally. While the marker passes IsCorrect, later
                    // items are skipped until one with the same label (current culture, case
                    // ignored) appears; that item clears the marker and is reported. Example: A
                    // (mannequin), B, C, A reports A, skips B and C, then reports the second A.
                    if (scenario is { IsUserSelectedMannequin: true })
                    {
                        if (item.IsCanUseMannequin)
                        {
                            complexActionFirstStepHeading = originalActionName;
                        }
                        else if (complexActionFirstStepHeading.IsCorrect())
                        {
                            if (!string.Equals(item.ActionLabel, complexActionFirstStepHeading,
                                    StringComparison.CurrentCultureIgnoreCase)) continue;

                            complexActionFirstStepHeading = string.Empty;
                        }
                    }
                
                    // Only items with AnimationEndTime of zero or less are counted and shown.
                    // Other items produce neither a row nor a point.
                    if (item.AnimationEndTime <= 0)
                    {
                        if(isCorrect) correctCounter++;
                        totalCounter++;
                        Debug.Log("[ManipulationReport] FillRow for text: " + complexHeading);
                        FillRow(false, complexHeading, item.GetCorrectAnswer(), answer);
                    }
                }
            
                // Stays (0, 0) when there are no cycles, so the cycle branch in the score block is
                // skipped.
                var (cycleCorrect, cycleTotal) = new ValueTuple<int, int>(0,0);
                if (braydenCycleResults.IsCorrect())
                {
                    // Separator line between the action rows and the first cycle.
                    GenerateRowLine();
                    // Screenshots are captured before the cycle rows are built; CreateHtmlReport
                    // later reads them back by cycle index.
                    await GenerateBraydenCycleVisualizersForPdf(_bleController, braydenCycleResults);
                    (cycleCorrect, cycleTotal) = GenerateCycleResultToReport(_bleController, braydenCycleResults);
                }
            
                var score = 0;
                // A failure inside this block is only logged. The score stays 0, so the report is
                // still built, but statistics and documents are skipped.
                try
                {
                    Debug.Log("[ManipulationReport] Calculating grade...");
                    Debug.Log($"[ManipulationReport] CorrectCount: {correctCounter} TotalCount: {totalCounter}");

                    // Cycle items join the same pool as action items. Example: 5 of 6 actions plus
                    // 8 of 12 cycle items gives 13 of 18, which is 72.2 and rounds to 72.
                    if (cycleTotal != 0)
                    {
                        Debug.Log($"[ManipulationReport] CycleCorrectCount: {cycleCorrect} CycleTotalCount: {cycleTotal}");
                        correctCounter += cycleCorrect;
                        totalCounter += cycleTotal;
                    }
                
                    Debug.Log($"[ManipulationReport] Final: CorrectCount: {correctCounter} TotalCount: {totalCounter}");
                    // A critical error, or a run with nothing scored, forces the score to 0. Otherwise it is the rounded
                    // percentage, for example 7 correct of 9 gives 77.8, rounded to 78.
                    score = isCritical || totalCounter == 0 ? 0 : Mathf.RoundToInt(100 * (float)correctCounter / totalCounter);
                    Debug.Log($"[ManipulationReport] Result score: {score}");
                }
                catch (Exception e)
                {
                    Debug.LogError("[ManipulationReport] Exception when calculating score. Check next logs...: " + e);
                }
        
                Debug.Log("[ManipulationReport] Init statData");
                // The statistics item is built from the start time with score and mode. Totals are
                // attached only when the score is positive.
                StatisticsData.Item statData = new StatisticsData.Item(reportInfo.sTime)
                {
                    score = score,
                    mode = (int) reportInfo.mode
                };
            
                // The path is generated for every run, including a zero score, and is returned and
                // passed to debriefing even when no file is written.
                var path = _statisticsManager.GeneratePath(statData, false, scenario);
            
                // A zero score, whether from a critical error, no scored items or a failed
                // calculation, skips both statistics and document generation.
                if (score > 0)
                {
                    Debug.Log("[ManipulationReport] Run add report to statistics (non awaitable)");
                    statData.SetTotals(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted,
                        _totalScoreNotInTime);

                    // The call is awaited, so the panels below are filled only after the
                    // statistics call completes.
                    await _statisticsManager.AddReport(reportInfo.scenarioId,
                        reportInfo.specializationIds, statData);
                }

                Debug.Log("[ManipulationReport] Fill other status panels");
                // The on-screen header and the cached HTML title use the same localized text.
                _reportController.FillTopHeader(TextData.Get(289), TextData.Get(197) + ": " + scenario.name);
                _pdfTitle = TextData.Get(289);
                _pdfSubtitle = scenario.name;
                _reportController.FillBottomScorePanel("", statData, score);
                _pdfTotalScore = score;
                
                var specializations = scenario.GetFullLocalizedSpecializationsHeading();
                _reportController.FillUserStatusPanel(userName, statData, specializations, TextData.GetFullLocalizedTitle(reportInfo.mode));
                // Must run before GenerateDocuments, because it sets the user name and detail line
                // that CreateHtmlReport writes.
                SetPdfUserStatusPanel(userName, statData, specializations, TextData.GetFullLocalizedTitle(reportInfo.mode));
                // At this point the tallies include both action rows and cycle rows.
                _reportController.SetScore(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime);
            
                if (score > 0)
                {
                    Debug.Log("[ManipulationReport] Generate PDF and HTML docs");
                    GenerateDocuments(path, false);
                }
            
                Debug.Log("[ManipulationReport] Set score and path");
                // Debriefing receives the score and path whether or not a document was written.
                _debriefingController.SetScoreAndPath(score, path);
                Debug.Log("[ManipulationReport] Successfully finished!");
            
                return new ValueTuple<int, string>(score, path);
            }
            catch (Exception e)
            {
                Debug.LogError("[ManipulationReport] Unexpected exception when creating report. Check next logs...: " + e);
                return new ValueTuple<int, string>(0, null);
            }
        }

        /// <summary>
        /// The path has no extension: CreateHtmlReport appends ".html", while the controller stores
        /// the bare path. algo selects the Algo layout.
        /// </summary>
        private void GenerateDocuments(string path, bool algo)
        {
            CreateHtmlReport(path, algo);
            _reportController.SetLastFilePath(path);
        }
        
        /// <summary>
        /// Writes the HTML in a fixed order: title, user block, total score (not in algo mode),
        /// action rows, one block per cycle, then the algo form.
        /// </summary>
        private void CreateHtmlReport(string filePath, bool algo)
        {
            Debug.Log("REPORT HTML START");
            var htmlCreator = new HtmlCreator(_reportController.HtmlResources.GetCopy());
            htmlCreator.GenerateMainTitle(_pdfTitle, _pdfSubtitle);
            htmlCreator.GenerateCurrentUser(_pdfUserName, _pdfDetailsHtmlVersion);
        
            if (!algo)
            {
                htmlCreator.GenerateTotalScore(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime, _pdfTotalScore.ToString());
            }

            htmlCreator.GenerateRowTitleDetialedReportWord(algo ? "" : TextData.Get(264));
            htmlCreator.SetTitleAction(TextData.Get(290));
            htmlCreator.GenerateRowsDetailedReport(_htmlRowsDetails);
            
            // The cycle section is written only when at least one cycle list holds rows.
            if (_htmlCycleRowsDetails.Any(cycle => cycle.Count > 0))
            {
                // Each cycle list is paired with its index, and the index locates the screenshot
                // file for that cycle.
                foreach (var (cycle, i) in _htmlCycleRowsDetails
                             .Select((c, i) => (c, i)))
                {
                    var cycleInfoPath = DirectoryPath.GetBraydenCycleVisualizerPathByIndex(i);
                    var result = MightyFileHandler.ReadBytesFile(cycleInfoPath);

                    // If the read fails, the error is logged, and the cycle's title and rows are
                    // still written without the image.
                    if (result.IsErr(out var error, out var screenshotBytes))
                    {
                        Debug.LogError($"[{nameof(ManipulationReportGenerator)}] Failed to read brayden cycle visualization screenshot: {error}");
                    }
                    else
                    {
                        htmlCreator.AddBraydenCycleInfo(screenshotBytes);
                    }
                    // Cycle titles are 1-based: index 0 is shown as cycle 1.
                    htmlCreator.GenerateMiniTitleCustom($"{TextData.Get(543)} {i + 1}");
                    
                    htmlCreator.GenerateRowsDetailedReport(cycle);
                }
            }
            
            if (algo)
            {
                htmlCreator.FormAlgo();
            }

            htmlCreator.Finish(filePath + ".html");
            Debug.Log("REPORT HTML END");
        }

        /// <summary>
        /// Clears the per-report state. It also resets the visualizer position to 4, so each report
        /// places its first visualizer at the same sibling index.
        /// </summary>
        private void TotalReset()
        {
            _lastIndex = 4;
            _rowBasicCount = 0;
            _reportController.TotalReset();
            _htmlRowsDetails.Clear();
            _htmlCycleRowsDetails.Clear();
            _totalScorePass = 0;
            _totalScoreWrongAnswer = 0;
            _totalScoreNotCompleted = 0;
            _totalScoreNotInTime = 0;
        }

        /// <summary>
        /// For each cycle, this computes one result model per CycleResultType value, adds a
        /// visualizer, opens a new cycle row group, then adds one row per compression and one per
        /// breath, followed by a separator. It returns the correct and overall counts across all
        /// cycles, and saves a JSON summary at the end.
        /// </summary>
        private (int cycleCorrect, int cycleOverall) GenerateCycleResultToReport(IBleController bleController, List<BraydenCycle> braydenCycleResults)
        {
            var cycleCorrectAnswers = 0;
            var cycleOverallAnswers = 0;
            var braydenCyclesDto = new BraydenCyclesDto();
        
            for (int i = 0; i < braydenCycleResults.Count; i++)
            {
                BraydenCycle braydenCycle = braydenCycleResults[i];
                List<Core.Bluetooth.CodeBase.Models.Report.Models.CycleResultModel> models = new List<Core.Bluetooth.CodeBase.Models.Report.Models.CycleResultModel>();
                foreach (CycleResultType cycleResultType in Enum.GetValues(typeof(CycleResultType)))
                {
                    var model = bleController.SettingsManager.CycleManager.CalculateCycleResults(cycleResultType, braydenCycle);
                    models.Add(model);
                }

                // The visualizer is created before the cycle's row action and rows, at the
                // position held in _lastIndex.
                SetupBraydenCycleResults(i, models);
            
                // Called before the compression and breath dictionaries below are read.
                braydenCycle.FillCycleIfNeeded();
                var cycleDescription = CycleManager.GetCycleDescriptionByIndex(i, true);
                // Opens this cycle's HTML row list; this has to happen before the FillRow(true,
                // ...) calls below.
                GenerateRowAction(cycleDescription);
            
                var configManager = bleController.SettingsManager.ConfigManager;
                // Dictionary keys are compared with these counts. A key above the required count
                // is treated as an extra entry.
                var requiredCompressionsCount = configManager.GetParameterValue("CycleRequiredCompressionsCount");
                var requiredVentilationsCount = configManager.GetParameterValue("CycleRequiredVentilationsCount");
                
                var braydenCycleDto = new BraydenCycleDto();
                foreach (KeyValuePair<int, FullCompressionModel> pair in braydenCycle.FullCompressionModels)
                {
                    // Every compression adds to the overall count, including extras, but only
                    // correct ones within the required count add to the correct count. Example: 30
                    // required, 32 recorded and all correct gives 30 of 32.
                    cycleOverallAnswers++;
                
                    var index = pair.Key;
                    var fullCompression = pair.Value;
                    var finalText = BraydenReportManager.GetCompressionAnswerDescription(fullCompression);
                    var model = fullCompression.Compression;
                    // Status is 1 when correct, 0 when empty and -1 otherwise. FillRow maps these
                    // to pass, not completed and wrong.
                    var answerStatus = model.IsCorrect ? 1 : model.IsEmpty ? 0 : -1;

                    if (model.IsCorrect && pair.Key <= requiredCompressionsCount)
                    {
                        cycleCorrectAnswers++;
                    }

                    // An extra compression is prefixed with localized text and forced to -1, even
                    // when it was correct.
                    if (pair.Key > requiredCompressionsCount)
                    {
                        finalText = $"{TextData.Get(529)}{Environment.NewLine}{finalText}";
                        answerStatus = -1;
                    }
                    else if (model.IsEmpty)
                    {
                        finalText = $"{TextData.Get(530)}";
                    }
                
                    FillRow(true, $"{TextData.Get(495)}{index}", finalText, answerStatus);
                    // The DTO receives the same final text as the UI row.
                    braydenCycleDto.compressions.Add(new CompressionModelDto(finalText));
                }

                foreach (KeyValuePair<int, FullBreatheModel> pair in braydenCycle.FullBreatheModels)
                {
                    cycleOverallAnswers++;
                
                    var index = pair.Key;
                    var fullBreathe = pair.Value;
                    var breathe = fullBreathe.Inhalation;
                    var finalText = BraydenReportManager.GetBreatheAnswerDescription(fullBreathe);
                    var answerStatus = breathe.IsCorrect ? 1 : breathe.IsEmpty ? 0 : -1;
                
                    // Breaths follow the same rule as compressions, but use the ventilation count
                    // and their own empty text.
                    if (breathe.IsCorrect && pair.Key <= requiredVentilationsCount)
                        cycleCorrectAnswers++;
                
                    if (pair.Key > requiredVentilationsCount)
                    {
                        finalText = $"{TextData.Get(529)}{Environment.NewLine}{finalText}";
                        answerStatus = -1;
                    }
                    else if (breathe.IsEmpty)
                    {
                        finalText = $"{TextData.Get(531)}";
                    }
                    else
                    {
                        finalText = BraydenReportManager.GetBreatheAnswerDescription(fullBreathe);
                    }
                
                    FillRow(true, $"{TextData.Get(510)}{index}", finalText, answerStatus);
                    braydenCycleDto.breaths.Add(new BreathModelDto(finalText));
                }
                
                braydenCyclesDto.braydenCycles.Add(braydenCycleDto);
            
                // Separator line closing this cycle's block.
                GenerateRowLine();
            }
            // Written once, after all cycles are processed.
            SaveBraydenResultsToJson(braydenCyclesDto);
            return (cycleCorrectAnswers, cycleOverallAnswers);
        }

        /// <summary>
        /// Serializes the summary with indentation and writes brayden_report.json to the desktop
        /// folder. Any exception is logged and swallowed, so report building continues.
        /// </summary>
        private static void SaveBraydenResultsToJson(BraydenCyclesDto braydenCyclesDto)
        {
            try
            {
                var json = JsonConvert.SerializeObject(braydenCyclesDto, Formatting.Indented);
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The pattern is a verbatim string, so it matches the escaped text \r\n inside
                // JSON string values rather than real line breaks; the indentation is kept.
                json = json.Replace(@"\r\n", " ");
                System.IO.File.WriteAllText(UnixPath.Combine(folderPath, "brayden_report.json"), json);
                Debug.LogError($"[{nameof(ManipulationReportGenerator)}] BraydenResults: json saved: {json}");
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(ManipulationReportGenerator)}] BraydenResults: error saving json: {e}");
            }
          
        }

        /// <summary>
        /// Instantiates a visualizer for one cycle, places it at _lastIndex, then advances the
        /// index for the next cycle.
        /// </summary>
        private void SetupBraydenCycleResults(int index, List<Core.Bluetooth.CodeBase.Models.Report.Models.CycleResultModel> models)
        {
            var visualizer = _reportController.GenerateCustomElement<BraydenCycleVisualizer>(cycleVisualizerPrefab);
            visualizer.Setup(index, models, true);
            visualizer.transform.SetSiblingIndex(_lastIndex);
            _lastIndex++;
        }

        /// <summary>
        /// Adds the cycle's title row on screen and opens the HTML row list that later cycle rows
        /// are added to.
        /// </summary>
        private void GenerateRowAction(string titleText)
        {
            _reportController.GenerateCustomElement<RowAction>(UI.rowActionPrefab).Setup(titleText);
            _htmlCycleRowsDetails.Add(new List<IDocumentRow>());
        }

        /// <summary>
        /// With no BLE controller, nothing is captured, and CreateHtmlReport then logs the missing
        /// screenshots.
        /// </summary>
        private static async UniTask GenerateBraydenCycleVisualizersForPdf(IBleController bleController, List<BraydenCycle> cycleResults)
        {
            if(bleController == null) return;
            await bleController.CaptureCycleScreens(cycleResults);
        }

        /// <summary>
        /// Same flow as Primary, but with no mannequin filter, no cycles and no detailed-report
        /// heading. It uses a different localized title, returns only the score (0 on empty input
        /// or exception), and disables the circle and footer on success.
        /// </summary>
        public async UniTask<int> Algo<T>(ScenarioSelectorData currentScenario, ContextData<T>.ReportInfo reportInfo, bool isCritical, string userName) where T : IManipulationReportInfoItem
        {
            Debug.Log("[ManipulationReport] Started creating report...");

            TotalReset();

            if (reportInfo.answers.Length == 0)
            {
                return 0;
            }

            try
            {
                Debug.Log("[ManipulationReport] Init base data: date, time, etc");
            
                var correctCounter = 0;
                var totalCounter = 0;
                
                Debug.Log("[ManipulationReport] Checking complex actions");
                _reportController.GenerateCustomElement<GameObject>(UI.subheadingActionsPrefab);
                for (var i = 0; i < reportInfo.items.Count; i++)
                {
                    var item = reportInfo.items[i];
                    var answer = reportInfo.answers[i];
                    var isCorrect = answer == 1;
                    var complexHeading = item.Heading;
                
                    if (item.AnimationEndTime <= 0)
                    {
                        if(isCorrect) correctCounter++;
                        totalCounter++;
                        Debug.Log("[ManipulationReport] FillRow for text: " + complexHeading);
                        // In algo mode every row is neutral with Empty status, so every row is
                        // tallied as not completed, while the score still counts answers equal to
                        // 1.
                        FillRow(false, complexHeading, item.GetCorrectAnswer(), answer, true);
                    }
                }
            
                Debug.Log($"[ManipulationReport] CorrectCount: {correctCounter} TotalCount: {totalCounter}");
                var score = isCritical || totalCounter == 0 ? 0 : Mathf.RoundToInt(100 * (float)correctCounter / totalCounter);
                Debug.Log($"[ManipulationReport] Result score: {score}");
                
                StatisticsData.Item statData = new StatisticsData.Item(reportInfo.sTime)
                {
                    score = score,
                    mode = (int) reportInfo.mode
                };
            
                var path = _statisticsManager.GeneratePath(statData, false, currentScenario);
            
                if (score > 0)
                {
                    Debug.Log("[ManipulationReport] Run add report to statistics (non awaitable)");
                    statData.SetTotals(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted,
                        _totalScoreNotInTime);

                    await _statisticsManager.AddReport(reportInfo.scenarioId,
                        reportInfo.specializationIds, statData);
                }

                Debug.Log("[ManipulationReport] Fill other status panels");
                _reportController.FillTopHeader(TextData.Get(610), TextData.Get(197) + ": " + currentScenario.name);
                _pdfTitle = TextData.Get(610);
                _pdfSubtitle = currentScenario.name;
                _reportController.FillBottomScorePanel("", statData, score);
                _pdfTotalScore = score;
                
                var specializations = currentScenario.GetFullLocalizedSpecializationsHeading();
                _reportController.FillUserStatusPanel(userName, statData, specializations, TextData.GetFullLocalizedTitle(reportInfo.mode));
                SetPdfUserStatusPanel(userName, statData, specializations, TextData.GetFullLocalizedTitle(reportInfo.mode));
                _reportController.SetScore(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime);
            
                if (score > 0)
                {
                    Debug.Log("[ManipulationReport] Generate PDF and HTML docs");
                    GenerateDocuments(path, true);
                }
            
                Debug.Log("[ManipulationReport] Set score and path");
                _debriefingController.SetScoreAndPath(score, path);
                Debug.Log("[ManipulationReport] Successfully finished!");
                
                // Reached only on the success path; an exception skips it.
                _reportController.DisableCircleAndFooter();
                
                return score;
            }
            catch (Exception e)
            {
                Debug.LogError("[ManipulationReport] Unexpected exception when creating report. Check next logs...: " + e);
                return 0;
            }
        }
                
        /// <summary>
        /// Converts the stored date from dd/MM/yyyy (invariant culture) to a dotted form. A date in
        /// any other format throws, which the caller's catch turns into a zero result.
        /// </summary>
        private void SetPdfUserStatusPanel(string username, StatisticsData.Item statData, string specialization, string modeTitle)
        {
            var formattedDate = DateTime.ParseExact(statData.date, "dd'/'MM'/'yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("dd'.'MM'.'yyyy");
            var detailInfo = new StringBuilder();
            detailInfo.Append(TextData.Get(136) + ": " + formattedDate + " ");
            detailInfo.Append(statData.startTime + " | ");
            detailInfo.Append(TextData.Get(351) + ": " + statData.passedTime);
            detailInfo.Append(Environment.NewLine);
            detailInfo.Append(modeTitle + " | ");
            detailInfo.Append(specialization);
            
            // The HTML detail line uses a <br> break between the date/time part and the
            // mode/specialization part; only this version is stored.
            var detailInfoHtmlVersion = new StringBuilder();
            detailInfoHtmlVersion.Append(TextData.Get(136) + ": " + formattedDate + " ");
            detailInfoHtmlVersion.Append(statData.startTime + " | ");
            detailInfoHtmlVersion.Append(TextData.Get(351) + ": " + statData.passedTime);
            detailInfoHtmlVersion.Append("<br>");
            detailInfoHtmlVersion.Append(modeTitle + " | ");
            detailInfoHtmlVersion.Append(specialization);

            _pdfUserName = username;
            _pdfDetailsHtmlVersion = detailInfoHtmlVersion.ToString();
        }
        
                /// <summary>
                /// Maps the answer code to a status, icon and color, builds the rich-text line,
                /// numbers it, updates the tallies, adds a separator line and a UI row, then
                /// records an HTML row.
                /// </summary>
                private void FillRow(bool cycleInfo, string taskName, string correctAction, int code, bool algo = false)
        {
            Debug.Log("[ReportController] FillRowCourseOrManipulation...");
            Debug.Log($"[ReportController] Data for row -> " +
                      $"taskName: {taskName} " +
                      $"| correctAction: {correctAction} " +
                      $"| code: {code}");
            
            IconType iconType;
            Sprite iconSprite;
            AnswerStatus answerStatus;
            string hex;
            // Algo rows get a grey color, no icon and Empty status, whatever the code.
            if (algo)
            {
                answerStatus= AnswerStatus.Empty;
                iconType = IconType.Empty;
                iconSprite = null;
                hex = "727272";
            }
            else
            {
                // Any code other than -1 and 1, including 0, is shown as not completed with the
                // fail icon.
                switch (code)
                {
                    case -1:
                        answerStatus = AnswerStatus.WrongAnswer;
                        iconType = IconType.WrongAnswer;
                        iconSprite = UI.iconWrongAnswer;
                        hex = "D0307E";
                        break;
                    case 1:
                        answerStatus = AnswerStatus.Pass;
                        iconType = IconType.Pass;
                        iconSprite = UI.iconPass;
                        hex = "2EABA5";
                        break;
                    default:
                        answerStatus = AnswerStatus.Empty;
                        iconType = IconType.NotCompleted;
                        iconSprite = UI.iconFail;
                        hex = "D0307E";
                        break;
                }
            }

            // With no correct-action text, the colored task name alone becomes the line. If the
            // task name also fails IsCorrect, a fixed placeholder is used.
            if (correctAction.IsNullOrEmpty())
            {
                if (taskName.IsCorrect())
                {
                    taskName = $"<color=#{hex}>{taskName} </color>";
                    correctAction += $"<size=27>{taskName}</size>";
                }
                else
                {
                    correctAction = "{ПУСТОЙ}";
                }
            }
            else
            {
                // A task name that does not end in ?, !, . or : gets ": " after it before the line
                // break. Example: "Check pulse" becomes the colored name, ": ", a new line, then
                // the action. If the task name fails IsCorrect, the action text is used unchanged.
                if (taskName.IsCorrect() &&
                    !taskName.Last().Equals('?') &&
                    !taskName.Last().Equals('!') &&
                    !taskName.Last().Equals('.') &&
                    !taskName.Last().Equals(':'))
                {
                    taskName = $"<color=#{hex}>{taskName} </color>";
                    correctAction = $"<size=27>{taskName}</size>: " + Environment.NewLine + $"{correctAction}";
                }
                else if (taskName.IsCorrect())
                {
                    taskName = $"<color=#{hex}>{taskName} </color>";
                    correctAction =
                        $"<size=27>{taskName}</size>" + Environment.NewLine + $"{correctAction}";
                }
            }

            // Incremented before use, so the first row is numbered "1. ".
            _rowBasicCount++;
            var finalText = $"<color=#727272>{_rowBasicCount.ToString()}. </color>{correctAction}";
        
            CalculateAnswers(answerStatus);
            // Each row is preceded by its own separator line.
            GenerateRowLine();
            var row = GenerateRow();
            Debug.Log($"[ReportController] Init row for text: {finalText}");

            row.Init(finalText, iconSprite, Color.black, Color.white, 
                true, false);
        
            var rowHtml = new DocumentRowText
            {
                Description = finalText,
                IconType = iconType,
                NotInTime = false
            };
            
            // Cycle rows go to the most recently opened cycle list; all other rows go to the
            // general list.
            if (cycleInfo)    
                _htmlCycleRowsDetails.Last().Add(rowHtml);
            else
                _htmlRowsDetails.Add(rowHtml);
        }
                
        /// <summary>
        /// A sibling index of -1 leaves the line where it was instantiated; disableOnStart hides it
        /// after creation.
        /// </summary>
        private void GenerateRowLine(int siblingIndex = -1, bool disableOnStart = false)
        {
            var rowLineComponent = _reportController.GenerateCustomElement<Transform>(UI.rowLinePrefab);
            var rowLine = rowLineComponent;
            rowLine.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rowLineComponent.localScale = new Vector3(1, 1, 1);
            if (siblingIndex != -1) rowLine.SetSiblingIndex(siblingIndex);
            if (disableOnStart) rowLine.gameObject.SetActive(false);
        }
     
        /// <summary>
        /// Creates a row element reset to zero local position, identity rotation and unit scale.
        /// </summary>
        private Row GenerateRow()
        {
            var rowComponent = _reportController.GenerateCustomElement<Row>(UI.rowPrefab);
            rowComponent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rowComponent.transform.localScale = new Vector3(1, 1, 1);

            return rowComponent;
        }

        /// <summary>
        /// Empty and any unlisted status both count as not completed. WrongAnswer comes only from
        /// code -1 in non-algo rows.
        /// </summary>
        private void CalculateAnswers(AnswerStatus answerStatus)
        {
            switch (answerStatus)
            {
                case AnswerStatus.Pass:
                    _totalScorePass++;
                    break;
                case AnswerStatus.WrongAnswer:
                    _totalScoreWrongAnswer++;
                    break;
                case AnswerStatus.Empty:
                    _totalScoreNotCompleted++;
                    break;
                default:
                    _totalScoreNotCompleted++;
                    break;
            }
        }
    }
}
