/*
 * Loads a fixed set of text templates from Unity Resources, each split into a list of non-empty
 * lines, and exposes them as read-only references alongside icon names and color constants. The
 * public constructor performs all twelve loads. GetCopy builds a new instance whose lists are
 * fresh copies of this one's, so a caller can add, remove or rewrite lines in its copy without
 * changing the shared instance or reloading assets. In each loaded line, one hard-coded hex color
 * is replaced by the skin's translation of it.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Skin;
using UnityEngine;

namespace Core.ReportViewer.Document
{
    public class HtmlAbcdeCreatorResources
    {
        public readonly List<string> ReportTemplate;
        public readonly List<string> DetailSubtitleTemplate;
        public readonly List<string> CompleteActionTemplate;
        public readonly List<string> CompleteParameterTemplate;
        public readonly List<string> UnnecessaryActionTemplate;
        public readonly List<string> UnnecessaryParameterTemplate;
        public readonly List<string> IncompleteActionTemplate;
        public readonly List<string> IncompleteParameterTemplate;
        public readonly List<string> SimpleActionTemplate;
        public readonly List<string> SimpleParameterTemplate;
        public readonly List<string> DiagnosticGroupItemTemplate;
        public readonly List<string> AiSummaryTemplate;

        public const int DiagnosticGroupItemTemplateFreeColumnsCount = 27;

        public const string IconPass      = "icon_Pass";
        public const string IconError     = "icon_Error";
        public const string IconSkipped   = "icon_Skipped";
        public const string IconNotInTime = "icon_NotInTime";

        public const string ColorGreen = "#2EABA6";
        public const string ColorRed   = "#D1307D";
        public const string ColorBlack = "#000000";
        /// <summary>
        /// Each field is loaded from a Resources path under PhysiologyHtmlParts. If an asset is
        /// missing, Resources.Load returns null and the constructor throws when it reads .text.
        /// </summary>
        public HtmlAbcdeCreatorResources()
        {
            ReportTemplate = LoadTemplate("PhysiologyHtmlParts/report_template");
            DetailSubtitleTemplate = LoadTemplate("PhysiologyHtmlParts/detail_subtitle_template");
            CompleteActionTemplate = LoadTemplate("PhysiologyHtmlParts/complete_action_template");
            CompleteParameterTemplate = LoadTemplate("PhysiologyHtmlParts/complete_parameter_template");
            UnnecessaryActionTemplate = LoadTemplate("PhysiologyHtmlParts/unnecessary_action_template");
            UnnecessaryParameterTemplate = LoadTemplate("PhysiologyHtmlParts/unnecessary_parameter_template");
            IncompleteActionTemplate = LoadTemplate("PhysiologyHtmlParts/incomplete_action_template");
            IncompleteParameterTemplate = LoadTemplate("PhysiologyHtmlParts/incomplete_parameter_template");
            SimpleActionTemplate = LoadTemplate("PhysiologyHtmlParts/simple_action_template");
            SimpleParameterTemplate = LoadTemplate("PhysiologyHtmlParts/simple_parameter_template");
            DiagnosticGroupItemTemplate = LoadTemplate("PhysiologyHtmlParts/diagnostic_group_item_template");
            AiSummaryTemplate = LoadTemplate("PhysiologyHtmlParts/ai_summary");
        }

        /// <summary>
        /// The lists are copied element by element, and strings are immutable, so edits to one
        /// instance's lists never show up in the other.
        /// </summary>
        private HtmlAbcdeCreatorResources(HtmlAbcdeCreatorResources from)
        {
            ReportTemplate = new List<string>(from.ReportTemplate);
            DetailSubtitleTemplate = new List<string>(from.DetailSubtitleTemplate);
            CompleteActionTemplate = new List<string>(from.CompleteActionTemplate);
            CompleteParameterTemplate = new List<string>(from.CompleteParameterTemplate);
            UnnecessaryActionTemplate = new List<string>(from.UnnecessaryActionTemplate);
            UnnecessaryParameterTemplate = new List<string>(from.UnnecessaryParameterTemplate);
            IncompleteActionTemplate = new List<string>(from.IncompleteActionTemplate);
            IncompleteParameterTemplate = new List<string>(from.IncompleteParameterTemplate);
            SimpleActionTemplate = new List<string>(from.SimpleActionTemplate);
            SimpleParameterTemplate = new List<string>(from.SimpleParameterTemplate);
            DiagnosticGroupItemTemplate = new List<string>(from.DiagnosticGroupItemTemplate);
            AiSummaryTemplate = new List<string>(from.AiSummaryTemplate);
        }

        /// <summary>
        /// A copy is cheaper than a new instance because it repeats no asset loading or color
        /// translation.
        /// </summary>
        public HtmlAbcdeCreatorResources GetCopy()
        {
            return new HtmlAbcdeCreatorResources(this);
        }

        private static List<string> LoadTemplate(string fileName)
        {
            // The replacement color is computed each time a template is loaded. It therefore
            // reflects the skin state at construction, not at the moment the template is later
            // used.
            var negativeWordHighlight = ColorManager.TranslateColorCodeOnly("#9D00F8");
            // Splitting on '\n' with RemoveEmptyEntries drops blank lines, so line indexes do not
            // match the source asset. A trailing '\r' from CRLF text stays on each line.
            var list = Resources.Load<TextAsset>(fileName).text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).ToList();
            for (var i = 0; i < list.Count; i++)
            {
                list[i] = list[i].Replace("#9D00F8", negativeWordHighlight);
            }
            return list;
        }
    }
}
