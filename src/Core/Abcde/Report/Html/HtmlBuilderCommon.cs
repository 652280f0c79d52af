/*
 * Provides in-place edits to an HTML template stored as a list of lines, where placeholders and
 * anchors are written as names wrapped in pipes, for example "|body|". Replace substitutes text on
 * the first matching line, ReplaceAll substitutes on every matching line, and AppendBefore inserts
 * a block of lines ahead of an anchor line. Each method logs an error rather than throwing when
 * its marker is not found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Abcde.Report.Html
{
    public static class HtmlBuilderCommon
    {
        /// <summary>
        /// Only the first line containing the placeholder is changed, although every occurrence on
        /// that line is replaced. Later lines keep their placeholder for later calls.
        /// </summary>
        public static void Replace(IList<string> where, string placeholder, string value)
        {
            placeholder = "|" + placeholder + "|";
            for (int i = 0; i < where.Count; i++)
            {
                if (!where[i].Contains(placeholder))
                {
                    continue;
                }
                
                where[i] = where[i].Replace(placeholder, value);
                return;
            }

            Debug.LogError("[ABCDE HtmlCreator] Replace: could not found placeholder named " + placeholder);
        }

        public static void ReplaceAll(IList<string> where, string placeholder, string value)
        {
            // This counts matching lines, not individual occurrences; it is used only to decide
            // whether to log an error.
            int foundIndex = 0;
            placeholder = "|" + placeholder + "|";
            for (int i = 0; i < where.Count; i++)
            {
                if (!where[i].Contains(placeholder))
                {
                    continue;
                }

                foundIndex++;
                where[i] = where[i].Replace(placeholder, value);
            }

            if (foundIndex != 0)
            {
                return;
            }

            Debug.LogError("[ABCDE HtmlCreator] ReplaceAll: could not found placeholder named " + placeholder);
        }
        
        /// <summary>
        /// The block is inserted starting at the anchor's index, so the anchor line shifts below it
        /// and stays in place. Repeated calls therefore append blocks in call order. For example,
        /// with the anchor at index 5 and a three-line block, the block occupies indices 5 to 7 and
        /// the anchor moves to index 8.
        /// </summary>
        public static void AppendBefore(IList<string> where, string anchor, IList<string> value)
        {
            anchor = "|" + anchor + "|";
            for (int i = 0; i < where.Count; i++)
            {
                if (!where[i].Contains(anchor))
                {
                    continue;
                }
                
                for (int j = 0; j < value.Count; j++)
                {
                    where.Insert(i + j, value[j]);
                }
                return;
            }

            Debug.LogError("[PhysiologyReportHtmlCreator] " +
                           "AppendBefore: could not found anchor named " + anchor);
        }
    }
}
