using System.IO;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.Debriefing;
using Core.ReportViewer;
using Core.ReportViewer.AiDebriefing;
using Core.ReportViewer.Document;
using Core.UI.ChatAi;
using TMPro;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The AI debriefing of a saved report, against the backend stand-in's language-model function at the
    // address the title data gives: the debriefing popup opens the report with the book's debriefing
    // prompt, a question typed into the chat goes with the chat's history, the report's scroller gets the
    // row the exchange is about, and on closing, the dialog is written into the saved report.
    [Collection(PlayerLoop.Name)]
    public class AiDebriefingTests
    {
        [Fact]
        public void AQuestionGoesWithItsHistoryAndTheAnswerIsWrittenIntoTheSavedReport()
        {
            using var start = new DesktopStart(withBackend: true, prepare: data =>
            {
                Content.AddBook(data, "Prompt", "Test/Prompt/LangTag.json",
                    @"{""Items"":[{""id"":1,""type"":""debriefing"",""name"":""Tutor"",""prompt"":""Discuss: {reportData}""},
                                  {""id"":2,""type"":""scroll"",""name"":""Scroll"",""prompt"":""Rows: {reportData}""}]}");
                // The interface text of the report's detail heading (264).
                Content.Store(data, "CallarixBase/Common/catalog/translated/Interface/en.json", @"{""Items"":[{""id"":264,""name"":""Details""}]}");
            });
            // The location scene's assistant, whom the debriefing chat shows: her head, eyes and blinking face.
            var assistant = new GameObject("DA1-F");
            assistant.AddComponent<Animator>();
            foreach (var bone in new[] { "Head", "L_Eye", "R_Eye" })
                new GameObject(bone).transform.SetParent(assistant.transform);
            var face = new GameObject("Face");
            face.transform.SetParent(assistant.transform);
            var mesh = new Mesh();
            mesh.AddBlendShapeFrame("Eye_Blink", 100, null, null, null);
            face.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
            var report = start.Container.Resolve<ReportController>();
            var debriefing = Object.FindObjectOfType<DebriefingController>();
            PlayerLoopRunner.RunFrames(2);

            // A finished case leaves its report and score with the debriefing popup.
            var path = Path.Combine(Application.persistentDataPath, "report");
            new HtmlCreator(report.HtmlResources.GetCopy()).Finish(path + ".html");
            debriefing.SetScoreAndPath(80, path);
            // ... and its rows on screen: the detail heading, then one row a finding.
            var row = new GameObject("Row").AddComponent<TextMeshProUGUI>();
            foreach (var text in new[] { "Details", "Pulse checked late", "Airway opened" })
                report.GenerateCustomElement(row).text = text;
            // The rows' layout, as Unity's layout group gives it: rows 100 high from the top of the list, in a
            // view that shows one.
            var list = (RectTransform)report.GetComponent<ReportView>().rowContentRoot.transform;
            var scroll = list.parent.parent.GetComponent<UnityEngine.UI.ScrollRect>();
            list.sizeDelta = new Vector2(100, 100 * list.childCount);
            foreach (RectTransform each in list)
                each.anchoredPosition = new Vector2(0, 50 * (list.childCount - 1) - 100 * each.GetSiblingIndex());
            debriefing.Init(CaseMode.Exam);
            PlayerLoop.Click(Content.Field<UnityEngine.UI.Button>(debriefing, "openReportButton"));

            var aiChat = Content.Field<ReportAiChatController>(report, "reportAiChatController");
            var chat = Content.Field<AiChatUiView>(aiChat, "view");
            Assert.True(PlayerLoop.RunUntil(() => chat.IsVisible));
            var input = Content.Field<TMP_InputField>(chat, "inputField");
            PlayerLoop.Click(input);
            Input.Type("Why was the pulse late?\n");
            var history = Content.Field<AiChatUiDebriefingAvatarAndHistoryView>(aiChat, "avatarAndHistoryView").History;
            Assert.True(PlayerLoop.RunUntil(() => history.Count == 3));

            // The greeting went with the system prompt; the question goes with both and the greeting's answer.
            Assert.Equal("Why was the pulse late?", history[1]);
            Assert.Equal("report-debriefing: you asked \"Why was the pulse late?\" (5 words, after 3 earlier messages).", history[2]);
            // The report's scroller is told, as a bare number, the row that the exchange is about.
            var pulseRow = report.GetComponent<ReportView>().rowContentRoot.GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.text == "Pulse checked late");
            var scroller = Content.Field<AiDebriefingReportScroller>(aiChat, "_debriefingReportScroller").GetModel();
            Assert.True(PlayerLoop.RunUntil(() => scroller.Messages.Count == 3));
            Assert.Equal(pulseRow.transform.GetSiblingIndex().ToString(), scroller.Messages[2].Content);
            // ... and the report scrolls to it: half-way down three rows, a row's height from the top.
            Assert.True(PlayerLoop.RunUntil(() => scroll.verticalNormalizedPosition == 0.5f));
            PlayerLoop.Click(report.GetComponent<ReportView>().closeButton);
            var saved = File.ReadAllText(path + ".html");
            Assert.Contains("Tutor", saved);
            Assert.Contains(": Why was the pulse late?", saved);
            Assert.Contains(": report-debriefing: you asked &quot;Why was the pulse late?&quot; (5 words, after 3 earlier messages).", saved);
        }

        // An assistant whose face has no blink shape gets no eyes: the chat opens all the same, and the
        // assistant is put away when the report closes.
        [Fact]
        public void AnAssistantWithoutEyesStillGetsTheChat()
        {
            using var start = new DesktopStart(withBackend: true, prepare: data =>
                Content.AddBook(data, "Prompt", "Test/Prompt/LangTag.json",
                    @"{""Items"":[{""id"":1,""type"":""debriefing"",""name"":""Tutor"",""prompt"":""Discuss: {reportData}""},
                                  {""id"":2,""type"":""scroll"",""name"":""Scroll"",""prompt"":""Rows: {reportData}""}]}"));
            var assistant = new GameObject("DA1-F");
            assistant.AddComponent<Animator>();
            new GameObject("Head").transform.SetParent(assistant.transform);
            var report = start.Container.Resolve<ReportController>();
            var debriefing = Object.FindObjectOfType<DebriefingController>();
            PlayerLoopRunner.RunFrames(2);
            var path = Path.Combine(Application.persistentDataPath, "report");
            new HtmlCreator(report.HtmlResources.GetCopy()).Finish(path + ".html");
            debriefing.SetScoreAndPath(80, path);
            debriefing.Init(CaseMode.Exam);
            PlayerLoop.Click(Content.Field<UnityEngine.UI.Button>(debriefing, "openReportButton"));

            var chat = Content.Field<AiChatUiView>(Content.Field<ReportAiChatController>(report, "reportAiChatController"), "view");
            Assert.True(PlayerLoop.RunUntil(() => chat.IsVisible));
            PlayerLoop.Click(report.GetComponent<ReportView>().closeButton);
            Assert.False(assistant.activeSelf);
        }
    }
}
