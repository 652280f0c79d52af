/*
 * Builds the end-of-scenario report from a graded scenario, both as on-screen UI created through
 * the report controller and as an HTML document. Primary and Algo each start by clearing shared
 * state. They then call SetupTotalData for the header, score panels and statistics record, fill
 * the detailed sections, and pass a DocumentCreatorData to an HTML creator. Primary also gathers
 * text into _abcdePromptReportData, asks a language model for a summary, and renders pairs of UI
 * images to JPEG bytes through an off-screen camera and canvas. The prompt data and the capture
 * objects are single instances, so two runs in flight at once would share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Core.Abcde.Grading;
using Core.Abcde.Models;
using Core.Abcde.Models.Questions;
using Core.Abcde.Report.ReportEntry;
using Core.Abcde.Report.Html;
using Core.ArtificialIntelligence;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Physiology.Internal.Report;
using Core.ReportViewer;
using Core.Signals;
using Core.Statistics;
using Core.Debriefing;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Zenject;

namespace Core.Abcde.Report.ReportGenerator
{
    /// <summary>
    /// Scene component; the serialized fields are assigned in the inspector and the [Inject] fields
    /// are filled by Zenject before Primary or Algo can use them.
    /// </summary>
    public class AbcdeReportGenerator : MonoBehaviour
    {
        /// <summary>
        /// Holds the prefabs for every section root, header, summary block and report entry
        /// instantiated below.
        /// </summary>
        [SerializeField] private AbcdeReportUiResources ui;
        /// <summary>
        /// Canvas and camera are kept inactive except while ConvertImagePair is moving an image
        /// onto the canvas and rendering it.
        /// </summary>
        [SerializeField] private Transform captureCanvas;
        [SerializeField] private Camera captureCamera;

        [Inject] private readonly ReportController _reportController;
        [Inject] private readonly IStatisticsDataCollector _statisticsDataCollector;
        [Inject] private readonly DebriefingController _debriefingController;
        [Inject] private readonly IUserNameProvider _userNameProvider;
        [Inject] private readonly DbRef _dbRef;
        [Inject] private readonly LargeLanguageModelProvider _largeLanguageModelProvider;

        /// <summary>
        /// Collects scenario name, patient info, score, diagnostic groups, actions and questions
        /// across several methods, and is turned into the language-model prompt only once all of
        /// them are set.
        /// </summary>
        private readonly AbcdePromptReportData _abcdePromptReportData = new();
        

        #region UI

        /// <summary>
        /// Clears both the controller's UI and the prompt data, so a second report does not keep
        /// entries or prompt text from the previous one.
        /// </summary>
        private void TotalReset()
        {
            _reportController.TotalReset();
            _abcdePromptReportData.Clear();
        }

        /// <summary>
        /// Full report: totals, detailed sections, AI summary, captured images, then HTML, in that
        /// order because each step reads what the earlier ones produced.
        /// </summary>
        public async UniTask Primary(ScenarioState scenarioState, GradingManager gradingManager, CancellationToken cancellationToken)
        {
            TotalReset();

            // Runs before any totals or sections are read, so whatever it records on the grading
            // manager is in place when SetupTotalData and the section builders query it.
            gradingManager.SetDiagnosticCriticalErrors();

            // Passing false keeps the report title text and leaves the score circle and footer
            // enabled.
            var (userName, reportFilePathNoExtension) = await SetupTotalData(scenarioState.LaunchTime, scenarioState.CaseMode,
                scenarioState.Scenario, scenarioState.DiagnosticData.ScenarioRuntimeData, gradingManager, false, cancellationToken);

            // The summary header is created before the detailed sections so it sits above them;
            // the summary body is inserted after it later, once the model has answered.
            var aiSummaryHeader = _reportController.GenerateCustomElement<Transform>(ui.headerPrefab);
            aiSummaryHeader.GetChild(0).GetComponent<TextMeshProUGUI>().text = TextData.Get(693);

            // Must run before PreparePromptString, since it is what stores the diagnostic groups,
            // actions, diagnoses and questions in _abcdePromptReportData.
            var imageRoots = SetupDetailedDataReport(gradingManager, scenarioState);
            
            _abcdePromptReportData.PreparePromptString(scenarioState);
            _reportController.SetPromptReportData(_abcdePromptReportData.PromptString);

            // A failed summary does not stop the report: the header is removed, the error is
            // logged, and the HTML receives no summary.
            var generateAiSummaryResult = await GenerateAiSummary(_abcdePromptReportData.PromptString);
            if (generateAiSummaryResult.IsErr(out var exception, out var summary))
            {
                Destroy(aiSummaryHeader.gameObject);
                Debug.LogError($"[{nameof(AbcdeReportGenerator)}] Failed to generate AI summary: {exception}");
            }
            else
            {
                var aiSummary = _reportController.GenerateCustomElement<Transform>(ui.aiSummaryPrefab);
                aiSummary.GetChild(0).GetComponent<TextMeshProUGUI>().text = summary;
                // The sibling index is set explicitly because the element is generated after all
                // detailed sections and would otherwise land at the end.
                aiSummary.transform.SetSiblingIndex(aiSummaryHeader.GetSiblingIndex() + 1);
                _debriefingController.SetAiSummary(summary);
            }
            
            // Pairs are converted one at a time because every conversion reparents onto the same
            // capture canvas and retargets the same camera; the list keeps the order of the
            // complete actions.
            var imageBytesPairs = new List<(byte[] left, byte[] right)>();
            foreach (var (leftUiImage, rightUiImage) in imageRoots)
            {
                var imageBytesPair = await ConvertImagePair(leftUiImage, rightUiImage, cancellationToken);
                imageBytesPairs.Add(imageBytesPair);
            }
            
            var htmlCreator = new ReportHtmlCreator(new DocumentCreatorData(
                    userName,
                    scenarioState,
                    gradingManager,
                    reportFilePathNoExtension,
                    generateAiSummaryResult.Match(summary => (Opt<string>)summary, _ => Opt<string>.None()),
                    imageBytesPairs
                ),
                _reportController.HtmlAbcdeResources.GetCopy());
            htmlCreator.CreateReport();
        }

        /// <summary>
        /// Algorithm view: same totals step with algo set to true, but no AI summary, no prompt
        /// data sections and no image capture, so the image list passed on is null.
        /// </summary>
        public async UniTask Algo(ScenarioState scenarioState, GradingManager gradingManager, CancellationToken cancellationToken)
        {
            TotalReset();
            
            var (userName, reportFilePathNoExtension) = await SetupTotalData(scenarioState.LaunchTime, scenarioState.CaseMode,
                scenarioState.Scenario, scenarioState.DiagnosticData.ScenarioRuntimeData, gradingManager, true, cancellationToken);

            SetupDetailedDataAlgo(gradingManager, scenarioState.ScenarioData);

            var htmlCreator = new AlgoHtmlCreator(new DocumentCreatorData(
                    userName,
                    scenarioState,
                    gradingManager,
                    reportFilePathNoExtension,
                    Opt<string>.None(),
                    null
                ),
                _reportController.HtmlAbcdeResources.GetCopy());
            htmlCreator.CreateAlgo();
        }
        
        /// <summary>
        /// Gets the "summary" model, fills the summary prompt template with the report data, sets
        /// it as the system message and sends one fixed localized text as the user message.
        /// </summary>
        private async UniTask<Res<string>> GenerateAiSummary(string promptStringData)
        {
            // A missing model is returned as an error without dispatching the network signal.
            if (_largeLanguageModelProvider.GetModel("summary").IsErr(out var e, out var model))
                return e;

            // Uses the first loaded prompt flagged as summary; if none is flagged, an error is
            // returned.
            var promptBase = _dbRef.SourceLoader.Prompts.FirstOrDefault(p => p.IsSummary);
            if (promptBase == null)
                return new Exception("Failed to find summary prompt base");

            // Removes a trailing translate="no" attribute from tags, e.g. <b translate="no">
            // becomes <b>, keeping the tag name captured in $1.
            var preparedPrompt = Regex.Replace(promptBase.PromptText, @"<(.*?) translate=\""no\"">", "<$1>");
            // Every {reportData} placeholder in the template receives the prepared prompt string.
            var prompt = preparedPrompt.Replace("{reportData}", promptStringData);
            
            model.AddSystemMessage(prompt);

            var modelMessageResult = await model.Send(TextData.Get(360));
            if (modelMessageResult.IsErr(out var sendMessageEx, out var message))
            {
                // Only send failures are broadcast as ExceptionInNetworkModulesSignal before being
                // returned to the caller.
                Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>()
                    .Dispatch(nameof(AbcdeReportGenerator), sendMessageEx, nameof(GenerateAiSummary));
                return sendMessageEx;
            }

            return Res<string>.Ok(message);
        }

        /// <summary>
        /// Fills the header, user status and bottom score panels, records a statistics entry, and
        /// returns the user name and the path generated for that entry.
        /// </summary>
        private async UniTask<(string userName, string reportFilePathNoExtension)> SetupTotalData(
            DateTime launchTime,
            CaseMode caseMode,
            ScenarioSelectorData scenario,
            ScenarioRuntimeData runtimeData,
            GradingManager grader,
            bool algo,
            CancellationToken cancellationToken)
        {
            // The algo flag picks one of two localized titles.
            _reportController.FillTopHeader(algo ? TextData.Get(610) : TextData.Get(289), scenario.name);
            _abcdePromptReportData.SetScenarioName(scenario.name);

            // The grade percent is scaled by 100, so 0.875 gives a score of 87.5; casts further
            // down truncate it to 87.
            var statData = new StatisticsData.Item(launchTime)
            {
                score = grader.CalculateTotalPercent() * 100d,
                mode = (int)caseMode
            };
            // The path is generated before the totals are set on statData, from the launch time,
            // score, mode and scenario already on it.
            var path = _statisticsDataCollector.GeneratePath(statData, false, scenario);

            var complete = grader.CalculateCompleteActions();
            var error = grader.CalculateErrorActions();
            var incomplete = grader.CalculateIncompleteActions();
            var notInTime = grader.CalculateNotInTimeActions();
            _reportController.SetScore(complete, error, incomplete, notInTime);
            // The same four counts go to both the on-screen score and the statistics item, so both
            // always agree.
            statData.SetTotals(complete, error, incomplete, notInTime);
            // Awaited so the report is stored before the caller continues; cancellation passes
            // through to the collector.
            await _statisticsDataCollector.AddReport(scenario.id, scenario.specializationIds, statData, false, cancellationToken);
            _debriefingController.SetScoreAndPath((int)statData.score, path);

            var specialization = scenario.GetFullLocalizedSpecializationsHeading();
            var patient = runtimeData.Patient;
            var bmi = patient.BMI;
            // Shown to the user and given to the prompt in the same form: the patient's info, then
            // the localized label and BMI after a vertical bar.
            var patientInfo = $"{patient.GetInfo()} | {TextData.Get(95)}: {bmi}";
            var score = (int)statData.score;
            
            _abcdePromptReportData.SetPatientInfo(patientInfo);
            _abcdePromptReportData.SetScore(score.ToString());

            var userName = _userNameProvider.UserName; 
            _reportController.FillUserStatusPanel(
                userName,
                statData,
                specialization,
                TextData.GetFullLocalizedTitle(caseMode),
                patientInfo
            );

            _reportController.FillBottomScorePanel(userName, statData, score);
            // The algorithm view hides the score circle and footer after the bottom panel has been
            // filled.
            if (algo)
                _reportController.DisableCircleAndFooter();
            
            return (userName, path);
        }

        /// <summary>
        /// Builds the report sections in this order: diagnostic data, diagnoses, complete,
        /// incomplete and unnecessary actions, then questions, because each GenerateCustomElement
        /// call appends after the previous one. It returns one image pair per complete action, in
        /// order.
        /// </summary>
        private List<(Transform leftUiImage, Transform rightUiImage)> SetupDetailedDataReport(GradingManager gradingManager, ScenarioState scenarioState)
        {
            var imageRoots = new List<(Transform, Transform)>();

            var diagnosticHeader = _reportController.GenerateCustomElement<Transform>(ui.headerPrefab);
            diagnosticHeader.GetChild(0).GetComponent<TextMeshProUGUI>().text = TextData.Get(264);
            // Entries go under the generated root's second child.
            var diagnosticContent = _reportController.GenerateCustomElement<Transform>(ui.diagnosticRootPrefab).GetChild(1);
            SetupDiagnosticDataReport(gradingManager, scenarioState, diagnosticContent);

            var reportUserActions = gradingManager.PhysiologyReportDataCooker.ReportActions;

            // Each report action falls into exactly one list: a snapshot and gradable means
            // complete, no snapshot means incomplete whatever Gradable is, and a snapshot but not
            // gradable means unnecessary.
            var completeUserActions = reportUserActions.Where(ra => ra.ActionSnapshot != null && ra.Gradable).ToList();
            var incompleteUserActions = reportUserActions.Where(ra => ra.ActionSnapshot is null).ToList();
            var unnecessaryUserActions = reportUserActions.Where(ra => ra.ActionSnapshot != null && !ra.Gradable).ToList();
            _abcdePromptReportData.SetPhysiologyActions(completeUserActions, incompleteUserActions, unnecessaryUserActions);
            _abcdePromptReportData.SetQuestions(scenarioState.ScenarioData.Diagnose, scenarioState.ScenarioData.Questions);

            var anyCompleteActions = completeUserActions.Any();
            var anyIncompleteActions = incompleteUserActions.Any();
            var anyUnnecessaryActions = unnecessaryUserActions.Any();
            var anyDiagnoses = scenarioState.ScenarioData.Diagnose.Any();
            var anyQuestions = scenarioState.ScenarioData.Questions.Any();

            // Apart from the diagnostic section, a section is created only if it has entries, so
            // an empty list leaves no empty heading.
            if (anyDiagnoses)
            {
                var diagnoses = _reportController.GenerateCustomElement<Transform>(ui.diagnosesRootPrefab).GetChild(1);
                var diagnosesArray = scenarioState.ScenarioData.Diagnose;

                // The index pairing numbers entries from 1 and marks the final one as last; with
                // three diagnoses the third gets number 3 and isLast true.
                foreach (var (diagnoseModel, j) in diagnosesArray.Select((q, i) => (q, i)))
                {
                    var isLast = j == diagnosesArray.Count - 1;
                    ReportEntryBuilderForQuestions.InitQuestion(Instantiate(ui.reportEntryPrefab, diagnoses, false), diagnoseModel, j + 1, isLast);
                }
            }
            
            if (anyCompleteActions)
            {
                var reportEntryRoot = _reportController.GenerateCustomElement<Transform>(ui.userActionsRootPrefab).GetChild(1);
                foreach (var (completeActionModel, j) in completeUserActions.Select((a, i) => (a, i)))
                {
                    var isLast = j == completeUserActions.Count - 1;
                    var images = ReportEntryBuilderForComplete.InitCompleteAbcdeAction(
                        Instantiate(ui.reportEntryPrefab, reportEntryRoot, false),
                        completeActionModel, j + 1,
                        gradingManager.PhysiologyReportDataCooker,
                        isLast);
                    // Only complete actions return image roots, so the pair count equals
                    // completeUserActions.Count.
                    imageRoots.Add(images);
                }
            }

            if (anyIncompleteActions)
            {
                var reportEntryRoot =
                    _reportController.GenerateCustomElement<Transform>(ui.incompleteActionsRootPrefab).GetChild(1);
                foreach (var (incompleteActionModel, j) in incompleteUserActions.Select((a, i) => (a, i)))
                {
                    var isLast = j == incompleteUserActions.Count - 1;
                    ReportEntryBuilderForIncomplete.InitIncompleteAbcdeAction(
                        Instantiate(ui.reportEntryPrefab, reportEntryRoot, false),
                        incompleteActionModel, j + 1, isLast);
                }
            }

            if (anyUnnecessaryActions)
            {
                var reportEntryRoot =
                    _reportController.GenerateCustomElement<Transform>(ui.unnecessaryActionsRootPrefab).GetChild(1);
                foreach (var (unnecessaryActionModel, j) in unnecessaryUserActions.Select((a, i) => (a, i)))
                {
                    var isLast = j == unnecessaryUserActions.Count - 1;
                    ReportEntryBuilderForComplete.InitUnnecessaryAbcdeAction(
                        Instantiate(ui.reportEntryPrefab, reportEntryRoot, false),
                        unnecessaryActionModel, j + 1,
                        isLast);
                }
            }

            if (anyQuestions)
            {
                var questions = _reportController.GenerateCustomElement<Transform>(ui.questionsRootPrefab).GetChild(1);
                var questionsArray = scenarioState.ScenarioData.Questions;

                foreach (var (questionModel, j) in questionsArray.Select((q, i) => (q, i)))
                {
                    var isLast = j == questionsArray.Count - 1;
                    ReportEntryBuilderForQuestions.InitQuestion(Instantiate(ui.reportEntryPrefab, questions, false), questionModel, j + 1, isLast);
                }
            }


            return imageRoots;
        }

        /// <summary>
        /// Places each group entry followed by its item entries in one flat content list, and also
        /// stores the groups in the prompt data.
        /// </summary>
        private void SetupDiagnosticDataReport(GradingManager gradingManager, ScenarioState scenarioState, Transform diagnosticContent)
        {
            var diagnosticGroups = gradingManager.DiagnosticReportDataCooker.Groups;
            _abcdePromptReportData.SetReportDiagnosticGroup(diagnosticGroups);

            ReportEntryViewController lastController = null;
            
            foreach (var diagnosticGroup in diagnosticGroups)
            {
                lastController = ReportEntryBuilderForDiagnostic.InitDiagnosticGroup(
                    Instantiate(ui.reportEntryPrefab, diagnosticContent, false),
                    diagnosticGroup);
                
                foreach (var diagnosticGroupItem in diagnosticGroup.Items)
                {
                    lastController = ReportEntryBuilderForDiagnostic
                        .SetupDiagnosticGroupItem(Instantiate(ui.reportEntryPrefab, diagnosticContent, false),
                            diagnosticGroupItem,
                            scenarioState,
                            gradingManager.DiagnosticReportDataCooker);
                }
            }
            
            // One empty line is added after the very last entry; with no groups nothing was
            // created and the null check skips it.
            lastController?.CreateEmptyLine();
        }

        /// <summary>
        /// Captures the right image at a fixed 600x350, then the left image at 1018 wide with its
        /// current layout height, each by moving it onto the capture canvas, anchoring its top-left
        /// corner at the canvas's top-left, and rendering with the capture camera.
        /// </summary>
        private async UniTask<(byte[] left, byte[] right)> ConvertImagePair(Transform leftUiImage, Transform rightUiImage, CancellationToken cancellationToken)
        {
            captureCamera.gameObject.SetActive(true);
            captureCanvas.gameObject.SetActive(true);
            
            var originalParent = rightUiImage.parent;
            rightUiImage.SetParent(captureCanvas, false);

            var rightRect = rightUiImage.GetComponent<RectTransform>();
            const int rightDesiredWidth = 600;
            const int rightDesiredHeight = 350;
            rightRect.anchorMin = new Vector2(0, 1);
            rightRect.anchorMax = new Vector2(0, 1);
            rightRect.pivot = new Vector2(0, 1);
            rightRect.anchoredPosition3D = Vector2.zero;
            
            // Waits one frame so the reparented layout is applied before the camera renders it.
            await UniTask.NextFrame(cancellationToken, true);
            var rightBytes = await Capture(rightDesiredWidth, rightDesiredHeight, cancellationToken);
            
            // The image goes back under its original parent and its pivot returns to the center;
            // the anchors stay top-left.
            rightUiImage.SetParent(originalParent, false);
            rightRect.pivot = new Vector2(.5f, .5f);

            var leftOriginalParent = leftUiImage.parent;
            // The left image's sibling index is saved so it returns to the same position among its
            // siblings.
            var leftOriginalIndex = leftUiImage.GetSiblingIndex();
            var leftRect = leftUiImage.GetComponent<RectTransform>();
            leftUiImage.SetParent(captureCanvas, false);
            leftRect.anchorMin = new Vector2(0, 1);
            leftRect.anchorMax = new Vector2(0, 1);
            leftRect.pivot = new Vector2(0, 1);
            leftRect.anchoredPosition3D = Vector3.zero;
            // Scale is reset to 1 so the captured pixel size matches the rect size.
            leftUiImage.transform.localScale = Vector3.one;

            var width = 1018;
            // With both anchors at one point, this sets sizeDelta.x to 1018; the height is read
            // from sizeDelta.y as it stands, so a 400-high rect captures at 1018x400.
            leftRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            Vector2 sizeDelta = leftRect.sizeDelta;

            await UniTask.NextFrame(cancellationToken, true);
            var leftBytes = await Capture((int)sizeDelta.x, (int)sizeDelta.y, cancellationToken);

            leftUiImage.SetParent(leftOriginalParent, false);
            leftUiImage.SetSiblingIndex(leftOriginalIndex);
            leftRect.pivot = new Vector2(.5f, .5f);

            // The camera and canvas are turned off again only after both captures finish.
            captureCamera.gameObject.SetActive(false);
            captureCanvas.gameObject.SetActive(false);
            
            return (leftBytes, rightBytes);
        }
        
        /// <summary>
        /// Renders one frame of the capture camera into a new render texture of the given size,
        /// reads it back and returns it as JPEG bytes.
        /// </summary>
        private async UniTask<byte[]> Capture(int width, int height, CancellationToken cancellationToken)
        {
            try
            {
                // Has colour and a depth-stencil buffer; the size sets the output image size
                // directly.
                var renderTexture = new RenderTexture(width, height, GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.D32_SFloat_S8_UInt);
                captureCamera.targetTexture = renderTexture;

                // The frame wait lets the camera draw into the new target before its pixels are
                // read.
                await UniTask.NextFrame(cancellationToken, true);

                var texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false, false);
                var oldRenderTexture = RenderTexture.active;
                // ReadPixels reads from the active render texture, so it is swapped in and the
                // previous one restored right after.
                RenderTexture.active = renderTexture;
                texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                texture.Apply();
                RenderTexture.active = oldRenderTexture;

                var bytes = texture.EncodeToJPG();
                // The camera is detached from the target texture so later frames do not draw into
                // it; both textures are then released.
                captureCamera.targetTexture = null;
                renderTexture.Release();
                Destroy(renderTexture);
                Destroy(texture);
                return bytes;
            }
            catch (Exception e)
            {
                // Any exception, cancellation included, is logged and gives an empty byte array
                // rather than being thrown to the caller.
                Debug.LogError($"[{nameof(AbcdeReportGenerator)}] Error in Capture: {e}");
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Algorithm variant of the detailed sections: diagnostic data, optional diagnoses, user
        /// actions, optional questions, all built with the Algo entry builders and none stored in
        /// the prompt data.
        /// </summary>
        private void SetupDetailedDataAlgo(GradingManager grader, ScenarioData scenarioData)
        {
            var diagnosticContent = _reportController.GenerateCustomElement<Transform>(ui.diagnosticRootPrefab).GetChild(1);
            SetupDiagnosticDataAlgo(grader, diagnosticContent);
            if (scenarioData.Diagnose.Any())
            {
                var diagnosesRoot = _reportController.GenerateCustomElement<Transform>(ui.diagnosesRootPrefab).GetChild(1);
                var diagnosesArray = scenarioData.Diagnose;
                foreach (var (question, j) in diagnosesArray.Select((q, i) => (q, i)))
                {
                    var isLast = j == diagnosesArray.Count - 1;
                    ReportEntryBuilderForQuestions.InitQuestionAlgo(
                        Instantiate(ui.reportEntryPrefab, diagnosesRoot, false),
                        question, j + 1, isLast);
                }
            }

            // The actions section is created even when the filtered list is empty.
            var phyActionsRoot =_reportController.GenerateCustomElement<Transform>(ui.userActionsRootPrefab).GetChild(1);
            // Keeps only actions with a grading model, unlike the report view, which sorts them by
            // snapshot and gradable flag.
            var actionsList = grader.PhysiologyReportDataCooker.ReportActions.Where(ra => ra.GradingModel != null).ToList();
            foreach (var (action, j) in actionsList.Select((a, i) => (a, i)))
            {
                var isLast = j == actionsList.Count - 1;
                ReportEntryBuilderForPhysiologyAlgo.InitAlgoAction(
                    Instantiate(ui.reportEntryPrefab, phyActionsRoot, false),
                    action, j + 1, isLast);
            }

            if (scenarioData.Questions.Any())
            {
                var questions = _reportController.GenerateCustomElement<Transform>(ui.questionsRootPrefab).GetChild(1);
                var questionsArray = scenarioData.Questions;
                foreach (var (question, j) in questionsArray.Select((q, i) => (q, i)))
                {
                    var isLast = j == questionsArray.Count - 1;
                    ReportEntryBuilderForQuestions.InitQuestionAlgo(
                        Instantiate(ui.reportEntryPrefab, questions, false),
                        question, j + 1, isLast);
                }
            }
        }

        /// <summary>
        /// Same flat group-then-items layout as SetupDiagnosticDataReport, but with the Algo
        /// builders, no scenario state and no prompt data.
        /// </summary>
        private void SetupDiagnosticDataAlgo(GradingManager gradingManager, Transform diagnosticContent)
        {
            var diagnosticGroups= gradingManager
                .DiagnosticReportDataCooker
                .Groups;

            ReportEntryViewController lastController = null;
            
            foreach (var diagnosticGroup in diagnosticGroups)
            {
                lastController = ReportEntryBuilderForDiagnosticAlgo.InitDiagnosticGroupAlgo(
                    Instantiate(ui.reportEntryPrefab, diagnosticContent, false),
                    diagnosticGroup);
                
                foreach (var item in diagnosticGroup.Items)
                {
                    lastController = ReportEntryBuilderForDiagnosticAlgo
                        .SetupDiagnosticGroupItemAlgo(Instantiate(ui.reportEntryPrefab, diagnosticContent, false), item);
                }
            }
            
            // As in the report variant, only the final entry gets a trailing empty line, and none
            // is added when there are no groups.
            lastController?.CreateEmptyLine();
        }
        #endregion
    }
}
