/*
 * Turns one entry of a parent ManipulationScenario into a playable step by copying the parent's
 * fields and choosing its type from TimeEnd. Only single-answer steps get SnapPoints. Each line of
 * ButtonsSnap is paired by position with the button text of the same index, and every resulting
 * point carries the step index it was built for.
 */
using Core.Books;
using System;
using System.Text.RegularExpressions;

namespace Core.OpenWorld
{
    public class OpenWorldScenarioStep : ManipulationScenario
    {
        public enum Type { SingleAnswer, Animation }
        public readonly Type type;

        /// <summary>
        /// One entry per button, filled only for SingleAnswer steps. Animation steps leave this
        /// null.
        /// </summary>
        public readonly (bool Correct, string Path, string Description, int ActionIndex)[] SnapPoints;

        public OpenWorldScenarioStep(ManipulationScenario parent, int stepIndex)
        {
            ManipulationId = parent.ManipulationId;
            TimeEnd = parent.TimeEnd;
            Heading = parent.Heading;
            Description = parent.Description;
            Buttons = parent.Buttons;
            DoctorSpeech = parent.DoctorSpeech;
            CriticalError = parent.CriticalError;
            ButtonsSnap = parent.ButtonsSnap;
            Tool = parent.Tool;

            // Any positive TimeEnd makes a timed Animation step. Zero or a negative value gives
            // SingleAnswer.
            type = (TimeEnd > 0) ? Type.Animation : Type.SingleAnswer;

            switch (type)
            {
                case Type.SingleAnswer:
                    if (ButtonsSnap == null) { throw new ArgumentException(ManipulationId + ", " + Heading + ": buttons_snap не может быть пустым! Исправление должны быть внесены в JSON!"); }
                    // Line i describes button i, which is why the counts must match below.
                    var snapPointData = ButtonsSnap.Split("\n");
                    // When Buttons is null the count check and the loop are skipped, so SnapPoints
                    // is empty.
                    if (Buttons != null && Buttons.Length != snapPointData.Length) { throw new ArgumentException(ManipulationId + ", " + Heading + ": Найдено несовпадение в кол-ве элементов! Исправление должны быть внесены в JSON!"); }

                    SnapPoints = new (bool Correct, string Path, string Description, int ActionIndex)[Buttons?.Length ?? 0];

                    if (Buttons != null)
                        for (int i = 0; i < Buttons.Length; i++)
                        {
                            // For "<1,Door,x>" the groups are "1", "Door" and "x", so Correct is
                            // true and Path is "Door". The third group is not used. A line that
                            // does not match gives empty groups, which yields Correct false and an
                            // empty Path.
                            var data = Regex.Match(snapPointData[i], @"<(.*),(.*),(.*)>");
                            bool isCorrect = data.Groups[1].Value == "1";
                            string snapPointName = data.Groups[2].Value;
                            string description = Buttons[i];
                            SnapPoints[i] = (isCorrect, snapPointName, description, stepIndex);
                        }
                    break;
            }
        }
    }
}
