/*
 * Builds the expected-answer check trigger for a check-table action by turning scenario runtime
 * data into display text and, for diagnoses, a list of code hashes. FromCheckTableActionTrigger
 * picks a builder by action id; each builder reads either a check-up tree from CheckUpsById or the
 * scenario's ICD-10 or syndrome data and returns an optional trigger. Complaint text comes from a
 * recursive walk in which StartRecursiveAdd handles the top entries and RecursiveAddChild descends
 * the rest. Any builder result that is None becomes a "skip" trigger.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Data;
using ModestTree;
using CheckTrigger = Core.Diagnostic.Data.CheckTable.Trigger;

namespace Core.Communication
{
    public static class CheckTableActionConverter
    {
        public static CheckTrigger FromCheckTableActionTrigger(string actionTriggerId, ScenarioRuntimeData runtime)
        {
            // Ids without a builder pass through unchanged with empty text, so only the four
            // listed ids are ever turned into "skip".
            Opt<CheckTrigger> trigger = actionTriggerId switch
            {
                "SelectDiagnosis" => GetCorrectDiagnosisTrigger(runtime),
                "SelectComplaint" => GetCorrectComplaintTrigger(runtime),
                "SelectAnamLife" => GetCorrectAnamnesisLifeTrigger(runtime),
                "SelectAnamDisease" => GetCorrectAnamnesisDiseaseTrigger(runtime),
                _ => new CheckTrigger(actionTriggerId, string.Empty)
            };

            return trigger.IsSome(out var result) ? result : new CheckTrigger("skip");
        }

        private static Opt<CheckTrigger> GetCorrectAnamnesisDiseaseTrigger(ScenarioRuntimeData runtimeData)
        {
            // Without check-up "946" in the runtime data there is nothing to list, so the result
            // is None and the caller emits "skip".
            if (!runtimeData.CheckUpsById.TryGetValue("946", out var mainCheckUp))
                return Opt<CheckTrigger>.None();

            string text = "";

            // Each direct child adds exactly one line: the name of its first child, or an empty
            // line if it has none.
            foreach (var anamnesis in mainCheckUp.Children)
            {
                var level = anamnesis.Level;
                string name = string.Empty;
                if (anamnesis.Children.Any())
                    name = anamnesis.Children.First().Name;
                // The colon marks only top-level entries that have children; a level-0 entry whose
                // first child is "X" yields "X:\n".
                if (anamnesis.Children.Count > 0 && level == 0)
                    name += ":";
                text += $"{name}\n";
            }

            // Every child appends at least "\n", so the text is empty, and None is returned, only
            // when the check-up has no children.
            if (!string.IsNullOrEmpty(text))
                return new CheckTrigger("SelectAnamDisease", text);

            return Opt<CheckTrigger>.None();
        }

        private static Opt<CheckTrigger> GetCorrectAnamnesisLifeTrigger(ScenarioRuntimeData runtimeData)
        {
            string text = "";
            // Mirrors the disease builder, but reads check-up "945" and tags the trigger
            // "SelectAnamLife".
            if (!runtimeData.CheckUpsById.TryGetValue("945", out var mainCheckUp))
                return Opt<CheckTrigger>.None();


            foreach (var anamnesis in mainCheckUp.Children)
            {
                var level = anamnesis.Level;
                string name = string.Empty;
                if (anamnesis.Children.Any())
                    name = anamnesis.Children.First().Name;
                if (anamnesis.Children.Count > 0 && level == 0)
                    name += ":";
                text += $"{name}\n";
            }

            if (!string.IsNullOrEmpty(text))
                return new CheckTrigger("SelectAnamLife", text);

            return Opt<CheckTrigger>.None();
        }

        /// Проверка 2732
        /// Раздел Жалобы
        private static Opt<CheckTrigger> GetCorrectComplaintTrigger(ScenarioRuntimeData runtimeData)
        {
            if (!runtimeData.CheckUpsById.TryGetValue("2732", out var mainCheckUp))
                return Opt<CheckTrigger>.None();

            // Skips the check-up's own children and starts from its grandchildren, joining their
            // rendered text in order.
            var text = mainCheckUp.Children
                .SelectMany(x => x.Children)
                .Select(StartRecursiveAdd)
                .Aggregate("", (current, result) => current + result);


            // The trigger is returned only if IsCorrect accepts the text; otherwise None, which
            // the caller turns into "skip".
            if (text.IsCorrect())
                return new CheckTrigger("SelectComplaint", text);

            return Opt<CheckTrigger>.None();
        }

        private static string StartRecursiveAdd(CheckUpRef mainCheckup)
        {
            string text;
            // A grandchild without children gets the literal suffix "Complaint_Header" in place of
            // a colon.
            if (mainCheckup.Children.IsEmpty())
            {
                text = mainCheckup.Name + "Complaint_Header\n";
                return text;
            }

            text = mainCheckup.Name + ":\n";

            return mainCheckup.Children.Aggregate(text, (current, child) => current + RecursiveAddChild(child));
        }

        private static string RecursiveAddChild(CheckUpRef checkUp)
        {
            var text = string.Empty;
            var isEmpty = checkUp.Children.IsEmpty();
            // A leaf at level 4 or above is printed here. A deeper leaf falls through to the
            // odd-level rule, so a level-5 leaf is printed and a level-6 leaf is not.
            var isNeedPrintLevel = checkUp.Level <= 4;
            if (isEmpty && isNeedPrintLevel)
            {
                text += checkUp.Name + "\n";
                return text;
            }

            // A node with children is printed only on odd levels: a level-3 parent appears and a
            // level-2 parent is skipped, but both recurse into their children.
            if (checkUp.Level % 2 == 1)
                text += checkUp.Name + "\n";

            return checkUp.Children.Aggregate(text, (current, child) => current + RecursiveAddChild(child));
        }

        /// Раздел Диагноз
        private static Opt<CheckTrigger> GetCorrectDiagnosisTrigger(ScenarioRuntimeData runtime)
        {
            var text = string.Empty;

            bool topHasIcd = runtime.Icd10.IsSome(out var topIcd);
            bool topHasSyndromes = runtime.Syndromes.IsSome(out var topSyndromes);

            if (!topHasIcd && !topHasSyndromes)
                return Opt<CheckTrigger>.None();

            // ICD-10 data takes priority, so syndromes are used only when no ICD-10 data exists.
            if (topHasIcd)
            {
                var list = new List<(Icd10.Item, DiagnosisType)>();
                // Hashes are collected in the order underlying, concomitant, background,
                // complication, matching the order of the text. For example, underlying A plus
                // concomitant B gives the underlying label and A, a blank line, then the
                // concomitant label and B.
                if (topIcd.Underlying.IsSome(out var underlyingItem))
                {
                    list.Add((underlyingItem, DiagnosisType.Underlying));
                    text += $"{DiagnosisType.Underlying.GetTextData()}:\n" +
                            $"   {underlyingItem.Icd.DisplayString}\n\n";
                }

                if (topIcd.Concomitant.Any())
                {
                    text += $"{System.Environment.NewLine}{DiagnosisType.Concomitant.GetTextData()}:";
                    foreach (var icdItem in topIcd.Concomitant)
                    {
                        list.Add((icdItem, DiagnosisType.Concomitant));
                        text += $"\n   {icdItem.Icd.DisplayString}";
                    }
                }

                if (topIcd.Background.Any())
                {
                    text += $"{System.Environment.NewLine}{DiagnosisType.Background.GetTextData()}:";
                    foreach (var icdItem in topIcd.Background)
                    {
                        list.Add((icdItem, DiagnosisType.Background));
                        text += $"\n   {icdItem.Icd.DisplayString}";
                    }
                }

                if (topIcd.Complication.Any())
                {
                    text += $"{System.Environment.NewLine}{DiagnosisType.Complication.GetTextData()}:";
                    foreach (var icdItem in topIcd.Complication)
                    {
                        list.Add((icdItem, DiagnosisType.Complication));
                        text += $"\n   {icdItem.Icd.DisplayString}";
                    }
                }

                // If no section added acceptable text, control falls to the final None.
                if (text.IsCorrect())
                    return new CheckTrigger("SelectDiagnosis", text, list.Select(x => x.Item1.Icd.Hash));
            }
            else
            {
                // This branch always returns a trigger. When Correct is empty, the text is only
                // the header and the code list is empty.
                text += $"{TextData.Get(461)}:";
                var codes = new List<string>();
                foreach (var syndromeRaw in topSyndromes.Correct)
                {
                    codes.Add(syndromeRaw.Hash);
                    text += $"\n   {syndromeRaw.Name}";
                }

                return new CheckTrigger("SelectDiagnosis", text, codes);
            }

            return Opt<CheckTrigger>.None();
        }
    }
}
