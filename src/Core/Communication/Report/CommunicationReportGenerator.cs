/*
 * Builds the end-of-scenario report from a ReportGenerationPayload in two flavors. Primary renders
 * summary headers, an optional AI summary and the AI chat history into the report UI. Algo renders
 * only the detailed rows and hides the circle and footer. Both reset the report controller through
 * SkipReport, build a ReportModel with the injected factory, and record statistics only when the
 * score is positive. Both end in FinishGeneration, which derives a file path, writes an HTML copy
 * and hands score and path to the debriefing controller. The UI rows, the AI prompt string and the
 * HTML rows are all produced by walking the model with IterateLinear, using separate section,
 * group and item callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Core.ArtificialIntelligence;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using static Core.Common.Extensions;
using Core.Debriefing;
using Core.Diagnostic.Data;
using Core.Diagnostic.Data.PromptReport;
using Core.Diagnostic.Data.Report;
using Core.ReportViewer;
using Core.Signals;
using Core.Statistics;
using Core.ReportViewer.Document;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Prompt = Core.Books.V2.Source.Prompt;

namespace Core.Communication.Report
{
  /// <summary>
  /// Instances come from the nested Zenject Factory, and every collaborator is supplied through the
  /// constructor.
  /// </summary>
  [UsedImplicitly]
  public class CommunicationReportGenerator
  {
    private readonly DebriefingController _debriefingController;
    private readonly StatisticsManager _statisticsManager;
    private readonly ReportController _reportController;
    private readonly LargeLanguageModelProvider _largeLanguageModelProvider;
    private readonly DbRef _dbRef;
    private readonly CommunicationModules _modules;
    private readonly ReportModel.Factory _reportModelFactory;

    /// <summary>
    /// Every prefab, icon and bar sprite used below is read from the report controller's resources
    /// each time this property is accessed.
    /// </summary>
    private ReportUiResources UI => _reportController.reportUiResources;

    [UsedImplicitly]
    public class Factory : PlaceholderFactory<CommunicationReportGenerator>
    {
    }

    public CommunicationReportGenerator(DebriefingController debriefingController,
      StatisticsManager statisticsManager, ReportController reportController,
      LargeLanguageModelProvider largeLanguageModelProvider, DbRef dbRef,
      CommunicationModulesProvider communicationModulesProvider, ReportModel.Factory reportModelFactory)
    {
      _debriefingController = debriefingController;
      _statisticsManager = statisticsManager;
      _reportController = reportController;
      _largeLanguageModelProvider = largeLanguageModelProvider;
      _dbRef = dbRef;
      // The modules are unwrapped once here, so they must already be available when the generator
      // is constructed.
      _modules = communicationModulesProvider.CommunicationModules.Unwrap();
      _reportModelFactory = reportModelFactory;
    }

    /// <summary>
    /// Generates and renders report.
    /// </summary>
    public async UniTask<(int score, string reportPath)> Primary(bool isOlympiad, ReportGenerationPayload payload)
    {
      // SkipReport resets the report UI before checking, so a skipped run still clears earlier
      // content; it returns score 0 and a null path.
      if (SkipReport())
        return (0, null);

      ReportModel model = _reportModelFactory.Create(payload);
      // The prompt string is built once and used twice: as input to the AI summary, and stored on
      // the report controller near the end.
      string promptStringData = GeneratePromptReportDataString(model);
      Opt<string> aiSummary = Opt<string>.None();
      // The AI summary and the statistics entry are both produced only here, so an olympiad run or
      // a zero score adds neither.
      if (model.TotalScore > 0 && !isOlympiad)
      {
        Res<string> aiSummaryRes = await GenerateAiSummary(promptStringData, _dbRef, _largeLanguageModelProvider);
        // On failure the error is only logged and aiSummary stays None, so the HTML gets no
        // summary while the rest of the report still renders.
        if (aiSummaryRes.IsErr(out Exception e, out string summary))
        {
          Debug.LogError($"[{nameof(CommunicationReportGenerator)}] Failed to generate AI summary: {e}");
        }
        else
        {
          aiSummary = summary;
          _debriefingController.SetAiSummary(summary);
          // The summary prefab's child at index 1 must carry the TextMeshProUGUI that shows the
          // text.
          _reportController.GenerateCustomElement<Transform>(UI.aiSummaryPrefab).GetChild(1)
            .GetComponent<TextMeshProUGUI>().text = summary;
        }
        await AddReportToStatisticsManager(model);
      }

      // Generate header.
      RenderSummaryHeaders(model);

      // Generate detailed report header.
      _reportController.GenerateCustomElement<GameObject>(UI.headingDetailedReportPrefab);

      // The calls create elements in this order: AI summary, summary headers, detailed-report
      // heading, detailed rows, then the AI dialog.
      RenderReport(model);

      if (model.AiChatHistory.Any())
      {
        // Generate AI dialog.
        _reportController.GenerateCustomElement<GameObject>(UI.subheadingAiDialogPrefab).transform.GetChild(0)
          .GetChild(0).GetComponent<TextMeshProUGUI>().text = TextData.Get(680);
        // Each question/answer pair gets a separator line before its question header and another
        // before its answer header.
        foreach ((string question, string answer) in model.AiChatHistory)
        {
          GenerateRowLine();
          GenerateRowHeader().Init($"{TextData.Get(481)}: {question}", Color.black);
          GenerateRowLine();
          GenerateRowHeader().Init($"{TextData.Get(482)}: {answer}", Color.black);
        }
      }

      _reportController.SetPromptReportData(promptStringData);
      // FinishGeneration runs after every UI element has been created, and its path is what
      // Primary returns.
      string path = FinishGeneration(model, aiSummary);

      return (model.TotalScore, path);
    }

    public async UniTask<int> Algo(ReportGenerationPayload payload)
    {
      // Algo has no AI summary, no summary headers and no chat history, and discards the path,
      // returning only the score.
      if (SkipReport())
        return 0;

      ReportModel model = _reportModelFactory.Create(payload);
      if (model.TotalScore > 0)
        await AddReportToStatisticsManager(model);

      RenderReport(model);
      FinishGeneration(model, Opt<string>.None());
      // This runs after rendering and HTML generation, so it acts on the finished report.
      _reportController.DisableCircleAndFooter();
      return model.TotalScore;
    }

    private bool SkipReport()
    {
      // The reset happens on every call, whatever the progress tracker decides.
      _reportController.TotalReset();
      return _modules.ProgressTracker.SkipReport();
    }

    /// <summary>
    /// Specialization ids are passed as strings, one per specialization, in model order.
    /// </summary>
    private async UniTask AddReportToStatisticsManager(ReportModel model) =>
      await _statisticsManager.AddReport(model.ScenarioId,
        model.Specializations.Select(s => s.Id.ToString()).ToArray(),
        model.StatData, false);

    private static string GeneratePromptReportDataString(ReportModel model)
    {
      PromptReportData promptReportData = new();
      promptReportData.AddVitalInfos(model.VitalInfos);
      promptReportData.SetScenarioName(model.ScenarioName);
      promptReportData.SetTotalScore(model.TotalScore.ToString());
      promptReportData.AddAiDialog(model.AiChatHistory);
      model.IterateLinear(
        section =>
        {
          string sectionName = section.Title;
          promptReportData.AddHeader(sectionName, section.Score);
        },
        group =>
        {
          string groupName = group.DisplayName();
          // Group rows are always added as warnings with the not-in-time flag off.
          promptReportData.AddRowDiagnostic(groupName, false, IconType.Warning);
        },
        (item, actionEvaluationNotInTime) =>
        {
          string categoryName = item.DisplayName();
          // The late flag applies only to non-Fail items. For example, a Pass item evaluated not
          // in time is flagged, while a Fail item never is.
          promptReportData.AddRowDiagnostic(categoryName,
            item.Type != AssessmentItemType.Fail && actionEvaluationNotInTime,
            item.Type.ToIconType());
        }
      );
      return promptReportData.GeneratePromptString();
    }

    private static async UniTask<Res<string>> GenerateAiSummary(string promptStringData, DbRef dbRef,
      LargeLanguageModelProvider largeLanguageModelProvider)
    {
      // A missing model or a missing summary prompt returns an error without any network call.
      // Only a failed Send dispatches the network exception signal.
      if (largeLanguageModelProvider.GetModel("summary").IsErr(out Exception e, out ApiLargeLanguageModel api))
        return e;

      Prompt basePrompt = dbRef.SourceLoader.Prompts.FirstOrDefault(p => p.IsSummary);
      if (basePrompt == null)
        return new Exception("Failed to find summary prompt base");
      // The regex removes the brackets and attribute from opening tags marked translate="no",
      // keeping the text between them. For example, <span translate="no"> becomes span; closing
      // tags are left unchanged. The {reportData} placeholder is then filled with the report
      // string.
      string prompt = Regex.Replace(basePrompt.PromptText, "<(.*?) translate=\\\"no\\\">", "$1")
        .Replace("{reportData}", promptStringData);
      // The filled prompt is set as the system message before the user message is sent.
      api.AddSystemMessage(prompt);

      Res<string> aiResponse = await api.Send(TextData.Get(360));
      if (aiResponse.IsErr(out Exception exception))
        Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(CommunicationReportGenerator), exception);

      // Success or failure is returned as-is; Primary logs failures.
      return aiResponse;
    }

    private string FinishGeneration(ReportModel model, Opt<string> aiSummary)
    {
      // The path has no extension; GenerateHtml appends ".html" for the file.
      string path = _statisticsManager.GeneratePath(model.StatData, false,
        model.ScenarioName, model.ScenarioId);
      GenerateHtml(_reportController, path, model, aiSummary);
      _debriefingController.SetScoreAndPath(model.TotalScore, path);
      return path;
    }

    private void RenderSummaryHeaders(ReportModel model)
    {
      // With no sections, neither the summary heading nor any summary row is created.
      if (!model.Sections.Any())
        return;

      _reportController.GenerateCustomElement<GameObject>(UI.headingSummaryPrefab);

      foreach (ReportSection section in model.Sections)
      {
        RowHeader rowHeader = _reportController.GenerateCustomElement<RowHeader>(UI.rowHeaderSummaryPrefab);
        // Each instantiated element has its local position and rotation reset, as in the other
        // Generate helpers.
        rowHeader.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        rowHeader.Init(text: section.TitleForSummary, percentage: section.GradeText(model.Algo),
          color: section.GradeHexColor(model.Algo));
        // The score picks a bar index: 75 gives 4, 30 gives 2 and 29 gives 1. Indices 1 to 5 are
        // used, so UI.bars needs at least six entries.
        rowHeader.UpdateIconBar(UI.bars[
          section.Score switch
          {
            >= 90 => 5,
            >= 70 => 4,
            >= 50 => 3,
            >= 30 => 2,
            _ => 1
          }]);

        GenerateRowLine();
      }
    }

    private void RenderReport(ReportModel model)
    {
      // The top header, score panel, user panel and score counters are filled before any rows are
      // generated.
      _reportController.FillTopHeader(model.ReportTitle, model.ScenarioName);
      _reportController.FillBottomScorePanel(model.Username, model.StatData, model.TotalScore);
      _reportController.FillUserStatusPanel(model.Username, model.StatData,
        TextData.Get(64) + ": " + string.Join(", ", model.Specializations.Select(s => s.Name)),
        model.ModeText, model.PatientVitalInfo);
      _reportController.SetScores(model.ScoreCounter);
      // Generate sub-header for actions.
      _reportController.GenerateCustomElement<GameObject>(UI.subheadingActionsPrefab);

      model.IterateLinear(section =>
        {
          GenerateRowLine();
          GenerateRowHeader().Init(text: section.Title, percentage: section.GradeText(model.Algo),
            color: section.GradeHexColor(model.Algo));
        },
        group =>
        {
          GenerateRowLine();
          GenerateRow().Init(group.DisplayName(), null, Color.black, Color.white, false, false);
        },
        (item, actionEvaluationNotInTime) =>
        {
          // Algo mode shows no icon. Otherwise an item type outside the three handled cases
          // throws.
          Sprite icon = model.Algo
            ? null
            : item.Type switch
            {
              AssessmentItemType.Pass => UI.iconPass,
              AssessmentItemType.WrongAnswer => UI.iconWrongAnswer,
              AssessmentItemType.Fail => UI.iconFail,
              _ => throw new ArgumentOutOfRangeException()
            };

          // Algo mode never shows the late marker, and Fail items never do either.
          bool notInTime = !model.Algo && item.Type != AssessmentItemType.Fail && actionEvaluationNotInTime;
          GenerateRowLine();
          GenerateRow().Init(item.DisplayName(), icon, Color.black, Color.white, !model.Algo, notInTime);
        }
      );
    }

    /// <summary>
    /// A siblingIndex of -1 leaves the line where it was generated; disableOnStart hides it right
    /// away.
    /// </summary>
    private void GenerateRowLine(int siblingIndex = -1, bool disableOnStart = false)
    {
      Transform rowLine = _reportController.GenerateCustomElement<Transform>(UI.rowLinePrefab);
      rowLine.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
      if (siblingIndex != -1)
        rowLine.SetSiblingIndex(siblingIndex);
      if (disableOnStart)
        rowLine.gameObject.SetActive(false);
    }

    private RowHeader GenerateRowHeader()
    {
      RowHeader rowHeader = _reportController.GenerateCustomElement<RowHeader>(UI.rowHeaderPrefab);
      rowHeader.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
      return rowHeader;
    }

    private Row GenerateRow()
    {
      Row row = _reportController.GenerateCustomElement<Row>(UI.rowPrefab);
      row.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
      return row;
    }

    private static void GenerateHtml(ReportController reportController, string path, ReportModel model,
      Opt<string> aiSummary)
    {
      // HTML is written only for positive scores, so SetLastFilePath at the end is skipped too.
      if (model.TotalScore <= 0)
        return;

      Debug.Log("REPORT HTML START");

      HtmlCreator htmlCreator = new(reportController.HtmlResources.GetCopy());

      string mainTitle = TextData.Get(model.Algo ? 610 : 289);
      htmlCreator.GenerateMainTitle(mainTitle, model.ScenarioName);
      // The stored date must be day/month/year with slashes, or ParseExact throws a
      // FormatException. It is rewritten with dots.
      string date = DateTime.ParseExact(model.StatData.date, "dd'/'MM'/'yyyy", CultureInfo.InvariantCulture)
        .ToString("dd'.'MM'.'yyyy");
      htmlCreator.GenerateCurrentUser(
        model.Username,
        TextData.Get(136) + ": " + date + " " +
        model.StatData.startTime + " | " +
        TextData.Get(351) + ": " + model.StatData.passedTime + "<br>" +
        model.ModeText + " | " + string.Join(", ", model.Specializations.Select(s => s.Name)),
        model.PatientVitalInfo);

      // The total score and the summary rows appear only outside Algo mode.
      if (!model.Algo)
        htmlCreator.GenerateTotalScore(model.ScoreCounter);

      htmlCreator.AddAiSummary(aiSummary);

      if (model.Sections.Any() && !model.Algo)
      {
        htmlCreator.GenerateRowTitleShortDetailsWord(TextData.Get(291));
        // Summary rows always use the non-algo grade text, which matches the !Algo guard above.
        htmlCreator.GenerateRowsSummary(model.Sections.Select(section => new DocumentRowSummary
        {
          title1 = section.Title,
          gradeText2 = section.GradeText(false),
          grade5 = section.Score
        }).ToList());
      }

      // In Algo mode the detailed-report title is an empty string.
      htmlCreator.GenerateRowTitleDetialedReportWord(model.Algo ? string.Empty : TextData.Get(264));

      htmlCreator.SetTitleAction(TextData.Get(290));
      List<IDocumentRow> documentRows = new();
      model.IterateLinear(section =>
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
          documentRows.Add(new DocumentRowText
          {
            Description = group.DisplayName(),
            IconType = IconType.Warning,
            NotInTime = false
          });
        },
        (item, actionEvaluationNotInTime) =>
        {
          bool notInTime = !model.Algo && item.Type != AssessmentItemType.Fail && actionEvaluationNotInTime;
          // In Algo mode the icon type is None, matching the icon-less UI rows.
          Opt<AssessmentItemType> iconType = model.Algo ? Opt<AssessmentItemType>.None() : item.Type;
          documentRows.Add(new DocumentRowText
          {
            Description = item.DisplayName(),
            IconType = iconType.ToIconType(),
            NotInTime = notInTime
          });
        }
      );
      htmlCreator.GenerateRowsDetailedReport(documentRows);

      // Algo output and the AI dialog never appear together; Algo takes precedence even when chat
      // history exists.
      if (model.Algo)
        htmlCreator.FormAlgo();
      else if (model.AiChatHistory.Any())
      {
        htmlCreator.SetTitleAiDialog(TextData.Get(680));
        htmlCreator.AddAiDialog(model.AiChatHistory);
      }

      htmlCreator.Finish($"{path}.html");
      Debug.Log("REPORT HTML END");

      // The controller receives the path without the ".html" extension.
      reportController.SetLastFilePath(path);
    }
  }

  /// <summary>
  /// Payload for report generation.
  /// IMPORTANT: This structure and Data structure should be included in report generation document.
  /// </summary>
  public class ReportGenerationPayload
  {
    /// <summary>
    /// All fields are readonly and assigned only in the constructor, so a payload cannot change
    /// after creation.
    /// </summary>
    public readonly DateTime StartDateTime;
    public readonly CaseMode CaseMode;
    public readonly ScenarioSelectorData SelectorData;
    public readonly bool Algo;
    public readonly string Username;
    public readonly ScenarioRuntimeData RuntimeData;

    public ReportGenerationPayload(DateTime startDateTime, CaseMode caseMode,
      ScenarioSelectorData selectorData, bool algo, string username, ScenarioRuntimeData runtimeData)
    {
      StartDateTime = startDateTime;
      CaseMode = caseMode;
      SelectorData = selectorData;
      Algo = algo;
      Username = username;
      RuntimeData = runtimeData;
    }
  }
}
