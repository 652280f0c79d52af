/*
 * Builds the end-of-run report for a scenario. It walks the estimator's groups and actions and
 * creates, through the report controller, a header per group and one UI row per text line of each
 * action. Those rows are mirrored into a flat list for the HTML file. It then scores the run,
 * stores the statistics item, writes the HTML and hands score and path to the debriefing
 * controller. Primary and Algo drive the same steps; the algo variant marks every answer as passed
 * and blanks group grades. All tallies live in instance fields that TotalReset clears at the start
 * of each run, so row filling must finish before statistics are built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Modules.Type3.Estimate;
using Modules.Type3.Estimate.Report;
using Core.Books;
using Core.Books.V2;
using Core.Debriefing;
using Core.ReportViewer;
using Core.ReportViewer.Document;
using Core.Statistics;
using TMPro;
using UnityEngine;
using Zenject;
using Cysharp.Threading.Tasks;
using Core.Common;

namespace Core.Type3
{
    /// <summary>
    /// Needs its three injected services before Primary or Algo runs. Both entry points share and
    /// reset the same fields, so one instance builds one report at a time.
    /// </summary>
    public class Type3ReportGenerator: MonoBehaviour
    {
        [Inject] private ReportController _reportController;
        [Inject] private DebriefingController _debriefingController;
        [Inject] private StatisticsManager _statisticsManager;
        
        /// <summary>
        /// Flat list, in display order, of group headers (DocumentRowHeader) and line rows
        /// (DocumentRowText) that CreateHtmlReport renders. Each header entry is added with empty
        /// grade text and replaced in place by UpdateCurrentRowHeader once its actions are scored.
        /// </summary>
        private readonly List<IDocumentRow> _pdfRowsDetails = new List<IDocumentRow>();
        /// <summary>
        /// Lookup order used by GetIconTypeBySprite to turn a row's sprite back into an icon type;
        /// the first type whose sprite matches wins.
        /// </summary>
        private readonly IconType[] _iconTypes = new [] {IconType.NotInTimeLimited, IconType.Completed, IconType.NotCompleted, IconType.Mistakes};

        //Additional for statistics
        private int _completed;
        /// <summary>
        /// These counters, together with _completed, are per-action tallies taken from each
        /// action's ReportErrorCode in FillRowData; _total counts every action and is the divisor
        /// of the score.
        /// </summary>
        private int _notCompleted;  
        private int _notInOrder;
        private int _mistakes;
        private int _total;
        /// <summary>
        /// Second part of a line's number: the lines numbered under the current group header, reset
        /// when a new header is started.
        /// </summary>
        private int _rowBasicCount;
        /// <summary>
        /// First part of a line's number: how many group headers have been created this run.
        /// </summary>
        private int _rowHeaderCount;
        /// <summary>
        /// Per-line tallies, one step for each icon row drawn in FillRowType3, unlike the
        /// per-action counters above. They feed SetScore, SetTotals and the HTML score block.
        /// </summary>
        private int _totalScorePass;
        private int _totalScoreWrongAnswer;
        private int _totalScoreNotCompleted;
        /// <summary>
        /// Counts icon rows whose not-in-time mark was set at the moment of counting, before the
        /// later adjustment in FillRowType3.
        /// </summary>
        private int _totalScoreNotInTime;
        
        //Additional to PDF, HTML
        private string _pdfTitle;
        /// <summary>
        /// Texts collected during a run and read only by CreateHtmlReport, so they must be set
        /// before GenerateDocuments.
        /// </summary>
        private string _pdfSubtitle;
        private string _pdfUserName;
        private string _pdfDetailsHtmlVersion;
        private int _pdfTotalScore;
        
        //calculations
        private bool _isCategoryDefined;
        /// <summary>
        /// Running sum and count of the grades of the current group's actions;
        /// UpdateCurrentRowHeader shows their rounded mean, and _isCategoryDefined marks that a
        /// grade has been added since the last reset.
        /// </summary>
        private int _gradeSumFromAmountRows;
        private int _gradeSum;
        
        //UI
        private RowHeader _currentRowHeader;
        /// <summary>
        /// Index in _pdfRowsDetails of the current group's header entry, so that entry can be
        /// replaced once its grade is known.
        /// </summary>
        private int _headerNumPos;
        
        /// <summary>
        /// Read through the report controller on every use, so the controller must be injected
        /// before any row is built.
        /// </summary>
        private ReportUiResources UI => _reportController.reportUiResources;

        /// <summary>
        /// Clears the controller's report, the HTML row list and all counters so each run starts
        /// from zero. The grade averaging fields, the current header and _headerNumPos are left for
        /// FillRowHeader to reset.
        /// </summary>
        private void TotalReset()
        {
            _reportController.TotalReset();
            _pdfRowsDetails.Clear();
            
            _completed = 0;
            _notCompleted = 0;  
            _notInOrder = 0;
            _mistakes = 0;
            _total = 0;
            _rowBasicCount = 0;
            _rowHeaderCount = 0;
            _totalScorePass = 0;
            _totalScoreWrongAnswer = 0;
            _totalScoreNotCompleted = 0;
            _totalScoreNotInTime = 0;
        }
        
        //MARK: Universal type report generation
        
        public async UniTask Primary(CancellationToken token, ScenarioSelectorData scenario, string username, Estimator estimator, DateTime startTime, CaseMode mode)
        {
            // Any exception is caught and logged below, and the method then returns normally with
            // the remaining steps skipped. This includes an OperationCanceledException from the
            // token during AddReport and a FormatException from the date parse.
            try
            {
                TotalReset();
                Debug.Log("[ReportManager] Fill row data");
                // Must run before GenerateStatistics, because it both builds the rows and fills
                // the counters the score is computed from.
                FillRowData(estimator, false);
                
                _reportController.FillTopHeader(TextData.Get(289), scenario.name);
                
                _pdfTitle = TextData.Get(289);
                _pdfSubtitle = scenario.name;
                
                Debug.Log("[ReportManager] Generate statistics");
                var statData = GenerateStatistics(scenario.name, startTime, (int)mode);
                
                // A run with no action rows stops here, so nothing is saved, no HTML is written and the
                // debriefing controller never gets a score or path.
                if (_total == 0)
                {
                    return;
                }
                
                Debug.Log("[ReportManager] Fill panels and prepare data");
                // The score is truncated to an int here and below, so 70.9 becomes 70 in the
                // panel, the HTML and the debriefing.
                _reportController.FillBottomScorePanel("", statData, (int)statData.score);
                _pdfTotalScore = (int)statData.score;

                Debug.Log("[ReportManager] Fill user status panel");
                
                var spec = scenario.GetFullLocalizedSpecializationsHeading();
                _reportController.FillUserStatusPanel(username, statData, spec, TextData.GetFullLocalizedTitle(mode));
                // Fills the user name and the details line used by the HTML header; it parses
                // statData.date and can throw.
                SetPdfUserStatusPanel(username, statData, spec, TextData.GetFullLocalizedTitle(mode));

                _reportController.SetScore(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime);
                
                Debug.Log("[ReportManager] Add report to statistics manager (non awaitable)");
                // The stored item gets the per-line totals on top of the per-action counts already
                // set in GenerateStatistics.
                statData.SetTotals(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime);
                await _statisticsManager.AddReport(scenario.id, scenario.specializationIds, statData, false, token);

                // Path without extension: CreateHtmlReport appends .html, and the controller keeps
                // this bare path as the last file path.
                var path = _statisticsManager.GeneratePath(statData, false, scenario);
                
                Debug.Log("[ReportManager] Generate PDF and HTML docs");
                GenerateDocuments(path, false);
                
                // Reached only after the report is saved and the HTML written, so a failure
                // earlier leaves the debriefing without score or path.
                _debriefingController.SetScoreAndPath((int)statData.score, path);
                Debug.Log("[ReportManager] Successfully created report");
            }
            catch (Exception e)
            {
                Debug.LogError($"[ReportManager] Unexpected exception when generating report. Check next logs...: {e}");
            }
        }
        
        //MARK: ALGO type report generation
        
        public async UniTask Algo(CancellationToken token, ScenarioSelectorData scenario, string username, Estimator estimator, DateTime startTime, CaseMode mode)
        {
            try
            {
                TotalReset();
                Debug.Log("[ReportManager] Fill row data");
                // Same flow as Primary, but with algo set: every answer counts as passed, group
                // grades are blanked, the HTML leaves out the total score block, and the
                // controller's circle and footer are disabled after the files are written.
                FillRowData(estimator, true);
                _reportController.FillTopHeader(TextData.Get(610), scenario.name);
                
                _pdfTitle = TextData.Get(610);
                _pdfSubtitle = scenario.name;
                
                Debug.Log("[ReportManager] Generate statistics");
                var statData = GenerateStatistics(scenario.name, startTime, (int)mode);
                
                if (_total == 0)
                {
                    return;
                }
                
                Debug.Log("[ReportManager] Fill panels and prepare data");
                _reportController.FillBottomScorePanel("", statData, (int)statData.score);
                _pdfTotalScore = (int)statData.score;

                Debug.Log("[ReportManager] Fill user status panel");
                
                var spec = scenario.GetFullLocalizedSpecializationsHeading();
                _reportController.FillUserStatusPanel(username, statData, spec, TextData.GetFullLocalizedTitle(mode));
                SetPdfUserStatusPanel(username, statData, spec, TextData.GetFullLocalizedTitle(mode));

                _reportController.SetScore(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime);
                
                Debug.Log("[ReportManager] Add report to statistics manager (non awaitable)");
                statData.SetTotals(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime);
                await _statisticsManager.AddReport(scenario.id, scenario.specializationIds, statData, false, token);

                var path = _statisticsManager.GeneratePath(statData, false, scenario);
                
                Debug.Log("[ReportManager] Generate PDF and HTML docs");
                GenerateDocuments(path, true);
                
                _reportController.DisableCircleAndFooter();
                _debriefingController.SetScoreAndPath((int)statData.score, path);
                Debug.Log("[ReportManager] Successfully created report");
            }
            catch (Exception e)
            {
                Debug.LogError($"[ReportManager] Unexpected exception when generating report. Check next logs...: {e}");
            }
        }
        
        /// <summary>
        /// Score counts each out-of-order step as half a completed one. Example: 6 completed, 2 out
        /// of order, 10 total gives (6 + 1) / 10 * 100 = 70. With no rows _total is zero and the
        /// division gives NaN, not zero; the callers return early when there are no rows.
        /// </summary>
        private StatisticsData.Item GenerateStatistics(string scenarioName, DateTime startTime, int mode) => new StatisticsData.Item(startTime)
        {
            mode = mode,
            score = (((float)_completed + (float)_notInOrder/2) / (float)_total) * 100f,
            pdfName = scenarioName + ".pdf",
            total = _total,
            totalPass = _completed,
            totalWrongAnswers = _mistakes,
            totalNotCompleted = _notCompleted,
            totalNotInTime = _notInOrder
        };

        /// <summary>
        /// Adds the detailed report heading and the actions subheading. Then, for every estimator
        /// group, it adds one header and, per action, that action's line rows, tallying the action
        /// once by its code. Any code other than the three error codes counts as completed.
        /// FillRowHeader runs before each group's actions because UpdateCurrentRowHeader writes
        /// into the header entry it records.
        /// </summary>
        private void FillRowData(Estimator estimator, bool algo)
        {
            _reportController.GenerateCustomElement<GameObject>(UI.headingDetailedReportPrefab);
            _reportController.GenerateCustomElement<GameObject>(UI.subheadingActionsPrefab);
            
            estimator.Groups
                .Select(source => new ReportGroup(source))
                .ForEach(reportGroup =>
                {
                    FillRowHeader(reportGroup.GroupName);
                    reportGroup.ReportActions.ForEach(reportAction =>
                        {
                            // The title is both the text to split and, with a trailing newline,
                            // the fallback text; the action's percent is the grade fed to the
                            // group header.
                            FillRowType3(reportAction.title + "\n", reportAction.title, reportAction.actualAnswers, reportAction.percent, algo);
                            _total++;

                            switch (reportAction.code)
                            {
                                case ReportErrorCode.COMPLETED_WITH_ERROR:
                                    _mistakes++;
                                    break;
                                case ReportErrorCode.NO_COMPLETED:
                                    _notCompleted++;
                                    break;
                                case ReportErrorCode.COMPLETED_WITH_TIME_ERROR:
                                    _notInOrder++;
                                    break;
                                default:
                                    _completed++;
                                    break;
                            }
                        }
                    );
                });
        }

        /// <summary>
        /// Turns one action into rows. The expected text is split into lines, and each non-blank
        /// line becomes a numbered row; the reported answers supply the icon and status of every
        /// line that is not a title. Answers are first collected as (sprite, status, icon type,
        /// text) tuples, then matched to lines by text prefix, falling back to position. Each icon
        /// row is tallied through CalculateAnswers and may carry a not-in-time mark. After the last
        /// line the group header's grade is updated with this action's percent.
        /// </summary>
        private void FillRowType3(string taskName, string correctAction, List<ReportAnswer> actualAnswers, int grade, bool algo)
        {
            Debug.Log($"[REPORT] [FillRowType3] cycle started for => {taskName}");
            
            //Header row
            var overallStatus = AnswerStatus.NotCompleted;
            // Not-in-time mark carried from line to line: raised by an answer containing text 132
            // and cleared by a fail icon.
            var notInTimeCheckTotal = false;
            
            //Data - true text, status, name
            var correctAnswerEnumeration =
                new List<Tuple<Sprite, AnswerStatus, IconType, string>>();
             
            // Answers already matched to a line, so each answer is picked at most once by the two
            // text searches.
            var findedAndRegisteredAnswers = new List<Tuple<Sprite, AnswerStatus, IconType, string>>(); // Holds actual strings for check below
           
           actualAnswers.ForEach(it =>  // Could be action / subject
            {
                // In algo mode every answer becomes a passed row with a null sprite, whatever its
                // type.
                if (algo)
                {
                    correctAnswerEnumeration.Add(new Tuple<Sprite, AnswerStatus, IconType, string>(null, AnswerStatus.Pass, IconType.Completed, it.Text));
                    return;
                }

                switch (it.Type)
                { 
                    case ReportAnswerType.NONE:
                        break;
                    case ReportAnswerType.ERROR:
                        
                        // An error answer containing text 132 is not listed as an answer; it only
                        // raises the not-in-time mark.
                        if (it.Text.Contains(TextData.Get(132))){ //пропущенный шаг
                            notInTimeCheckTotal = true;
                        } else 
                        if (it.Text.Contains(TextData._418_НазначенСОшибкой))
                        {//непотенциальное действие
                            // Error text containing the _418_ text becomes a wrong-answer row
                            // (NotPassed), and any other error becomes a fail row (NotCompleted);
                            // both carry the Mistakes icon type in the tuple.
                            correctAnswerEnumeration.Add(new Tuple<Sprite, AnswerStatus, IconType, string>(UI.iconWrongAnswer, AnswerStatus.NotPassed, IconType.Mistakes, it.Text));
                        } else {//иконка "не выполнено действие"
                            correctAnswerEnumeration.Add(new Tuple<Sprite, AnswerStatus, IconType, string>(UI.iconFail, AnswerStatus.NotCompleted, IconType.Mistakes, it.Text));
                        }
                        
                        break;
                    case ReportAnswerType.PASS:
                    // PASS and any unlisted type become passed rows; NONE answers are dropped.
                    default:
                        correctAnswerEnumeration.Add(new Tuple<Sprite, AnswerStatus, IconType, string>(UI.iconPass, AnswerStatus.Pass, IconType.Completed, it.Text));
                        break;
                }
            });
           
            //подготовка корректного текста (чистка от пустых строк)
            if (!correctAction.IsCorrect() || correctAction.Length < 4)
            {
                correctAction = taskName;
            }
            // Keeping empty entries matters, because a blank line ends hint numbering in the loop
            // below and dropping them would change the numbers.
            var splitList = correctAction.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None).ToList();
            
            Debug.Log($"[REPORT] [FillRow] splitList => {string.Join(" | ", splitList)}");

            // Loop state: isHint numbers lines after a title as sub-items, and hintCounter counts
            // them. iterator counts icon rows and is the positional fallback into the answers.
            // isCheckUp and checkString carry a checkUp line into the next line.
            // inTimeCheckCurrent, once set, keeps re-raising the not-in-time mark.
            var isHint = false;
            var hintCounter = 0;
            var iterator = 0;
            var isCheckUp = false;
            var checkString = "";
            bool inTimeCheckCurrent  = false;
            foreach (var textPartClean in splitList.Select(textPart => textPart.Trim()))
            {
                if (!textPartClean.IsCorrect())
                {
                    isHint = false;
                    continue;
                }
                // A line containing <checkUp produces no row; its text, minus the <checkUp> tag,
                // prefixes the next non-blank line as "check. line".
                if (textPartClean.Contains("<checkUp"))
                {
                    isCheckUp = true;
                    checkString = textPartClean.Replace("<checkUp>", "");
                    continue;
                }
                
                string textTotal;
                
                if (isCheckUp)
                {
                    textTotal = $"{checkString}. {textPartClean}";
                    isCheckUp = false;
                }
                else
                {
                    textTotal = textPartClean;
                }

                textTotal = textTotal.TrimStart();
                // A line is numbered as a main item unless it follows a title; a line ending in
                // ':' or containing Passed breaks out of that. Example: in group 2, after main
                // item 2.3, two hint lines get 2.3.1. and 2.3.2., and the next main item gets 2.4.
                // and restarts the hint count.
                if (!isHint || textPartClean.Last().Equals(':') || textPartClean.Contains("Passed") || textPartClean.Contains("NotPassed"))
                {
                    // NotPassed must be replaced before Passed, since NotPassed contains Passed
                    // and the reverse order would leave "Not" in front of the replaced text.
                    textTotal = textTotal.Replace("NotPassed", $" - {TextData.Get(218)}");//"НЕ — выполнено.");
                    textTotal = textTotal.Replace("Passed", $" - {TextData.Get(217)}");//"- выполнено");
                    
                    _rowBasicCount++;
                    textTotal =  "<color=#727272>" + $"   {_rowHeaderCount}.{_rowBasicCount}." + $"</color> {textTotal}";

                    hintCounter = 0;
                }
                else
                {
                    hintCounter++;
                    textTotal = "<color=#727272>" + $"      {_rowHeaderCount}.{_rowBasicCount}.{hintCounter}." + $"</color> {textTotal}";
                }

                bool showIcon;
                IconType row;
                Sprite iconSprite;
                
                // A line of more than 3 characters whose last or second-to-last character is ':'
                // is a title. It has no icon, is not tallied, does not advance the iterator, and
                // switches the following lines to hint numbering. Its own numbering above checks
                // only the last character.
                if(textPartClean.Length > 3 && (textPartClean.Last() == ':' || textPartClean[textPartClean.Length-2] == ':')) //Заголовок
                {
                    row = IconType.TitleHint;
                    iconSprite = null;
                    showIcon = false;
                    isHint = true;
                }
                else
                {
                    showIcon = true;
                    if (correctAnswerEnumeration.Any())
                    {
                        // More icon lines than answers: each extra line is shown as failed and
                        // loses the not-in-time mark.
                        if (correctAnswerEnumeration.Count <= iterator)
                        {
                            row = IconType.Mistakes;
                            iconSprite = UI.iconFail;
                            overallStatus = AnswerStatus.NotCompleted;
                            notInTimeCheckTotal = false;
                        }
                        else
                        {
                            var curIteration = correctAnswerEnumeration[0];

                            var itemInAnswerEnumerationIsPresent = false;
                            // First search: the first unmatched answer whose lower-cased, trimmed
                            // text starts with this line.
                            foreach (var answerItem in from answerItem in correctAnswerEnumeration where answerItem.Item4.ToLower().Trim().StartsWith(textPartClean.ToLower().Trim()) where !findedAndRegisteredAnswers.Contains(answerItem) select answerItem)
                            {
                                setFinded(answerItem);
                                curIteration = answerItem;
                                itemInAnswerEnumerationIsPresent = true;
                                break;
                            }

                            // Second search, the other way round: each unmatched answer is cut
                            // before its " - " part and tested as a prefix of the line. The cut
                            // position is taken from the untrimmed answer text, minus two
                            // characters.
                            if (!itemInAnswerEnumerationIsPresent)//Если не найден, ищем любой подходящий
                            {
                                foreach (var answer in correctAnswerEnumeration)
                                {
                                    //Если еще не проходили данный ответ
                                    if (!findedAndRegisteredAnswers.Contains(answer))
                                    {
                                        var cleanText = answer.Item4.Trim().ToLower();
                                        if (cleanText.Contains(" - "))
                                        {
                                            cleanText = cleanText.Substring(0, answer.Item4.IndexOf(" - ", StringComparison.Ordinal) - 2);
                                        }
                                        if (textPartClean.ToLower().StartsWith(cleanText.ToLower().Trim())) //Если представляет из себя корректный ответ - вносим поправки и выходим
                                        {
                                            setFinded(answer);
                                            curIteration = answer;
                                            itemInAnswerEnumerationIsPresent = true;
                                            break;
                                        }

                                    }
                                }
                            }
                            // Last resort: the answer at this row's position in the list, whether
                            // or not a search matched it before.
                            if (!itemInAnswerEnumerationIsPresent && iterator < correctAnswerEnumeration.Count)//Иначе - берем по порядку
                            {
                                curIteration = correctAnswerEnumeration[iterator];
                            }
                            
                            iconSprite = curIteration.Item1;
                            overallStatus = curIteration.Item2;
                            row = curIteration.Item3;
                            // Advances once per icon row, matched or not, so the position fallback
                            // and the overflow check count rows, not matches.
                            iterator++;
 
                            void setFinded(Tuple<Sprite, AnswerStatus, IconType, string> answerItem)
                            {
                                findedAndRegisteredAnswers.Add(answerItem);
                            }
                        }
                    }
                    else
                    {
                        // With no answers at all, every icon line is a not-completed fail row.
                        row = IconType.NotCompleted;
                        iconSprite = UI.iconFail;
                        overallStatus = AnswerStatus.NotCompleted;
                    }

                    // Tallies each icon row once by its status; title rows never reach this.
                    CalculateAnswers(overallStatus);
                }
                // This reads actualAnswers[0] only when the answer list is not empty.
                if (actualAnswers.Count > 0 && actualAnswers[0].Text.Contains(TextData.Get(132))) //пропущенный шаг
                {
                    notInTimeCheckTotal = true;
                }
                // A fail icon clears the mark, even when the first answer has just raised it.
                if (iconSprite == UI.iconFail)
                {
                    notInTimeCheckTotal = false;
                }
                
                // The count is taken before the adjustment below, so a row whose mark is raised
                // there is shown as not in time without being counted.
                if (notInTimeCheckTotal && showIcon)
                {
                    _totalScoreNotInTime++;
                }

                //остановка дальнейшего сравнения на время для непройденных, если встречено сообщение с требованием внимательно прочитать
                if (IconType.NotCompleted.Equals(row))
                {
                    // On a NotCompleted row with the mark set, the mark moves into
                    // inTimeCheckCurrent, and every later row of this action that is not
                    // NotCompleted gets the mark back.
                    if (notInTimeCheckTotal)
                    {
                        notInTimeCheckTotal = false;
                        inTimeCheckCurrent = true;
                    }
                }
                else
                {
                    if (inTimeCheckCurrent)
                    {
                        notInTimeCheckTotal = true;
                    }
                }

                // A separator is added before every row, title rows included.
                GenerateRowLine();
                GenerateRow().Init(textTotal, iconSprite, Color.black, Color.white, showIcon, notInTimeCheckTotal);
                
                // The HTML row stores the icon type recovered from the sprite, not the tuple's
                // type. With distinct icon sprites, a fail row listed as Mistakes in the tuple is
                // written as NotCompleted.
                var iconType = GetIconTypeBySprite(iconSprite);
                
                //регистрация стандартных значений для мелких строчек
                _pdfRowsDetails.Add(new DocumentRowText
                {
                    Description = textTotal, //name
                    IconType = iconType, //iconType
                    NotInTime = notInTimeCheckTotal//notInTime
                });
            }

            // Runs once per action, even when no line produced a row.
            UpdateCurrentRowHeader(grade, algo);
            
            Debug.Log($"[REPORT] [FillRow] FillRow cycle finished for => {taskName}");
        }

        /// <summary>
        /// Any status other than Pass or NotPassed counts as not completed.
        /// </summary>
        private void CalculateAnswers(AnswerStatus answerStatus)
        {
            switch (answerStatus)
            {
                case AnswerStatus.Pass:
                    _totalScorePass++;
                    break;
                case AnswerStatus.NotPassed:
                    _totalScoreWrongAnswer++;
                    break;
                case AnswerStatus.NotCompleted:
                    _totalScoreNotCompleted++;
                    break;
                default:
                    _totalScoreNotCompleted++;
                    break;
            }
        }

        /// <summary>
        /// With the defaults, the separator stays where GenerateCustomElement placed it and stays
        /// active.
        /// </summary>
        private void GenerateRowLine(int siblingIndex = -1, bool disableOnStart = false)
        {
            var rowSeparator = _reportController.GenerateCustomElement<Transform>(UI.rowLinePrefab);
            // Resets local position, rotation and scale to identity under its new parent.
            rowSeparator.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rowSeparator.localScale = new Vector3(1, 1, 1);
            if(siblingIndex != -1)
                rowSeparator.SetSiblingIndex(siblingIndex);
            
            if(disableOnStart)
                rowSeparator.gameObject.SetActive(false);
        }
        
        private Row GenerateRow()
        {
            var row = _reportController.GenerateCustomElement<Row>(UI.rowPrefab);
            var rowTransform = row.transform;
            rowTransform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rowTransform.localScale = new Vector3(1, 1, 1);
            
            return row;
        }
        
        //Генераторы для PDFshki
        private IconType GetIconTypeBySprite(Sprite sprite)
        {
            // Tries the sprites in _iconTypes order; a sprite that matches none gives TitleHint.
            foreach (var type in _iconTypes)
            {
                var targetSprite = GetSpriteIcon(type);
                if (targetSprite.Equals(sprite))
                {
                    return type;
                }
            }

            return IconType.TitleHint;
        }
        
        //Генераторы для PDFshki
        private Sprite GetSpriteIcon(IconType iconType)
        {
            // TitleHint and any other type have no sprite and return null.
            switch (iconType)
            {
                case IconType.Completed:
                    return UI.iconPass;
                case IconType.Mistakes:
                    return UI.iconWrongAnswer;
                case IconType.NotCompleted:
                    return UI.iconFail;
                case IconType.NotInTimeLimited:
                    return UI.iconOutOfTime;
            }

            return null;
        }
        
        /// <summary>
        /// Shows the running mean of the grades of the current group's actions. Example: actions
        /// graded 80 then 65 show 80% after the first and 73% after the second, since 145 / 2 =
        /// 72.5 rounds away from zero. 73 is not below 70, so the second color code is used. In
        /// algo mode the grade text is an empty colored span, the header color is left alone, and
        /// the grey code is stored.
        /// </summary>
        private void UpdateCurrentRowHeader(int grade, bool algo = false)
        {
            string dest;
            string percentageString;
            
            // Both branches add the grade; the first call after a reset shows the grade as given,
            // which is the mean of one value.
            if (_isCategoryDefined)
            {
                _gradeSumFromAmountRows++;
                _gradeSum += grade;

                grade = Convert.ToInt32(Math.Round(Convert.ToDouble(_gradeSum) / Convert.ToDouble(_gradeSumFromAmountRows),
                                                  MidpointRounding.AwayFromZero));

                dest = grade < 70 ? "D0307E" : "2EABA5";
                percentageString = "<color=#" + dest + ">" + grade + "%</color>";
                
                if (algo)
                {
                    dest = "727272";
                    percentageString = "<color=#" + dest + "></color>";
                }
            }
            else
            {
                _gradeSumFromAmountRows++;
                _gradeSum += grade;

                dest = grade < 70 ? "D0307E" : "2EABA5";
                percentageString = "<color=#" + dest + ">" + grade + "%</color>";
                
                if (algo)
                {
                    dest = "727272";
                    percentageString = "<color=#" + dest + "></color>";
                }
                
                _isCategoryDefined = true;
            }

            _currentRowHeader.UpdatePercentageText(percentageString);
            
            if(!algo)
                _currentRowHeader.UpdateHeaderColor(dest);

            // The header entry is replaced but keeps its title; the cast holds because
            // FillRowHeader put a DocumentRowHeader at this index.
            _pdfRowsDetails[_headerNumPos] = new DocumentRowHeader
            {
                Title = ((DocumentRowHeader) _pdfRowsDetails[_headerNumPos]).Title,
                GradeText = percentageString,
                PercentColorCode = dest
            };
        }
        
        //The very Header of Row group >>>>
        private void FillRowHeader(string text)
        {
            // A header whose percentage label is still empty has not been graded and is reused for
            // this group: it is retitled, no separator is added and the header number does not
            // advance. A new header entry is added to the HTML list either way.
            var isInited = _currentRowHeader != null && String.IsNullOrEmpty(_currentRowHeader._labelPercentage.text);
            // Rows were numbered under the previous header, so line numbering and grade averaging
            // restart.
            if (_rowBasicCount != 0)
            {
                _rowBasicCount = 0;

                _gradeSumFromAmountRows = 0;
                _gradeSum = 0;
                _isCategoryDefined = false;
            }

            RowHeader header;
            if (!isInited)
            {
                GenerateRowLine();
                _rowHeaderCount++;
                header = GenerateRowHeaderResetCount();
                _currentRowHeader = header;
            }
            else
            {
                header = _currentRowHeader;
            }

            var finalTitle = "<color=#727272>" + _rowHeaderCount + ".</color> " + text;
            
            header.Init(finalTitle, Color.black);
            // Taken before the Add, so it is the index of the entry added next.
            _headerNumPos = _pdfRowsDetails.Count;

            _pdfRowsDetails.Add(new DocumentRowHeader
            {
                Title = finalTitle, // title
                GradeText = String.Empty, // gradeText
                PercentColorCode = String.Empty // percentColorCode
            });
        }

        /// <summary>
        /// Starts a new header with line numbering and grade averaging reset.
        /// </summary>
        private RowHeader GenerateRowHeaderResetCount()
        {
            _isCategoryDefined = false;
            _gradeSum = 0;
            _gradeSumFromAmountRows = 0;

            _rowBasicCount = 0;

            return GenerateRowHeader();
        }
        
        private RowHeader GenerateRowHeader()
        {
            var rowHeader = _reportController.GenerateCustomElement<RowHeader>(UI.rowHeaderPrefab);
            var rowHeaderTransform = rowHeader.transform;
            rowHeaderTransform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rowHeaderTransform.localScale = new Vector3(1, 1, 1);
            
            return rowHeader;
        }//<<<< The very Header of Row group
        
        private void GenerateDocuments(string path, bool algo)
        {
            CreateHtmlReport(path, algo); 
            
            _reportController.SetLastFilePath(path);
        }
        
        private void CreateHtmlReport(string filePath, bool algo)
        {
            Debug.Log($"REPORT HTML START");
            // Each report gets a creator built from a copy of the controller's HTML resources;
            // Finish receives the file name with .html appended.
            var htmlCreator = new HtmlCreator(_reportController.HtmlResources.GetCopy());
            
            htmlCreator.GenerateMainTitle(_pdfTitle, _pdfSubtitle);
            htmlCreator.GenerateCurrentUser(_pdfUserName, _pdfDetailsHtmlVersion, "");
            
            // Algo reports leave out the total score block and use an empty detailed-report
            // heading.
            if(!algo)
                htmlCreator.GenerateTotalScore(_totalScorePass, _totalScoreWrongAnswer, _totalScoreNotCompleted, _totalScoreNotInTime, _pdfTotalScore.ToString());
            
            htmlCreator.GenerateRowTitleDetialedReportWord(algo ? "" : TextData.Get(264));
            htmlCreator.SetTitleAction(TextData.Get(290));
            
            htmlCreator.GenerateRowsDetailedReport(_pdfRowsDetails);
            
            if (algo)
                htmlCreator.FormAlgo();
            
            htmlCreator.Finish(filePath + ".html");

            Debug.Log($"REPORT HTML END");
        }
        
        private void SetPdfUserStatusPanel(string username, StatisticsData.Item statData, string specialization, string modeTitle)
        {
            // Throws FormatException unless statData.date is day/month/year with slashes, and
            // Primary and Algo catch it before the report is saved. The date is rewritten with
            // dots.
            var dateTimeRaw = DateTime.ParseExact(statData.date, "dd'/'MM'/'yyyy", CultureInfo.InvariantCulture);
            var date = dateTimeRaw.ToString("dd'.'MM'.'yyyy");
            
            var htmlString = new StringBuilder();
            // Builds "label: date start | label: elapsed<br>mode | specialization", two lines in
            // the HTML.
            htmlString.Append(Core.Books.TextData.Get(136) + ": " + date +" ");
            htmlString.Append(statData.startTime + " | ");
            htmlString.Append(Core.Books.TextData.Get(351) + ": " + statData.passedTime);
            htmlString.Append("<br>");
            htmlString.Append(modeTitle + " | ");
            htmlString.Append(specialization);
            
            _pdfUserName = username;
            _pdfDetailsHtmlVersion = htmlString.ToString();
        }
    }
}
