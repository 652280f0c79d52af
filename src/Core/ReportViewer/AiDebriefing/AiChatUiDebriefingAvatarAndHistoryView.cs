/*
 * Shows a debriefing chat as a scrolling list of message prefabs next to an avatar image. It also
 * copies a message history into the on-screen report and into the report's saved HTML file. The
 * view keeps every shown message, user or bot, in one History list in the order shown.
 * AiDebriefingHistoryAppender takes a history list and a model name and labels entries by
 * position. Through the report controller it adds a subheading and one row per entry, then inserts
 * the same lines into the HTML file at an anchor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Core.Books;
using Core.Common;
using Core.ReportViewer.Document;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.ReportViewer.AiDebriefing
{
    public class AiChatUiDebriefingAvatarAndHistoryView : MonoBehaviour
    {
        [Header("History")]
        [SerializeField] private ScrollRect historyScrollRect;
        [SerializeField] private Transform historyContent;
        [SerializeField] private GameObject historyUserMessagePrefab;
        [SerializeField] private GameObject historyBotMessagePrefab;

        [Header("Avatar")]
        [SerializeField] private RawImage avatarImage;
        [SerializeField] public Camera avatarCameraPrefab;
        
        public List<string> History { get; } = new List<string>();
        
        /// <summary>
        /// Holds the latest pending scroll. Each new message cancels the one before, so only the
        /// last request moves the view, and OnDestroy cancels it so no scroll runs on a destroyed
        /// view.
        /// </summary>
        private CancellationTokenSource _scrollCts;

        
        public void SetVisible(bool visible) {
            gameObject.SetActive(visible);
        }

        private async UniTaskVoid ScrollToBottomWithDelay() {
            _scrollCts?.Cancel();
            _scrollCts = new CancellationTokenSource();
            // The layout is rebuilt now and two frames are awaited before the position is set, so
            // the content size already includes the new message.
            LayoutRebuilder.ForceRebuildLayoutImmediate(historyScrollRect.GetComponent<RectTransform>());
            await UniTask.DelayFrame(2, PlayerLoopTiming.Update, _scrollCts.Token);
            historyScrollRect.verticalNormalizedPosition = 0f;
        }

        public void ShowUserMessage(string message) {
            History.Add(message);
            AddMessage(historyUserMessagePrefab, message);
        }
        
        public void AddBotMessage(string message)
        {
            History.Add(message);
            AddMessage(historyBotMessagePrefab, message);
        }

        private void AddMessage(GameObject prefab, string message)
        {
            var obj = Instantiate(prefab, historyContent);
            obj.GetComponentInChildren<TextMeshProUGUI>().text = message;
            ScrollToBottomWithDelay().Forget();
        }

        /// <summary>
        /// sizeDelta equals the panel's real size only when its anchors meet at one point. The
        /// floats are truncated, so 512.8 by 300.4 gives 512 by 300.
        /// </summary>
        public Vector2Int GetAvatarPanelSize() {
            var size = avatarImage.rectTransform.sizeDelta;
            return new Vector2Int((int)size.x, (int)size.y);
        }
        
        public void SetAvatarTexture(RenderTexture texture) {
            avatarImage.texture = texture;
        }
        
        private void OnDestroy() {
            _scrollCts?.Cancel();
        }

        public void Clean() {
            History.Clear();
            for (var i = historyContent.childCount - 1; i >= 0; i--) {
                Destroy(historyContent.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Keeps a reference to the given history list, not a copy, so entries added before
    /// AppendToReports runs are included.
    /// </summary>
    public class AiDebriefingHistoryAppender {
        private readonly ReportController _reportController;
        private readonly List<string> _history;
        private readonly Opt<string> _promptModelNameOpt;
        private readonly HtmlCreatorResources _htmlResources;

        private ReportUiResources UiResources => _reportController.reportUiResources;

        public AiDebriefingHistoryAppender(
            ReportController reportController,
            List<string> history,
            Opt<string> promptModelNameOpt
        ) {
            _reportController = reportController;
            _history = history;
            _promptModelNameOpt = promptModelNameOpt;
            _htmlResources = _reportController.HtmlResources.GetCopy();
        }

        /// <summary>
        /// Picks a label by position: odd indices get text 694 and even indices get text 695. So
        /// index 0 gets 695, index 1 gets 694, and so on. The labels follow this alternation only,
        /// whatever the sender.
        /// </summary>
        private void IterateHistory(System.Action<string> callback) {
            for (int index = 0; index < _history.Count; index++) {
                bool even = (index % 2) == 1;

                var text = _history[index];
                var authorStr = TextData.Get(even ? 694 : 695) + ": ";

                var message = authorStr + text;
                callback(message);
            }
        }

        public void AppendToReports() {
            if (_history.IsNullOrEmpty() || !_promptModelNameOpt.IsSome(out string promptModelName)) {
                return;
            }

            // UI rows are built first, so if that throws, the HTML file is left unchanged; any
            // failure is logged rather than passed to the caller.
            try {
                UiAppend(promptModelName);
                HtmlAppend(promptModelName);
            } catch (System.Exception e) {
                Debug.LogError($"[{nameof(AiDebriefingHistoryAppender)}] Failed to append: {e}");
            }
        }

        private void HtmlAppend(string promptModelName) {
            var fileToWrite = _reportController.LastFilePath + ".html";
            var fileLines = System.IO.File.ReadAllLines(fileToWrite).ToList();
            HtmlAppendBefore(fileLines, "AI_DEBRIEFING_HISTORY", HtmlGenerateDebriefing(promptModelName));
            System.IO.File.WriteAllLines(fileToWrite, fileLines);
        }

        /// <summary>
        /// Inserts value just above the first line containing the pipe-wrapped anchor and leaves
        /// the anchor in place. With the anchor at index 5 and three value lines, the lines land at
        /// 5, 6 and 7 and the anchor moves to 8. With no match, it logs and leaves the list
        /// unchanged.
        /// </summary>
        private static void HtmlAppendBefore(IList<string> where, string anchor, IList<string> value) {
            anchor = $"|{anchor}|";
            for (int i = 0; i < where.Count; i++) {
                var line = where[i];
                if (!line.Contains(anchor)) {
                    continue;
                }

                for (int j = 0; j < value.Count; j++) {
                    where.Insert(i + j, value[j]);
                }

                return;
            }

            Debug.LogError($"[{nameof(AiDebriefingHistoryAppender)}] AppendBefore: could not found anchor named {anchor}");
        }

        private List<string> HtmlGenerateDebriefing(string promptModelName) {
            var result = new List<string>(_htmlResources.HtmlTemplateDebriefingMain);
            for (int i = 0; i < result.Count; i++) {
                if (!result[i].Contains("|DEBRIEFING_HEADER|")) {
                    continue;
                }

                result[i] = result[i].Replace("|DEBRIEFING_HEADER|", TextData.Get(673));
                break;
            }

            var content = HtmlGetDialog(promptModelName);
            HtmlAppendBefore(result, "DEBRIEFING_CONTENT", content);
            return result;
        }

        /// <summary>
        /// The model name comes first with no label, followed by each labelled history entry, each
        /// in its own copy of the line template.
        /// </summary>
        private List<string> HtmlGetDialog(string promptModelName) {
            var result = new List<string>();
            result.AddRange(HtmlAddLine(promptModelName));
            IterateHistory(text => { result.AddRange(HtmlAddLine(text)); });
            return result;
        }

        private List<string> HtmlAddLine(string text) {
            var result = new List<string>(_htmlResources.HtmlTemplateDebriefingLine);
            for (int i = 0; i < result.Count; i++) {
                if (!result[i].Contains("|DEBRIEFING_TEXT|")) {
                    continue;
                }

                // HTML-encoding keeps characters such as < and & in chat text from being read as
                // markup.
                result[i] = result[i].Replace("|DEBRIEFING_TEXT|", System.Net.WebUtility.HtmlEncode(text));
                break;
            }

            return result;
        }

        private void UiAppend(string promptModelName) {
            //Заголовок.
            var sub = _reportController.GenerateCustomElement<GameObject>(UiResources.subheadingAiDialogPrefab);
            // Expects the subheading's text at the first child of the first child. A prefab with a
            // different layout throws here, and AppendToReports catches it.
            var subText = sub.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            subText.text = TextData.Get(673);

            UiGenerateRow(promptModelName);
            IterateHistory(UiGenerateRow);
        }

        private void UiGenerateRow(string text) {
            UiGenerateRowLine();
            var rowHeader = UiGenerateRowHeader();
            rowHeader.Init(text, Color.black);
        }

        private void UiGenerateRowLine() {
            _reportController.GenerateCustomElement<Transform>(UiResources.rowLinePrefab).
                SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        }

        private RowHeader UiGenerateRowHeader() {
            var rowHeader = _reportController.GenerateCustomElement<RowHeader>(UiResources.rowHeaderPrefab);
            rowHeader.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            return rowHeader;
        }
    }
}
