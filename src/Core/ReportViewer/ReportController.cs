/*
 * Runs the report viewer panel and its optional AI debriefing chat. Other code fills the header,
 * status and score panels, adds rows under the view's row root and stores prompt data, then calls
 * Launch. Launch shows the panel and may start the chat. The chat prompt uses the stored prompt
 * data plus a scroll prompt built from the visible rows, so both must be in place before Launch.
 * Close saves the chat history to the reports, ends the chat and sends close signals. TotalReset
 * clears this state for the next report.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using Zenject;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Core.Books;
using Core.Books.V2.Source;
using Core.Books.V2;
using Core.Common;
using Core.ReportViewer.AiDebriefing;
using Core.Loading;
using Core.Miscellaneous;
using Core.ReportViewer.Document;
using Core.Signals;
using Core.Statistics;
using Supyrb;

namespace Core.ReportViewer
{
    public class ReportController : MonoBehaviour
    {
        /// <summary>
        /// Chat panel; its scroll requests are forwarded to the view in Awake and unhooked in
        /// OnDestroy.
        /// </summary>
        [SerializeField] private ReportAiChatController reportAiChatController;
        [SerializeField] public ReportUiResources reportUiResources;
        public HtmlCreatorResources HtmlResources { get; private set; }
        public HtmlAbcdeCreatorResources HtmlAbcdeResources { get; private set; }
        public string LastFilePath { get; private set; }
        
        /// <summary>
        /// Scores below this start the repeat button glow in SetFinalScore: 69 glows, 70 does not.
        /// </summary>
        public const int MinimumScoreForGlow = 70;
        /// <summary>
        /// Taken from the same GameObject in Awake; nearly every method uses it, so calling them
        /// before Awake fails.
        /// </summary>
        private ReportView _currentView;
        /// <summary>
        /// Row list position captured in Start and restored on each Launch, so a reopened report
        /// starts where the list first was.
        /// </summary>
        private Vector3 _currentListPosition;
        private ForceCloseReportControllerSignal _forceCloseReportControllerSignal;

        [Inject] private IFileOpener _fileOpener;
        [Inject] private ILoading _loading;
        [Inject] private DbRef _dbRef;

        /// <summary>
        /// Replaces {reportData} in the debriefing template; set by SetPromptReportData and emptied
        /// by TotalReset.
        /// </summary>
        private string _promptReportData;
        /// <summary>
        /// Set only when a prompt is chosen and cleared only by TotalReset; Close uses it to tag
        /// the saved history with the model name.
        /// </summary>
        private Opt<DebriefingPrompt> _lastSelectedDebriefingPromptModel;

        /// <summary>
        /// Hides the score text's parent and the pass counter's grandparent; TotalReset shows them
        /// again.
        /// </summary>
        public void DisableCircleAndFooter()
        {
            _currentView.scoreBottomText.transform.parent.gameObject.SetActive(false);
            _currentView.scorePanelText_Pass.transform.parent.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Prepares the view for the next report: shows the score containers again, stops the glow,
        /// removes generated rows and forgets the prompt data and the chosen model.
        /// </summary>
        public void TotalReset()
        {
            _promptReportData = string.Empty;
            _currentView.scoreBottomText.transform.parent.gameObject.SetActive(true);
            _currentView.scorePanelText_Pass.transform.parent.parent.gameObject.SetActive(true);
            _currentView.StopGlowingRepeatButton();
            _currentView.RemoveGeneratedContent();
            _lastSelectedDebriefingPromptModel = Opt<DebriefingPrompt>.None();
        }

        private void Awake()
        {
            // Other code can close the viewer through this signal; ForceClose ignores it while the
            // view is inactive.
            Supyrb.Signals.Get(out _forceCloseReportControllerSignal);
            _forceCloseReportControllerSignal.AddListener(ForceClose);
            
            _currentView = GetComponent<ReportView>();
            reportAiChatController.OnScrollRequest += _currentView.ScrollTo;

            _currentView.closeButton.onClick.AddListener(Close);
            _currentView.repeatButton.onClick.AddListener(Repeat);
            // The HTML button is optional, hence the null-conditional; it opens LastFilePath with
            // ".html" appended.
            _currentView.generateHTMLButton?.onClick.AddListener(() => OpenDocument(".html"));

            // First action enlarges the report and hides the chat, second shrinks it and shows the
            // chat again.
            _currentView.aiDebriefingExpandReportToggleButton.AssignActions(() =>
            {
                _currentView.ScaleUi(true);
                reportAiChatController.SetVisible(false);
            }, () =>
            {
                _currentView.ScaleUi(false);
                reportAiChatController.SetVisible(true);
            });
        }

        private void Start()
        {
            var pos =  _currentView.rowContentRoot.transform.localPosition;
            _currentListPosition = new Vector3(pos.x, pos.y, pos.z);
            // HtmlResources and HtmlAbcdeResources stay null until Start has run.
            HtmlResources = new HtmlCreatorResources();
            HtmlAbcdeResources = new HtmlAbcdeCreatorResources();
        }

        /// <summary>
        /// Reopens the last file without AI debriefing.
        /// </summary>
        public void Launch()
        {
            Launch(LastFilePath, Opt<DebriefingPrompt>.None());
        }
        
        /// <summary>
        /// LastFilePath must be the path without extension, because OpenDocument appends one.
        /// </summary>
        public void Launch(string filePath, Opt<DebriefingPrompt> aiDebriefingPromptModel)
        {
            LastFilePath = filePath;

            _currentView.rowContentRoot.transform.localPosition = _currentListPosition;

            Supyrb.Signals.Get<MainMenuToggleSignal>().Dispatch();
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);

            _currentView.SetActivePanel(true);
            _currentView.PrepareDebriefing(false);
            // Runs in the background via Forget, so Launch returns before the chat is ready.
            SetupAiDebriefing(aiDebriefingPromptModel).Forget();
        }

        /// <summary>
        /// With no prompt, only hides the chat. Otherwise it hides the panel, shows a cancellable
        /// loading screen and waits for chat init. Cancelling throws OperationCanceledException,
        /// which closes the viewer. An error result logs it, shows a warning and closes. Success
        /// enables debriefing. The finally block hides the loading screen on every path.
        /// </summary>
        private async UniTask SetupAiDebriefing(Opt<DebriefingPrompt> aiDebriefingPromptModel)
        {
            var isModelSelected = aiDebriefingPromptModel.IsSome(out var debriefingPromptModel);
            if (!isModelSelected)
            {
                reportAiChatController.SetVisible(false);
                return;
            }
            _lastSelectedDebriefingPromptModel = debriefingPromptModel;
            
            var initCts = new CancellationTokenSource();
            _currentView.SetActivePanel(false);
            _loading.Show(TextData.Get(8));
            _loading.SetCancelButton(() => initCts.Cancel());

            try
            {
                // Strips translate="no" attributes before inserting the report data, so the data
                // itself is not altered by that regex.
                var prompt = RemoveNoTranslateTags(debriefingPromptModel.TemplatePrompt)
                             .Replace("{reportData}", _promptReportData);
                var result = await reportAiChatController.Init(prompt, GetScrollPrompt(), initCts.Token);
                // The panel is shown again before checking the result, so the error path closes a
                // visible panel.
                _currentView.SetActivePanel(true);
                Exception error = null;
                if (result.IsErr(out error))
                {
                    Debug.LogError($"[{nameof(ReportController)}] Failed to initialize reportAiChatController: {error}");
                    Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(423)));
                    Close();
                    return;
                }
                
                _currentView.PrepareDebriefing(true);
            }
            catch (OperationCanceledException)
            {
                Close();
            }
            finally
            {
                _loading.Hide();
            }
        }

        /// <summary>
        /// Uses the first stored prompt with IsScroll set (First throws if there is none) and fills
        /// its {reportData} from the rows now on screen.
        /// </summary>
        private string GetScrollPrompt()
        {
            var patientData = RemoveNoTranslateTags(_dbRef.SourceLoader.Prompts.First(p => p.IsScroll).PromptText);
            return patientData.Replace("{reportData}", GetReportDataForScrollPrompt());

            // Unwraps colour tags and trims: "<color=#f00>Fail</color> " becomes "Fail"; null or
            // empty gives an empty string.
            string RemoveColorTagAndTrim(string input)
            {
                if (!input.IsNullOrEmpty())
                {
                    return Regex.Replace(input, @"<color=.*?>(.*?)<\/color>", "$1").Trim();       
                }

                return string.Empty;
            }

            // Walks the row children in order and skips inactive rows, rows without text and rows
            // that are only whitespace. Rows up to and including the first one containing
            // TextData.Get(264) are dropped. Each later row becomes "index - cell\tcell\t" plus a
            // newline, where index is the child index, gaps included: a row at child 5 with cells
            // "A" and "B" gives "5 - A\tB\t". With no such row, the result is empty.
            string GetReportDataForScrollPrompt()
            {
                var reportData = string.Empty;
                var skipValues = true;
                
                for (int i = 0; i < _currentView.rowContentRoot.transform.childCount; i++)
                {
                    var child = _currentView.rowContentRoot.transform.GetChild(i);

                    if (!child.gameObject.activeSelf) continue;
                    var columnFullText = string.Empty;
                    var tmpsInChildren = child.GetComponentsInChildren<TextMeshProUGUI>();
                    if (tmpsInChildren.Length == 0) continue;
                    foreach (var tmp in tmpsInChildren)
                    {
                        columnFullText += $"{RemoveColorTagAndTrim(tmp.text)}\t";
                    }

                    if (columnFullText.Trim().IsNullOrEmpty()) continue;
                    
                    if (columnFullText.Contains(TextData.Get(264)))
                    {
                        skipValues = false;
                        continue;
                    }

                    if (skipValues == false)
                    {
                        reportData += $"{i} - {columnFullText}\n";
                    }
                }

                return reportData;
            }
        }

        /// <summary>
        /// Keeps the tag but drops the attribute: &lt;span class="x" translate="no"&gt; becomes
        /// &lt;span class="x"&gt;.
        /// </summary>
        private static string RemoveNoTranslateTags(string input)
        {
            return Regex.Replace(input, @"<(.*?) translate=\""no\"">", "<$1>");
        }

        public void FillTopHeader(string title, string header)
        {
            _currentView.titleText.text = title;
            _currentView.headerText.text = header;
        }

        /// <summary>
        /// statData.date must be dd/MM/yyyy or ParseExact throws; it is shown as dd.MM.yyyy. Line
        /// one holds date, start time and passed time; line two holds mode and specialization.
        /// </summary>
        public void FillUserStatusPanel(string username, StatisticsData.Item statData, string specialization, string modeTitle, string patientVitalInfo = "")
        {
            string examDate = DateTime.ParseExact(statData.date, "dd'/'MM'/'yyyy", CultureInfo.InvariantCulture).ToString("dd'.'MM'.'yyyy");

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(TextData.Get(136) + ": " + examDate + " ");
            stringBuilder.Append(statData.startTime + " | ");
            stringBuilder.Append(TextData.Get(351) + ": " + statData.passedTime);
            
            stringBuilder.Append(Environment.NewLine);

            stringBuilder.Append(modeTitle + " | ");
            stringBuilder.Append(specialization);

            string info = stringBuilder.ToString();

            _currentView.userScore.text = info;
            _currentView.userName.text = username;
            _currentView.vilatInfo.text = patientVitalInfo.IsNullOrEmpty() ? String.Empty : patientVitalInfo;
        }

        /// <summary>
        /// Shows optional username, start time, date and score separated by bars, then updates the
        /// progress circle through SetFinalScore.
        /// </summary>
        public void FillBottomScorePanel(string username, StatisticsData.Item statData, int score)
        {
            string examDate = DateTime.ParseExact(statData.date, "dd'/'MM'/'yyyy", CultureInfo.InvariantCulture).ToString("dd'.'MM'.'yyyy");
            
            var scoreText = $"{TextData.Get(212)}: {score}%";

            _currentView.SetupScoreColors();

            var stringBuilder = new StringBuilder();
            if (!String.IsNullOrEmpty(username))
            {
                stringBuilder.Append(username + "    |   ");
            }

            stringBuilder.Append(statData.startTime + "    |   ");
            stringBuilder.Append(examDate + "    |   ");
            stringBuilder.Append(scoreText);

            _currentView.scoreBottomText.text = stringBuilder.ToString();
            SetFinalScore(score);
        }

        /// <summary>
        /// Copies the four counters to the score panel.
        /// </summary>
        public void SetScores(ScoreCounter scoreCounter)
        {
            SetScore(scoreCounter.Pass, scoreCounter.WrongAnswer, scoreCounter.NotCompleted, scoreCounter.NotInTime);
        }
        
        public void SetScore(int pass, int wrong, int notCompleted, int notInTime)
        {
            _currentView.scorePanelText_Pass.text = pass.ToString();
            _currentView.scorePanelText_Fail.text = wrong.ToString();
            _currentView.scorePanelText_NotCompleted.text = notCompleted.ToString();
            _currentView.scorePanelText_NotInTime.text = notInTime.ToString();
        }

        public void SetLastFilePath(string filePath)
        {
            LastFilePath = filePath;
        }

        /// <summary>
        /// Hides the panel and turns the cursor off; unlike Close it saves no chat history and
        /// sends no close signal.
        /// </summary>
        private void Hide()
        {
            SetActivePanel(false);
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(false);
            _currentView.SetActivePanel(false);
        }

        /// <summary>
        /// Skips an inactive view so a forced close does not save history or send the close signals
        /// for an already hidden viewer.
        /// </summary>
        private void ForceClose()
        {
            if (!_currentView.IsActive())
            {
                return;
            }
            
            Close();
        }

        /// <summary>
        /// Reads the chat history before Finish ends the chat. The cursor is turned off in Hide and
        /// then back on here.
        /// </summary>
        private void Close()
        {
            var debPrompt = _lastSelectedDebriefingPromptModel.IsSome(out var model)
                ? (Opt<string>)model.ModelName
                : Opt<string>.None();
            new AiDebriefingHistoryAppender(this, reportAiChatController.GetDebriefingChatHistory(), debPrompt)
                .AppendToReports();

            reportAiChatController.Finish();
            Hide();
            Supyrb.Signals.Get<CloseReportViewerSignal>().Dispatch();
            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
            Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>().Dispatch(true);
        }

        /// <summary>
        /// Hides without Close, so no history is saved before the repeat signal.
        /// </summary>
        private void Repeat()
        {
            Hide();
            Supyrb.Signals.Get<RepeatCaseFromReportViewerSignal>().Dispatch();
        }

        /// <summary>
        /// Instances go under the row root, so their text counts toward the scroll prompt.
        /// </summary>
        public T GenerateCustomElement<T>(T prefab) where T : UnityEngine.Object
        {
            return Instantiate(prefab, _currentView.rowContentRoot.transform);
        }

        /// <summary>
        /// If the bytes do not decode, nothing is added. Otherwise it adds one row 420 tall with 50
        /// left padding and spacing: a 400x400 screenshot, then the stats text filling the
        /// remaining width.
        /// </summary>
        public void GenerateLivePalpCombinedElement(byte[] screenshotBytes, string statsText)
        {
            // LoadImage resizes this 2x2 placeholder to the decoded image size.
            Texture2D tex = new Texture2D(2, 2);
            if (tex.LoadImage(screenshotBytes))
            {
                GameObject combinedContainer = new GameObject("LivePalpCombined");
                combinedContainer.transform.SetParent(_currentView.rowContentRoot.transform, false);
                combinedContainer.AddComponent<RectTransform>();
                HorizontalLayoutGroup combinedLayout = combinedContainer.AddComponent<HorizontalLayoutGroup>();
                combinedLayout.childAlignment = TextAnchor.MiddleLeft;
                combinedLayout.padding = new RectOffset(50, 0, 0, 0);
                combinedLayout.spacing = 50; 
                combinedLayout.childForceExpandHeight = false;
                combinedLayout.childForceExpandWidth = false;
                LayoutElement combinedElement = combinedContainer.AddComponent<LayoutElement>();
                combinedElement.preferredHeight = 420;

                GameObject imageObject = new GameObject("Screenshot");
                imageObject.transform.SetParent(combinedContainer.transform, false);
                RectTransform imageRect = imageObject.AddComponent<RectTransform>();
                imageRect.sizeDelta = new Vector2(400, 400);
                RawImage rawImage = imageObject.AddComponent<RawImage>();
                rawImage.texture = tex;
                LayoutElement imageLayout = imageObject.AddComponent<LayoutElement>();
                imageLayout.preferredWidth = 400;
                imageLayout.preferredHeight = 400;

                GameObject textObject = new GameObject("StatsText");
                textObject.transform.SetParent(combinedContainer.transform, false);
                RectTransform textRect = textObject.AddComponent<RectTransform>();
                TextMeshProUGUI tmText = textObject.AddComponent<TextMeshProUGUI>();
                tmText.text = statsText;
                tmText.fontSize = 24;
                tmText.color = Color.black;
                tmText.alignment = TextAlignmentOptions.MidlineLeft;
                LayoutElement textLayout = textObject.AddComponent<LayoutElement>();
                textLayout.preferredHeight = 400;
                textLayout.flexibleWidth = 1;
            }
        }

        /// <summary>
        /// Must be called before Launch, because the prompt is built there.
        /// </summary>
        public void SetPromptReportData(string data)
        {
            _promptReportData = data;
        }

        private void OpenDocument(string extension)
        {
            _fileOpener.OpenFile(LastFilePath + extension);
        }
        
        private void SetActivePanel(bool val)
        {
            _currentView.SetActivePanel(val);
        }

        //score from 0 to 100
        private void SetFinalScore(int score)
        {
            // Red falls and green rises from the midpoint: 70 gives (0.6, 1, 0), 50 gives yellow
            // (1, 1, 0), 0 gives red, 100 gives green. Values outside 0–100 are clamped for colour
            // only. Glow is started here but only stopped by TotalReset.
            float percent = score / 100f;
            Color color = new Color(Mathf.Clamp(2 * (1 - percent), 0, 1), Mathf.Clamp(2 * percent, 0, 1), 0);

            _currentView.scorePanelText_ProgressBar.text = score.ToString();
            _currentView.circleProgressBar.fillAmount = percent;
            _currentView.circleSmall.color = color;
            _currentView.circleProgressBar.color = color;

            if (score < MinimumScoreForGlow)
            {
                _currentView.StartGlowingRepeatButton();
            }
        }

        /// <summary>
        /// Undoes the two subscriptions made in Awake.
        /// </summary>
        private void OnDestroy()
        {
            reportAiChatController.OnScrollRequest -= _currentView.ScrollTo;
            _forceCloseReportControllerSignal.RemoveListener(ForceClose);
        }
    }
}
