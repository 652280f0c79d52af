using System.Linq;
using System.Collections.Generic;


namespace Core.Plugins.RTLTMPro.Scripts.Runtime
{
    public static class BiDirectionalTextFixer
    {
        public static BiDirectionalData GetBiDirectionalData(string originalText, bool farsi = true, bool fixTextTags = true, bool preserveNumbers = false)
        {
            // Each tuple is filled as (end, start), the reverse of LtrSubstringData's field order,
            // so the names here matter and not the positions.
            var ltrSubstringsDataAsIndices = new List<(int endIndex, int startIndex)>();
            //altering the text - removing the rtl tags and sorting the string where needed, saving the relevant instructions in the list
            var processedText = global::RTLTMPro.RTLSupport.GetRtlSubstrings(originalText, farsi, fixTextTags, preserveNumbers, ltrSubstringsDataAsIndices);

            var ltrSubstringsData = ltrSubstringsDataAsIndices.Select((indices) => new LtrSubstringData()
            {
                Start = indices.startIndex,
                End = indices.endIndex,
            }).ToList();

            return new BiDirectionalData
            {
                ProcessedText = processedText,
                LtrSubstringsData = ltrSubstringsData,
            };
        }

        public static List<LtrSubstringDataRelatedToTmpLines> GetLtrSubstringDataRelatedToTmpLines(BiDirectionalData biDirectionalData, string parsedText)
        {
            //reversing the parsed text as the parsed text already adjusted the rtl for us. (sentence across lines is bad bad)
            string reversedTextToLookFor = new string(parsedText.Reverse().ToArray());
            // Reversing the whole text also reverses the line order; splitting and reversing the
            // line array restores top-to-bottom order while each line keeps its characters
            // reversed.
            var reversedLinesHolder = reversedTextToLookFor.Split("\n");
            System.Array.Reverse(reversedLinesHolder);
            var stringToLookFor = string.Join("\n", reversedLinesHolder);

            var prefixTable = new Dictionary<string, int>(); //the suffix dictionary will hold the amount of occurrences for each suffix we saw in the lines. Matches the dictionary's string key to the amount of occurrences we see in the 'textToLookFor' string
            var result = new List<LtrSubstringDataRelatedToTmpLines>(); //this will hold all the necessary info per each ltr substring - the lines in which they should appear and their indices in the processedText string

            foreach (var ltrSubstringData in biDirectionalData.LtrSubstringsData)
            {
                var substring = ltrSubstringData.GetActualSubstring(biDirectionalData.ProcessedText);
                var indicesOfSubstringOccurrences = FindAllOccurrences(stringToLookFor, substring);
                if (indicesOfSubstringOccurrences.Count > 0)
                {
                    // On first sight the counter starts at the last occurrence; each later passage
                    // with the same text takes the occurrence before it, so duplicates are matched
                    // from the end backwards.
                    prefixTable.TryAdd(substring, indicesOfSubstringOccurrences.Count - 1);
                    // Once a repeated passage has used up every occurrence the counter is
                    // negative, and further copies are dropped from the result.
                    if (prefixTable[substring] >= 0)
                    {
                        var indexOfSubstringInParsedText = indicesOfSubstringOccurrences[prefixTable[substring]];
                        prefixTable[substring]--;
                        result.Add(new LtrSubstringDataRelatedToTmpLines
                        {
                            Substring = substring,
                            LtrSubstringData = ltrSubstringData,
                            IndexOfSubstringInParsedText = indexOfSubstringInParsedText
                        });
                    }
                }
            }
            return result;
        }

