/*
 * Renders one diagnostic group into a flat list of HTML template lines. The group header comes
 * from a copy of the simple action template. Every item below the header is then walked
 * depth-first and added to that same list. Sub-groups and end items fill the same row template the
 * same way. They differ only in that a sub-group recurses into its own items after adding its row.
 * Each row goes in through AppendBefore at the "parameters" key of the group template, so rows
 * keep the order in which they are visited.
 */
using System;
using System.Collections.Generic;
using Core.Abcde.Grading;
using Core.ReportViewer.Document;

namespace Core.Abcde.Report.Html
{
    public static class TemplateBuilderForDiagnosticAlgo
    {
        public static List<string> GenerateGroup(ReportDiagnosticGroup group, HtmlAbcdeCreatorResources r)
        {
            // The shared resource list is copied so that the replacements below change only this
            // copy and never the template held in r.
            var template = new List<string>(r.SimpleActionTemplate);
            HtmlBuilderCommon.ReplaceAll(template, "color", "#000000");
            HtmlBuilderCommon.Replace(template, "paragraph", $"{group.Index}.");
            HtmlBuilderCommon.Replace(template, "name", group.Name);
            HtmlBuilderCommon.Replace(template, "percent", "");
            GenerateGroupItems(template, group.Items, r);
            return template;
        }

        private static void GenerateGroupItems(List<string> groupTemplate, List<ReportDiagnosticGroupItem> items, HtmlAbcdeCreatorResources r)
        {
            foreach (var item in items)
            {
                // A null item matches neither type pattern and falls through to default, so it
                // throws ArgumentOutOfRangeException just like an unknown item type.
                switch (item)
                {
                    case ReportDiagnosticSubGroup subGroup:
                        // The sub-group's row and all of its descendants are added to
                        // groupTemplate, the same list as top-level items, so nesting is shown
                        // only by numbering and indentation.
                        GenerateSubGroup(groupTemplate, subGroup, r);
                        break;
                    case ReportDiagnosticEndItem endItem:
                        GenerateEndItem(groupTemplate, endItem, r);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private static void GenerateSubGroup(List<string> groupTemplate, ReportDiagnosticSubGroup subGroup, HtmlAbcdeCreatorResources r)
        {
            const int tableWidth = 27;
            var template = new List<string>(r.DiagnosticGroupItemTemplate);
            HtmlBuilderCommon.Replace(template, "paragraph", string.Join(".", subGroup.SubIndex) + ".");
            HtmlBuilderCommon.Replace(template, "description", subGroup.Name);
            HtmlBuilderCommon.Replace(template, "correction", "");
            // Indent columns equal the nesting depth. For example, SubIndex [2,1,3] gives
            // paragraph "2.1.3.", colspan_first 3 and colspan_last 24, so the two spans always add
            // up to 27.
            var spacerWidth = subGroup.SubIndex.Length;
            var descriptionWidth = tableWidth - spacerWidth;
            HtmlBuilderCommon.Replace(template, "colspan_first", spacerWidth.ToString());
            HtmlBuilderCommon.Replace(template, "colspan_last", descriptionWidth.ToString());
            HtmlBuilderCommon.AppendBefore(groupTemplate, "parameters", template);
            // The recursion runs after AppendBefore, so the sub-group's children come directly
            // after its own row.
            GenerateGroupItems(groupTemplate, subGroup.Items, r);
        }

        private static void GenerateEndItem(List<string> groupTemplate, ReportDiagnosticEndItem endItem, HtmlAbcdeCreatorResources r)
        {
            const int tableWidth = 27;
            var template = new List<string>(r.DiagnosticGroupItemTemplate);
            HtmlBuilderCommon.Replace(template, "paragraph", string.Join(".", endItem.SubIndex) + ".");
            HtmlBuilderCommon.Replace(template, "description", endItem.Name);
            HtmlBuilderCommon.Replace(template, "correction", "");
            // Same indentation rule as for sub-groups: depth 2 gives colspan_first 2 and
            // colspan_last 25.
            var spacerWidth = endItem.SubIndex.Length;
            var descriptionWidth = tableWidth - spacerWidth;
            HtmlBuilderCommon.Replace(template, "colspan_first", spacerWidth.ToString());
            HtmlBuilderCommon.Replace(template, "colspan_last", descriptionWidth.ToString());
            HtmlBuilderCommon.AppendBefore(groupTemplate, "parameters", template);
        }
    }
}
