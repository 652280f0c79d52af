/*
 * JSON model for one manipulation step, with its heading, answer buttons, multiselect lists, snap
 * strings and control data. GetCorrectAnswer derives the reference answer. For steps with buttons,
 * it pairs each button with the ButtonsSnap line at the same position and returns the first button
 * whose snap is flagged "1". For steps without buttons, it joins the valid MultiselectTrue
 * entries. Every failure path, including a caught exception, returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Core.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books
{
    public class ManipulationScenario : IManipulationReportInfoItem
    {
        /// <summary>
        /// Заголовок манипуляции. Формат вида "ВВЕДЕНИЕ В ДЕЙСТВИЕ ЛМП" 
        /// </summary>
        [JsonProperty(PropertyName = "heading")]
        public string Heading { get; set; }
        
        /// <summary>
        /// Идентификатор манипуляции. 
        /// </summary>
        [JsonProperty(PropertyName = "manipulationId")]
        public string ManipulationId;
        
        /// <summary>
        /// Строкбка в системе при добавлении манипуляции в курс. Хардкод на бэке.
        /// </summary>
        [JsonProperty(PropertyName = "action_label")]
        public string ActionLabel { get; set; }
        
        /// <summary>
        /// Время до остановки анимации.
        /// </summary>
        [JsonProperty(PropertyName = "timeEnd")]
        public float TimeEnd;
        
        [JsonProperty(PropertyName = "description")]public string Description;
        [JsonProperty(PropertyName = "buttons")]public string[] Buttons;
        [JsonProperty(PropertyName = "multiselect_true")]public string[] MultiselectTrue;
        [JsonProperty(PropertyName = "multiselect_false")]public string[] MultiselectFalse;
        [JsonProperty(PropertyName = "doctorSpeech")]public string DoctorSpeech;
        [JsonProperty(PropertyName = "criticalError")]public string CriticalError;
        [JsonProperty(PropertyName = "Buttons_Snap")]public string ButtonsSnap;
        [JsonProperty(PropertyName = "Multiselect_true_snap")]public string MultiselectTrueSnap;
        [JsonProperty(PropertyName = "Multiselect_false_snap")]public string MultiselectFalseSnap;
        [JsonProperty(PropertyName = "tool")]public string Tool;
        [JsonProperty(PropertyName = "control")] public string Control;
        [JsonProperty(PropertyName = "control_text")]public string[] ControlText;
        [JsonProperty(PropertyName = "snap_vr")]public string[] SnapVr;
        /// <summary>
        /// Read from JSON into a private field; only whether it passes IsCorrect is exposed.
        /// </summary>
        [JsonProperty(PropertyName = "mannequin_parameters")]private string mannequinParameters;
        [JsonIgnore]public bool IsCanUseMannequin => mannequinParameters.IsCorrect();

        public float AnimationEndTime => TimeEnd;
        
        /// <summary>
        /// Получение корректного ответа(эталонного) из таблицы сценария.
        /// </summary>
        /// <returns></returns>
        public string GetCorrectAnswer()
        {
            Debug.Log("[ManipulationReport] Get correct answer for ComplexAction...");
            Debug.Log($"[ManipulationReport] Manipulation ID: {ManipulationId} | Heading: {Heading}");
            try
            {
                Debug.Log("[ManipulationReport] Check complexAction buttons");
                // Only a null Buttons array selects the multiselect path. An empty array goes on
                // to the snap comparison, where the split gives at least one line, so the count
                // check fails and the result is empty.
                if (Buttons == null)
                {
                    Debug.Log("[ManipulationReport] ComplexAction is null. Check MultiselectTrue list");
                    if(MultiselectTrue.IsNullOrEmpty())
                        return string.Empty;

                    // Entries that fail IsCorrect are dropped and the rest are joined by newlines,
                    // so two valid entries "A" and "B" come back on separate lines. If no entry
                    // passes, the result is an empty string.
                    var allTrues = MultiselectTrue.Where(s => s.IsCorrect()).ToList();               
                    Debug.Log("[ManipulationReport] Return AllTrues list");
                    return string.Join("\n", allTrues);
                }
                
                Debug.Log("[ManipulationReport] Split ButtonsSnap list");
                // ButtonsSnap holds one snap per line; if it is null, this line throws and the
                // catch turns that into an empty result.
                var buttonsSnapArray = ButtonsSnap.Split("\n");

                var list = new List<(string button, string snap)>();
                
                Debug.Log("[ManipulationReport] Compate Buttons and ButtonsSnapArray");
                // Buttons and snap lines are matched by position, so their counts must agree; for
                // example, three buttons with two snap lines log an error and return empty.
                if (Buttons.Length == buttonsSnapArray.Length)
                {
                    list.AddRange(Buttons.Select((t, i) => (t, snap: buttonsSnapArray[i])));
                    // A snap line is read as <a,b,c>, and its button counts as correct when a is
                    // "1". For Buttons "Yes","No" with snaps "<0,x,y>" and "<1,x,y>", the result
                    // is "No". Lines not in that form are skipped.
                    foreach (var a in list
                                 .Select(values => (values, match: Regex.Match(values.snap, @"<(.*),(.*),(.*)>")))
                                 .Where(a => a.match.Success).Where(a => a.match.Groups[1].Value == "1")
                                 .Select(a => a.values))
                    {
                        Debug.Log($"[ManipulationReport] Finded item -> {a.button}");
                        // Only the first flagged button is returned, even if several are marked
                        // "1".
                        return a.button;
                    }
                }
                else
                {
                    Debug.LogError("[ManipulationReport] Error in JSON!");
                    return string.Empty;
                }

                // Reached when no snap line is flagged "1".
                return string.Empty;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ManipulationReport] Unexpected exception when getting correct answer.: {ex}");
                return string.Empty;
            }
        }
    }   
}