        public static Dictionary<int, List<int>> GetLinesToReverse(TMPro.TMP_TextInfo textInfo, 
                                                                   List<LtrSubstringDataRelatedToTmpLines> ltrSubstringDataRelatedToTmpLinesList, 
                                                                   string parsedText)
        {
            //the Dictionary's key is the index of the ltr data in the 'ltrSubstringDataRelatedToTmpLinesList' we are handling and the value is the index of the lines this data is related to
            var linesToReverseIndices = new Dictionary<int, List<int>>();
            // Lines are scanned from the last one upwards, and the scan resumes below the last
            // matched line, so each line is given to at most one passage and passages must arrive
            // in the same order.
            int lastHandledLineIndex = textInfo.lineCount - 1;

            // We need the LtrSubstringDataRelatedToTmpLines and its relevant line being in the same order, therefore we are looping over 2 collections
            // ltrSubstringDataRelatedToTmpLinesList is an ordered list of the ltrStrings and their indices in the processedText
            // textInfo.lineInfo is ordered by where the line indices are so we can run backwards from the end of the text and match them together 
            for (int i = 0; i < ltrSubstringDataRelatedToTmpLinesList.Count; i++)
            {
                var ltrSubstringDataRelatedToTmpLines = ltrSubstringDataRelatedToTmpLinesList[i];
                for (int j = lastHandledLineIndex; j >= 0; j--)
                {
                    var lineInfo = textInfo.lineInfo[j];
                    int startIndex = lineInfo.firstCharacterIndex;
                    int endIndex = lineInfo.lastCharacterIndex;
                    var lineLength = lineInfo.characterCount;
                    
                    // Lines are compared trimmed and reversed so they read in the same direction
                    // as the stored passage text.
                    string reversedLineTextTrimmed = new string(parsedText.Substring(startIndex, lineLength).Trim().Reverse().ToArray());
                    
                    // Blank or whitespace-only lines cannot show where a passage lies and are
                    // passed over.
                    if (string.IsNullOrWhiteSpace(reversedLineTextTrimmed))
                    {
                        continue;
                    }

                    if (!ltrSubstringDataRelatedToTmpLines.CheckRelation(reversedLineTextTrimmed, startIndex, endIndex))// if there's no relation, skip the line and check the next
                    {
                        continue;
                    }
                    if (!linesToReverseIndices.ContainsKey(i))
                    {
                        linesToReverseIndices[i] = new List<int>();
                    }
                    linesToReverseIndices[i].Add(j);
                    lastHandledLineIndex = j - 1;
                }
            }

            //removing entries holding less than 2 lines - as the lines in between them don't need to reverse
            foreach (var ltrEntry in linesToReverseIndices.Keys.ToArray())
            {
                // A passage found on only one line needs no break, so only passages spanning two
                // or more lines are kept.
                if (linesToReverseIndices[ltrEntry].Count < 2)
                {
                    linesToReverseIndices.Remove(ltrEntry);
                }
            }

            return linesToReverseIndices;
        }

        public static string FixLines(Dictionary<int, List<int>> linesToReverse, 
                                      TMPro.TMP_TextInfo textInfo,              
                                      string parsedText, 
                                      string originalText)
        {
            // The same countdown as in GetLtrSubstringDataRelatedToTmpLines: repeated line texts
            // are matched from their last occurrence backwards.
            var prefixTable = new Dictionary<string, int>(); //the prefix dictionary will hold the amount of occurrences for each prefix we saw in the lines. Matches the dictionary's string key to the amount of occurrences we see in the 'textToLookFor' string
            var tmpLinesInfo = textInfo.lineInfo;
            foreach (var ltrEntry in linesToReverse.Keys)
            {
                foreach (var lineToReverse in linesToReverse[ltrEntry])
                {
                    //substring-ing the original text to get the ltrs separated by more than one string
                    var lineInfo = tmpLinesInfo[lineToReverse];
                    var reversedLineTextTrimmed = new string(parsedText.Substring(lineInfo.firstCharacterIndex, lineInfo.characterCount).Trim().Reverse().ToArray());
                    var indicesOfLineInMyText = FindAllOccurrences(originalText, reversedLineTextTrimmed);
                    if (indicesOfLineInMyText.Count > 0)
                    {
                        prefixTable.TryAdd(reversedLineTextTrimmed, indicesOfLineInMyText.Count - 1);
                        if (prefixTable[reversedLineTextTrimmed] >= 0)
                        {
                            var indexOfLine = indicesOfLineInMyText[prefixTable[reversedLineTextTrimmed]];
                            prefixTable[reversedLineTextTrimmed]--;
                            // This is the last character the line covers in the source text; e.g.
                            // a match at 10 with 5 characters gives 14, and the break goes in
                            // front of it.
                            var indexToFix = indexOfLine + lineInfo.characterCount - 1;
                            // The check skips adding a second break where one is already there.
                            // Each insert shifts later characters by one, and the following
                            // searches run on the updated text.
                            if (originalText[indexToFix] != '\n') //if just one line has rtl and..
                            {
                                originalText = originalText.Insert(indexToFix, "\n");//..shares the same line with ltr we are devided it
                            }
                        }
                    }
                }
            }
            return originalText;
        }

