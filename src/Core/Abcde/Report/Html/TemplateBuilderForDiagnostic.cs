/*
 * Builds the HTML block for one ABCDE diagnostic group: a heading row with the group colour and
 * percentage, then one row per item. Items are written depth-first, so a subgroup's row comes just
 * before its own items, and every row is added to the same group block. Nested levels are shown
 * through a multi-part paragraph number and by splitting a fixed 27 columns between indent and
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Books;
using Core.Physiology.Internal.Report;
using Core.ReportViewer.Document;
using UnityEngine;

namespace Core.Abcde.Report.Html
{
    public static class TemplateBuilderForDiagnostic
    {
        public static List<string> GenerateGroup(ReportDiagnosticGroup group, HtmlAbcdeCreatorResources r, ScenarioState scenarioState)
        {
            List<string> groupTemplate = new List<string>(r.SimpleActionTemplate);
            // The heading colour depends only on whether the group is complete, not on its
            // percentage.
            HtmlBuilderCommon.ReplaceAll(groupTemplate, "color", group.Complete ? "#2EABA6" : "#D1307D");
            HtmlBuilderCommon.Replace(groupTemplate, "paragraph", $"{group.Index}.");
            HtmlBuilderCommon.Replace(groupTemplate, "name", group.Name);
            // The percentage is rounded to a whole number, so 66.7 is shown as "67%".
            HtmlBuilderCommon.Replace(groupTemplate, "percent", $"{group.Percentage:0}%");
            
            GenerateGroupItems(groupTemplate, group.Items, r, scenarioState);
            return groupTemplate;
        }

        /// <summary>
        /// Each item must be a subgroup or an end item. Any other type throws
        /// ArgumentOutOfRangeException and stops the whole report.
        /// </summary>
        private static void GenerateGroupItems(List<string> groupTemplate, List<ReportDiagnosticGroupItem> items, HtmlAbcdeCreatorResources r, ScenarioState scenarioState)
        {
            foreach (ReportDiagnosticGroupItem item in items)
            {
                switch (item)
                {
                    case ReportDiagnosticSubGroup subGroup:
                        GenerateSubGroup(groupTemplate, subGroup, r, scenarioState);
                        break;
                    case ReportDiagnosticEndItem endItem:
                        GenerateEndItem(groupTemplate, endItem, r, scenarioState);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private static void GenerateSubGroup(List<string> groupTemplate, ReportDiagnosticSubGroup subGroup, HtmlAbcdeCreatorResources r, ScenarioState scenarioState)
        {
            List<string> subGroupTemplate = new List<string>(r.DiagnosticGroupItemTemplate);
            // SubIndex holds the path of numbers to this row, so [1, 2, 3] gives "1.2.3.".
            HtmlBuilderCommon.Replace(subGroupTemplate, "paragraph", $"{string.Join(".", subGroup.SubIndex)}.");

            string name = subGroup.Name;

            // Only exam subgroups can carry a critical error. The icon key is replaced only in
            // that case, and the error text is added to the name.
            if (subGroup is ReportDiagnosticSubGroupForExam exam && exam.CriticalError.IsSome(out string criticalError))
            {
                name += $" ({TextData.Get(744)}: {criticalError})";
                HtmlBuilderCommon.Replace(subGroupTemplate, "icon", "icon_Error");
            }

            HtmlBuilderCommon.Replace(subGroupTemplate, "description", name);            
            HtmlBuilderCommon.Replace(subGroupTemplate, "correction", string.Empty);

            // The indent uses one column per level and the text takes the rest of the 27. For
            // SubIndex [1, 2, 3] that gives 3 and 24.
            int columns = subGroup.SubIndex.Length;
            int remainColumns = 27 - columns;
            HtmlBuilderCommon.Replace(subGroupTemplate, "colspan_first", columns.ToString());
            HtmlBuilderCommon.Replace(subGroupTemplate, "colspan_last", remainColumns.ToString());
            
            HtmlBuilderCommon.AppendBefore(groupTemplate, "parameters", subGroupTemplate);
            // The subgroup row is added before its children, so the children follow it within the
            // same group block.
            GenerateGroupItems(groupTemplate, subGroup.Items, r, scenarioState);
        }
        
        private static void GenerateEndItem(List<string> groupTemplate, ReportDiagnosticEndItem endItem, HtmlAbcdeCreatorResources r, ScenarioState scenarioState)
        {
            List<string> endItemTemplate = new List<string>(r.DiagnosticGroupItemTemplate);
            HtmlBuilderCommon.Replace(endItemTemplate, "paragraph", $"{string.Join(".", endItem.SubIndex)}.");
            
            string icon;
            // Each icon type maps to one icon name. Any other value throws
            // ArgumentOutOfRangeException.
            switch (endItem.Icon)
            {
                case ReportAttributeLineViewController.DetailIconType.correct:
                    icon = "icon_Pass";
                    break;
                case ReportAttributeLineViewController.DetailIconType.unsolved:
                    icon = "icon_Skipped";
                    break;
                case ReportAttributeLineViewController.DetailIconType.wrong:
                    icon = "icon_Error";
                    break;
                case ReportAttributeLineViewController.DetailIconType.wrongTime:
                    icon = "icon_NotInTime";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            string name = endItem.Name;
            // A critical error overrides the icon picked above, so even a correct item shows the
            // error icon.
            if (endItem.CriticalError.IsSome(out string criticalError))
            {
                icon = "icon_Error";
                name += $" ({TextData.Get(744)}: {criticalError})";
            }
            
            // Only end item names pass through the scenario's FormatTags. Subgroup names are
            // written as they are.
            HtmlBuilderCommon.Replace(endItemTemplate, "description", scenarioState.FormatTags(name));
            HtmlBuilderCommon.Replace(endItemTemplate, "correction", string.Empty);
            HtmlBuilderCommon.Replace(endItemTemplate, "icon", icon);
            
            int columns = endItem.SubIndex.Length;
            int remainColumns = 27 - columns;
            HtmlBuilderCommon.Replace(endItemTemplate, "colspan_first", columns.ToString());
            HtmlBuilderCommon.Replace(endItemTemplate, "colspan_last", remainColumns.ToString());
            
            HtmlBuilderCommon.AppendBefore(groupTemplate, "parameters", endItemTemplate);
        }
    }
}
