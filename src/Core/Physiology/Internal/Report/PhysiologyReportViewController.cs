/*
 * Fills a results panel from a Grader, exports it through PhysiologyReportHtmlCreator, and later
 * shows it in front of the camera. GenerateReport and GenerateAlgo fill the summary and detail
 * sections, briefly activate the canvas, run the creator and hide the canvas again. Show then
 * positions and displays the panel, rebuilds its layout and starts the repeat button blinking. In
 * report mode, each completed action yields a pair of transforms that ConvertImagePair moves onto
 * a capture canvas, and Capture renders them to JPG bytes for the creator. Close stops the blink,
 * destroys the instantiated entries and calls the stored callback; it must run before the next
 * Generate call, because the Generate methods only add entries and never clear them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Physiology.Internal.Grading;
using Core.Physiology.Internal.Models.Report;
using Core.Signals;
using Core.Skin;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Core.Physiology.Internal.Report
{
    public class PhysiologyReportViewController : MonoBehaviour
    {
        [SerializeField]
        GameObject canvas;
        [SerializeField]
        ScrollRect centerScrollRect;
        [SerializeField]
        RectTransform centerContent;
        [SerializeField]
        Button closeButton;
        [SerializeField]
        Transform captureCanvas;
        [SerializeField]
        Camera captureCamera;
        [SerializeField]
        Button repeatButton;

        [SerializeField]
        Button pdfButton;

        [SerializeField]
        Button htmlButton;
        
        
        [Header("Total")]
        [SerializeField]
        TextMeshProUGUI titleHeaderTotalTMP;
        [SerializeField]
        TextMeshProUGUI titleSubheaderTotalTMP;
        [SerializeField]
        TextMeshProUGUI userInfoTMP;
        [SerializeField]
        TextMeshProUGUI walkthroughInfoTMP;
        [SerializeField]
        TextMeshProUGUI patientDetailsInfoTMP;
        [SerializeField]
        TextMeshProUGUI centerPercentTMP;
        [SerializeField]
        Image radialCircleImage;
        [SerializeField]
        Image circleSmallImage;
        [SerializeField]
        TextMeshProUGUI actionNotDoneTMP;
        [SerializeField]
        TextMeshProUGUI actionDoneTMP;
        [SerializeField]
        TextMeshProUGUI actionErrorTMP;
        [SerializeField]
        TextMeshProUGUI actionNotInTimeTMP;
        [SerializeField]
        TextMeshProUGUI footerTMP;

        [Header("Details")]
        [SerializeField]
        GameObject detailsHeader;
        [SerializeField]
        GameObject userActionsRoot;
        [SerializeField]
        Transform userActionsContent;
        [SerializeField]
        GameObject incompleteActionsRoot;
        [SerializeField]
        Transform incompleteActionsContent;
        [SerializeField]
        GameObject diagnosesRoot;
        [SerializeField]
        Transform diagnosesContent;
        [SerializeField]
        GameObject questionsRoot;
        [SerializeField]
        Transform questionsContent;

        [SerializeField]
        ReportEntryViewController reportEntryPrefab;

        /// <summary>
        /// Set by each Generate call to the caller's callback alone, replacing any earlier one;
        /// invoked at the end of Close.
        /// </summary>
        Action _onClose;
        
        /// <summary>
        /// Report path without extension; the PDF and HTML buttons append ".pdf" or ".html" when
        /// clicked, so they always open the output of the most recent Generate call.
        /// </summary>
        string _lastFilePathNoExtension;
        
        /// <summary>
        /// Non-null only while a blink loop started by Show may be running; Close cancels it and
        /// sets it to null, and the loop checks for both states.
        /// </summary>
        CancellationTokenSource _repeatButtonBlinkCts;
        
        /// <summary>
        /// Captured in Awake before any blinking, so the blink loop has a fixed colour to toggle
        /// back to.
        /// </summary>
        Color _repeatButtonOriginalColor;
        
        /// <summary>
        /// Wires the buttons once; the PDF and HTML buttons use ?. so either may be left empty.
        /// </summary>
        public void Awake()
        {
            _repeatButtonOriginalColor = ColorManager.GetNewColor(repeatButton.image.color);
            closeButton.onClick.AddListener(Close);
            repeatButton.onClick.AddListener(() =>
            {
                // Close runs first so the entries are destroyed and the onClose callback fires
                // before PhysiologyController on the same GameObject restarts the scenario.
                Close();
                GetComponent<PhysiologyController>().Repeat();
            });
            pdfButton?.onClick.AddListener(() => GetComponent<PhysiologyController>().OpenDocument(_lastFilePathNoExtension + ".pdf"));
            htmlButton?.onClick.AddListener(() => GetComponent<PhysiologyController>().OpenDocument(_lastFilePathNoExtension + ".html"));
        }
        
        /// <summary>
        /// Fills the panel in report mode, captures one image pair per completed action, then
        /// passes the pairs to the HTML creator along with the grading data.
        /// </summary>
        public async UniTask GenerateReport(string userName, DateTime launchTime, CaseMode caseMode, ScenarioSelectorData scenario, Grader grader, Action onClose, string reportFilePathNoExtension)
        {
            _lastFilePathNoExtension = reportFilePathNoExtension;
            SetupTotalData(userName, launchTime, caseMode, scenario, grader, false);
            var detailedData = SetupDetailedDataReport(grader);
            var imageBytesPairs = new List<(byte[] imageBytes, byte[] fullReportImageBytes)>();
            // Captures run one after another because every pair borrows the same capture camera
            // and capture canvas and reparents entries onto it.
            foreach (var (patientImageTransform, reportImageTransform) in detailedData)
            {
                var imageBytes = await ConvertImagePair(patientImageTransform, reportImageTransform);
                imageBytesPairs.Add(imageBytes);
            }

            // The canvas is active only while the creator runs and is hidden again at the end;
            // Show makes it visible later, and the scroll position is reset to the top.
            canvas.gameObject.SetActive(true);
            centerScrollRect.verticalNormalizedPosition = 1;
            _onClose = null;
            _onClose += onClose;
            // Image pairs keep the order of the completed actions, which matches the entry
            // numbering.
            var pdfCreator = new PhysiologyReportHtmlCreator
            {
                userName = userName,
                launchTime = launchTime,
                caseMode = caseMode,
                scenario = scenario,
                grader = grader,
                imageBytes = imageBytesPairs,
                reportPathNoFileExtension = reportFilePathNoExtension
            };
            pdfCreator.CreateReport();
            
            canvas.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Algorithm variant: synchronous, captures no images and passes null image bytes; the algo
        /// flag hides the footer and the action counters.
        /// </summary>
        public void GenerateAlgo(string userName, DateTime launchTime, CaseMode caseMode, ScenarioSelectorData scenario, Grader grader, Action onClose, string reportFilePathNoExtension)
        {
            _lastFilePathNoExtension = reportFilePathNoExtension;
            SetupTotalData(userName, launchTime, caseMode, scenario, grader, true);
            SetupDetailedDataAlgo(grader);
            
            canvas.gameObject.SetActive(true);
            centerScrollRect.verticalNormalizedPosition = 1;
            _onClose = null;
            _onClose += onClose;
            var pdfCreator = new PhysiologyReportHtmlCreator
            {
                userName = userName,
                launchTime = launchTime,
                caseMode = caseMode,
                scenario = scenario,
                grader = grader,
                imageBytes = null,
                reportPathNoFileExtension = reportFilePathNoExtension
            };
            pdfCreator.CreateAlgo();
            
            
            canvas.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// The signal places the canvas 0.6 forward and 0.5 up relative to the camera before it is
        /// activated; the layout rebuild and the blink run in the background.
        /// </summary>
        public void Show()
        {
            Supyrb.Signals.Get<MoveObjectRelativeToCameraSignal>().Dispatch(new MoveObjectRelativeToCameraSignal.Config
            {
                objectTransform = canvas.transform,
                forward = 0.6f,
                up = 0.5f
            });
            
            canvas.gameObject.SetActive(true);
            RebuildOnActivation().Forget();
            RepeatButtonBlink().Forget();
        }

        /// <summary>
        /// Toggles the repeat button between its original colour and red every 0.75 seconds until
        /// Close cancels the token or clears the field.
        /// </summary>
        async UniTaskVoid RepeatButtonBlink()
        {
            _repeatButtonBlinkCts = new CancellationTokenSource();
            while(true)
            {
                // Close sets the field to null, so this check also stops the loop when the field
                // was cleared while the loop waited.
                if(_repeatButtonBlinkCts is null)
                {
                    return;
                }
                if(_repeatButtonBlinkCts.IsCancellationRequested)
                {
                    return;
                }
                await UniTask.Delay(TimeSpan.FromSeconds(0.75), false, PlayerLoopTiming.Update, _repeatButtonBlinkCts.Token);
                // If the current colour equals the stored original, it turns red; any other colour
                // switches back to the original.
                repeatButton.image.color = repeatButton.image.color == _repeatButtonOriginalColor ? Color.red : _repeatButtonOriginalColor;
            }
        }

        /// <summary>
        /// Captures the right transform at a fixed 600 by 350, then the left one at width 1018 and
        /// whatever height its layout produces, and returns each transform to its old parent.
        /// </summary>
        async UniTask<(byte[] imageBytes, byte[] fullReportImageBytes)> ConvertImagePair(Transform leftUiImage, Transform rightUiImage)
        {
            var rightParent = rightUiImage.parent;
            // worldPositionStays false keeps local values, so the anchors and pivot are reset to
            // the top-left corner to pin the element at the capture canvas origin.
            rightUiImage.SetParent(captureCanvas, false);
            var rt = rightUiImage.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition3D = Vector2.zero;
            var fullReportImageBytes = await Capture(600, 350);
            rightUiImage.SetParent(rightParent, false);
            rt.pivot = new Vector2(0.5f, 0.5f);
            
            
            var parent = leftUiImage.parent;
            // The sibling index is saved so the entry returns to the same place among its siblings
            // after capture.
            var siblingIndex = leftUiImage.GetSiblingIndex();
            var rect = leftUiImage.GetComponent<RectTransform>();
            leftUiImage.SetParent(captureCanvas, false);
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition3D = Vector3.zero;
            rect.localScale = Vector3.one;
            // Capture also activates the canvas, but it must be active already so that the layout
            // runs during the two yields below.
            captureCanvas.gameObject.SetActive(true);
            // The first yield lets layout settle after the reparent; the second lets the height
            // adapt to the forced 1018 width before it is read.
            await UniTask.Yield();
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1018);
            await UniTask.Yield();
            // With anchorMin equal to anchorMax, sizeDelta is the real rect size, so a layout
            // height of 420 captures a 1018 by 420 image.
            var size = rect.sizeDelta;
            var imageBytes = await Capture((int) size.x, (int) size.y);
            leftUiImage.SetParent(parent, false);
            leftUiImage.SetSiblingIndex(siblingIndex);
            rect.pivot = new Vector2(0.5f, 0.5f);
            return (imageBytes, fullReportImageBytes);
        }
        
        /// <summary>
        /// Renders whatever the capture camera sees into a temporary render texture of the given
        /// size and returns it as JPG bytes; the camera and the capture canvas are off again when
        /// it returns.
        /// </summary>
        async UniTask<byte[]> Capture(int width, int height)
        {
            captureCamera.gameObject.SetActive(true);
            captureCanvas.gameObject.SetActive(true);
            var rt = new RenderTexture(width, height, 8);
            captureCamera.targetTexture = rt;
            // One frame passes so the camera renders into the new target before the pixels are
            // read.
            await UniTask.Yield();
            var rectTexture = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
            // ReadPixels reads from RenderTexture.active, so the target is made active only for
            // the read and the previous one is restored.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;
            rectTexture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            rectTexture.Apply();
            RenderTexture.active = prev;
            var bytes = rectTexture.EncodeToJPG();
            // The camera is detached before the texture is released and destroyed so it does not
            // render into a destroyed target.
            captureCamera.targetTexture = null;
            rt.Release();
            Destroy(rt);
            captureCamera.gameObject.SetActive(false);
            captureCanvas.gameObject.SetActive(false);
            return bytes;
        }

        /// <summary>
        /// Waits until the canvas is active in the hierarchy before rebuilding, so the rebuild runs
        /// on an active hierarchy.
        /// </summary>
        async UniTask RebuildOnActivation()
        {
            await UniTask.WaitUntil(() => canvas.gameObject.activeInHierarchy);
            
            RefreshLayoutGroups(centerContent.gameObject);
        }
        
        /// <summary>
        /// Depth-first and post-order: children are rebuilt before their parent, so nested layout
        /// sizes are settled before an outer layout group uses them.
        /// </summary>
        static void RefreshLayoutGroups(GameObject root)
        {
            foreach (Transform child in root.transform)
            {
                RefreshLayoutGroups(child.gameObject);
            }

            if (root.TryGetComponent(out LayoutGroup group))
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(root.GetComponent<RectTransform>());
            }
        }
        
        /// <summary>
        /// Fills the header, the walkthrough line, the footer and the score circle; algo switches
        /// the title word and hides the footer and the action counters.
        /// </summary>
        void SetupTotalData(string userName, DateTime launchTime, CaseMode caseMode, ScenarioSelectorData scenario, Grader grader, bool algo)
        {
            titleHeaderTotalTMP.text = algo ? TextData.Get(ScenarioTextType.wordAlgorithm) : TextData.Get(ScenarioTextType.wordReport);
            titleSubheaderTotalTMP.text = scenario.name;
            // A null userName hides the user line, and the footer then starts with the time.
            userInfoTMP.gameObject.SetActive(userName != null);
            userInfoTMP.text = userName;
            var tStart = TextData.Get(ScenarioTextType.wordBeginning);
            var startDate = launchTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            var startTime = launchTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            var tDuration = TextData.Get(ScenarioTextType.wordDuration);
            // Duration runs from launch to now; hh holds only the hours part, so 1 h 5 min 3 s
            // shows as 01:05:03 and whole days are dropped.
            var duration = (DateTime.Now - launchTime).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            var specsStr = scenario.GetFullLocalizedSpecializationsHeading();
            var walkthroughInfo = $"{tStart}: {startDate} {startTime} | {tDuration}: {duration}\n" +
                                  $"{TextData.GetFullLocalizedTitle(caseMode)} | {specsStr}";
            walkthroughInfoTMP.text = walkthroughInfo;
            patientDetailsInfoTMP.text = string.Empty;

            var percent = grader.CalculateTotalPercent();
            var footer = "";
            if (userName != null)
            {
                footer += $"{userName} | ";
            }

            footer += $"{startTime} | ";
            footer += $"{startDate} | ";
            // Percent is a fraction; 0.876 is shown as 88%.
            footer += $"{TextData.Get(ScenarioTextType.totalResult)}: {percent * 100:0}%";
            footerTMP.text = footer;
            centerPercentTMP.text = string.Format("{0:0}", percent * 100);
            // The fraction fills the ring directly, so 0.5 fills half of it.
            radialCircleImage.fillAmount = (float)percent;
            // Red fades out above 0.5 and green fades in below it: 0.25 gives (1, 0.5, 0), 0.5
            // gives yellow (1, 1, 0), and 0.8 gives (0.4, 1, 0).
            var color = new Color(Mathf.Clamp(2 * (1 - (float)percent), 0, 1), Mathf.Clamp(2 * (float)percent, 0, 1), 0);
            radialCircleImage.color = color;
            circleSmallImage.color = color;
            actionNotDoneTMP.text = grader.CalculateIncompleteActions();
            actionDoneTMP.text = grader.CalculateCompleteActions();
            actionErrorTMP.text = grader.CalculateErrorActions();
            actionNotInTimeTMP.text = grader.CalculateNotInTimeActions();
            footerTMP.transform.parent.gameObject.SetActive(!algo);
            // The counters sit two levels down, so the grandparent is the container that gets
            // hidden.
            actionNotDoneTMP.transform.parent.parent.gameObject.SetActive(!algo);
        }

        /// <summary>
        /// Splits actions by whether ActionModel is set (completed or incomplete) and questions by
        /// Diagnosis, shows each section only when it has entries, numbers the entries from 1 and
        /// marks the last one in each section. Only completed actions return transform pairs, which
        /// GenerateReport later captures.
        /// </summary>
        List<(Transform patientImageTransform, Transform reportImageTransform)> SetupDetailedDataReport(Grader grader)
        {
            var detailedData = new List<(Transform, Transform)>();
            
            var userActions = grader.ReportActions.Where(ra => ra.ActionModel != null).ToList();
            var incompleteActions = grader.ReportActions.Where(ra => ra.ActionModel == null).ToList();
            var questions = grader.Questions.ToList();
            var userActionsActive = userActions.Any();
            var incompleteActionsActive = incompleteActions.Any();
            var diagnosesActive = questions.Any(q => q.Diagnosis);
            var questionsActive = questions.Any(q => !q.Diagnosis);
            
            // The shared details header appears only when at least one of the four sections has
            // content.
            detailsHeader.SetActive(userActionsActive || incompleteActionsActive || diagnosesActive || questionsActive);
            userActionsRoot.SetActive(userActionsActive);
            incompleteActionsRoot.SetActive(incompleteActionsActive);
            diagnosesRoot.SetActive(diagnosesActive);
            questionsRoot.SetActive(questionsActive);

            if (userActionsActive)
            {
                foreach (var (ra, i) in userActions.Select((a, i) => (a, i)))
                {
                    var last = i == userActions.Count - 1;
                    // InitCompleteAction returns the pair of transforms that ConvertImagePair
                    // later reparents and captures.
                    var ch = Instantiate(reportEntryPrefab, userActionsContent, false).InitCompleteAction(ra, i + 1, last);
                    detailedData.Add(ch);
                }
            }
            
            if (incompleteActionsActive)
            {
                foreach (var (ra, i) in incompleteActions.Select((a, i) => (a, i)))
                {
                    var last = i == incompleteActions.Count - 1;
                    Instantiate(reportEntryPrefab, incompleteActionsContent, false).InitIncompleteAction(ra, i + 1, last);
                }
            }

            if (diagnosesActive)
            {
                var diagnoses = questions.Where(q => q.Diagnosis).ToList();
                foreach (var (q, i) in diagnoses.Select((q, i) => (q, i)))
                {
                    var last = i == diagnoses.Count - 1;
                    Instantiate(reportEntryPrefab, diagnosesContent, false).InitQuestion(q, i + 1, last);
                }
            }

            if (questionsActive)
            {
                var regularQuestions = questions.Where(q => !q.Diagnosis).ToList();
                foreach (var (q, i) in regularQuestions.Select((q, i) => (q, i)))
                {
                    var last = i == regularQuestions.Count - 1;
                    Instantiate(reportEntryPrefab, questionsContent, false).InitQuestion(q, i + 1, last);
                }
            }

            return detailedData;
        }

        /// <summary>
        /// Algorithm layout: the actions are those with a GradingModel set, the action section
        /// stays visible even if empty, and the header and the incomplete section are always
        /// hidden; it returns no transforms because nothing is captured.
        /// </summary>
        void SetupDetailedDataAlgo(Grader grader)
        {
            var userActions = grader.ReportActions.Where(ra => ra.GradingModel != null).ToList();
            var questions = grader.Questions.ToList();

            detailsHeader.SetActive(false);
            userActionsRoot.SetActive(true);
            incompleteActionsRoot.SetActive(false);
            var diagnosesActive = questions.Any(q => q.Diagnosis);
            diagnosesRoot.SetActive(diagnosesActive);
            var questionsActive = questions.Any(q => !q.Diagnosis);
            questionsRoot.SetActive(questionsActive);

            foreach (var (ra, i) in userActions.Select((a, i) => (a, i)))
            {
                var last = i == userActions.Count - 1;
                Instantiate(reportEntryPrefab, userActionsContent, false).InitAlgoAction(ra, i + 1, last);
            }

            if (diagnosesActive)
            {
                var diagnoses = questions.Where(q => q.Diagnosis).ToList();
                foreach (var (q, i) in diagnoses.Select((q, i) => (q, i)))
                {
                    var last = i == diagnoses.Count - 1;
                    Instantiate(reportEntryPrefab, diagnosesContent, false).InitQuestionAlgo(q, i + 1, last);
                }
            }

            if (questionsActive)
            {
                var regularQuestions = questions.Where(q => !q.Diagnosis).ToList();
                foreach (var (q, i) in regularQuestions.Select((q, i) => (q, i)))
                {
                    var last = i == regularQuestions.Count - 1;
                    Instantiate(reportEntryPrefab, questionsContent, false).InitQuestionAlgo(q, i + 1, last);
                }
            }
        }
        
        /// <summary>
        /// Stops the blink, destroys all entries in the four sections, hides the panel and then
        /// calls the stored callback.
        /// </summary>
        void Close()
        {
            _repeatButtonBlinkCts?.Cancel();
            _repeatButtonBlinkCts = null;
            // Destroy takes effect at the end of the frame, so the child count stays stable while
            // the loop walks backwards from the last index.
            for(int i = userActionsContent.childCount - 1; i >= 0; i--)
            {
                Destroy(userActionsContent.GetChild(i).gameObject);
            }
            for(int i = incompleteActionsContent.childCount - 1; i >= 0; i--)
            {
                Destroy(incompleteActionsContent.GetChild(i).gameObject);
            }
            for(int i = diagnosesContent.childCount - 1; i >= 0; i--)
            {
                Destroy(diagnosesContent.GetChild(i).gameObject);
            }
            for(int i = questionsContent.childCount - 1; i >= 0; i--)
            {
                Destroy(questionsContent.GetChild(i).gameObject);
            }
            
            canvas.gameObject.SetActive(false);
            _onClose?.Invoke();
        }
    }
}