        /// <summary>
        /// https://www.geeksforgeeks.org/kmp-algorithm-for-pattern-searching/
        /// After looking in google I found a medium algorithm - Knuth–Morris–Pratt.
        /// This algorithm can find a substring in a text more efficiently in term of run-time and space,
        /// but it also makes it difficult to read. Will stick to .Net default.
        /// </summary>
        private static List<int> FindAllOccurrences(string text, string pattern)
        {
            List<int> occurrences = new List<int>();
            int index = 0;

            // Using IndexOf with a while loop to find all occurrences
            while ((index = text.IndexOf(pattern, index, System.StringComparison.Ordinal)) != -1)
            {
                occurrences.Add(index);
                // Move index to the next position after the current match
                index += pattern.Length;
            }

            return occurrences;
        }
    }

    /// <summary>
    /// Start and End are both inclusive indices into the processed text; e.g. Start 3 and End 7
    /// give a substring of 5 characters.
    /// </summary>
    public struct LtrSubstringData
    {
        public int Start;
        public int End;

        public string GetActualSubstring(string processedText)
        {
            return processedText.Substring(Start, End - Start + 1);
        }
    }

    public struct LtrSubstringDataRelatedToTmpLines
    {
        public string Substring;
        public LtrSubstringData LtrSubstringData;
        public int IndexOfSubstringInParsedText;

        /// <summary>
        /// A line belongs to the passage when both its edges lie within the passage bounds widened
        /// by the shift and its text appears inside the passage text.
        /// </summary>
        public bool CheckRelation(string tmpLineText, int tmpLineStartCharIndex, int tmpLineEndCharIndex)
        {
            int tmpShift = 1 + GetTmpShift(); // add +1 for dealing with rounding issues
            var isLeftEdgeOfTextWithinRange = tmpLineStartCharIndex >= LtrSubstringData.Start - tmpShift;
            var isRightEdgeOfTextWithinRange = tmpLineEndCharIndex <= LtrSubstringData.End + tmpShift;
            return isLeftEdgeOfTextWithinRange && isRightEdgeOfTextWithinRange && Substring.Contains(tmpLineText);
        }
        
        /// <summary>
        /// In an href tag, for example, handling a Mishpar Lechativa (someone that wrote "{ id }" instead of "{id}")
        /// isn't always the same. To make filling the gaps easier, we calculate here and use it on the rtlSupport script
        /// TargetIndex + TmpShift => the exact index of the char that the relevant TmpLine
        /// holds afrer getting parsed by TMP
        /// TargetIndex - TmpShift => the index of the same char in the unparsed text
        /// </summary>
        /// <returns>The amount of chars we need to add to adjust between the original text and the one TMP is seeing</returns>
        private int GetTmpShift()
        {
            // Offset between the passage's place in the processed text and its place in the parsed
            // text; e.g. Start 20 at parsed index 17 gives 3.
            return LtrSubstringData.Start - IndexOfSubstringInParsedText;
        }
    }
    
    public struct BiDirectionalData
    {
        public string ProcessedText;
        public List<LtrSubstringData> LtrSubstringsData;
    }
}
