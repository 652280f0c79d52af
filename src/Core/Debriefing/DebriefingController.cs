/*
 * Holds the main menu's debriefing popup: its visibility, its filled-in data, and the text fields
 * and buttons that show that data. The popup registers with the main menu at Start and unregisters
 * on destroy. Every setter ends in Refresh, so the texts always follow the latest state. Opening
 * the report first closes and clears the popup, then hands the saved path and an optional AI
 * prompt to the report controller.
 */
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.ReportViewer;
using Core.Signals;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Debriefing
{
    /// <summary>
    /// The popup shown in the main menu after a scenario: score, critical mistake, AI summary and a
    /// button that opens the full report. Report generators fill score, path and summary first;
    /// Init/InitAlgo then mark it ready, and closing the popup clears it for the next run.
    /// </summary>
    public class DebriefingController : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private TextMeshProUGUI criticalText;
        [SerializeField] private TextMeshProUGUI aiSummaryText;
        [SerializeField] private Button openReportButton;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Both injections are optional and may stay null. OpenReport checks the controller, and
        /// the prompt lookup is null-conditional all the way down.
        /// </summary>
        [InjectOptional] private ReportController _reportController;
        [InjectOptional] private DbRef _dbRef;

        public bool isInit { get; private set; }
        public bool IsAlgo { get; private set; }
        public bool IsVisible { get; private set; }
        public CaseMode Mode { get; private set; }
        /// <summary>
        /// -1 means no score yet. Refresh leaves the score text empty for any negative value.
        /// </summary>
        public int Score { get; private set; } = -1;
        public string ReportPath { get; private set; }
        public Opt<string> Critical { get; private set; }
        public Opt<string> AiSummary { get; private set; }
        public bool WithAiDebriefing { get; private set; }

        private void Awake()
        {
            openReportButton.onClick.AddListener(OpenReport);
            closeButton.onClick.AddListener(Close);
            // The popup starts hidden until the main menu shows it.
            SetVisible(false);
        }

        private void Start()
        {
            // Passes SetVisible and the root to the main menu, which then decides when the popup
            // is shown.
            Supyrb.Signals.Get<MainMenuAddPopupSignal>()
                   .Dispatch(new MainMenuAddPopupSignal.Config(MainMenuPopupId.Debriefing, SetVisible, root.transform));
        }

        private void OnDestroy()
        {
            Supyrb.Signals.Get<MainMenuRemovePopupSignal>().Dispatch(MainMenuPopupId.Debriefing);
        }

        public void Init(CaseMode mode, Opt<string> critical = default, bool withAiDebriefing = true)
        {
            Mode = mode;
            Critical = critical;
            WithAiDebriefing = withAiDebriefing;
            IsAlgo = false;
            isInit = true;
            Refresh();
        }

        /// <summary>The algorithmic (learning) report: no score line and no AI debriefing.</summary>
        public void InitAlgo()
        {
            Mode = CaseMode.Algo;
            Critical = Opt<string>.None();
            WithAiDebriefing = false;
            IsAlgo = true;
            isInit = true;
            Refresh();
        }

        public void SetScoreAndPath(int score, string path)
        {
            Score = score;
            ReportPath = path;
            Refresh();
        }

        public void SetAiSummary(string summary)
        {
            // A null or empty summary becomes None, which hides the summary text.
            AiSummary = string.IsNullOrEmpty(summary) ? Opt<string>.None() : Opt<string>.Some(summary);
            Refresh();
        }

        public void SetVisible(bool visible)
        {
            IsVisible = visible;
            root.SetActive(visible);
        }

        public void OpenReport()
        {
            // Without the controller or a report path, the call only logs a warning.
            if (_reportController == null || string.IsNullOrEmpty(ReportPath))
            {
                Debug.LogWarning($"[{nameof(DebriefingController)}] No report to open");
                return;
            }

            var prompt = Opt<DebriefingPrompt>.None();
            // Takes the first prompt flagged IsDebriefing. The prompt is only used when AI
            // debriefing was enabled.
            var source = _dbRef?.SourceLoader?.Prompts?.FirstOrDefault(p => p.IsDebriefing);
            if (WithAiDebriefing && source != null)
            {
                prompt = source.ToDebriefingPrompt();
            }

            // The path is copied first because Close sets ReportPath to null.
            var path = ReportPath;
            Close();
            _reportController.Launch(path, prompt);
        }

        public void Close()
        {
            SetVisible(false);
            // Returns every field to its start state, so data from one run never shows in the
            // next.
            isInit = false;
            IsAlgo = false;
            Score = -1;
            ReportPath = null;
            Critical = Opt<string>.None();
            AiSummary = Opt<string>.None();
            Refresh();
        }

        private void Refresh()
        {
            // The score is blank for algorithmic reports and while no score is set.
            scoreText.text = !IsAlgo && Score >= 0 ? Score.ToString() : string.Empty;
            criticalText.text = Critical.OrElse(string.Empty);
            criticalText.gameObject.SetActive(Critical.IsSome());
            aiSummaryText.text = AiSummary.OrElse(string.Empty);
            aiSummaryText.gameObject.SetActive(AiSummary.IsSome());
            // The report button only works once a report path is known.
            openReportButton.interactable = !string.IsNullOrEmpty(ReportPath);
        }
    }
}
