/*
 * Holds one disease entry of a diagnosis task. The entry is either a real disease with its
 * reference description or a distractor carrying a list of distractor description hashes, along
 * with the category and description a user picked and a registration status. Json.NET fills it
 * through the private constructor and the JsonProperty-marked fields and private setters. A window
 * works on a Clone, which drops the status and the picked description, and the result is copied
 * back with RegisterDisease. The GetStringValue methods build display text from code, name and,
 * for real entries, the reference description.
 */
using System;
using Core.Books.V2;
using Core.Books.V2.Source;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow
{
    public class ExtendedDiseaseModel
    {
        // Serializable
        [JsonProperty("AnswerStatus")]
        public RegisteredStatus AnswerStatus { get; private set; }
        [JsonProperty("CorrectDiagnosisType")]
        public DiagnosisType CorrectDiagnosisType { get; private set; }
        [JsonProperty("SelectedDiagnosisType")]
        public DiagnosisType SelectedDiagnosisType { get; private set; }

        // in JSONObject 
        [JsonProperty("Hash")] public readonly string Hash;
        [JsonProperty("Code")] public readonly string Code;
        [JsonProperty("Name")] public readonly string Name;
        [JsonProperty("DescriptionHash")] public readonly string DescriptionHash;
        [JsonProperty("_descriptionText")] private readonly string _descriptionText;

        [JsonProperty("SelectedDescriptionHash")]
        public string SelectedDescriptionHash;

        [JsonProperty("SelectedDescriptionText")]
        public string SelectedDescriptionText;

        [JsonProperty("IsDistractor")] public bool IsDistractor { get; private set; }

        [JsonProperty("DistractorDescriptionHashes")]
        public readonly List<string> DistractorDescriptionHashes = new List<string>();

        // Calculate
        public bool IsCorrectCategory => this.CorrectDiagnosisType == this.SelectedDiagnosisType;

        /// <summary>
        /// Lets Json.NET create instances and then set the readonly fields and private setters
        /// marked with JsonProperty.
        /// </summary>
        [JsonConstructor]
        ExtendedDiseaseModel() { }
        /// <summary>
        /// Builds a real (non-distractor) entry; DistractorDescriptionHashes starts empty.
        /// </summary>
        public ExtendedDiseaseModel(string code, string hash, string name, string descriptionHash, string descriptionText)
        {
            this.Code = code;
            this.Hash = hash;
            this.Name = name;
            this.DescriptionHash = descriptionHash;
            this._descriptionText = descriptionText;

            IsDistractor = false;
        }

        /// <summary>
        /// Builds a distractor entry: DescriptionHash and _descriptionText stay null, so
        /// GetStringValue leaves out the description.
        /// </summary>
        public ExtendedDiseaseModel(string code, string hash, string name, List<string> distructorIDs)
        {
            this.Code = code;
            this.Hash = hash;
            this.Name = name;

            IsDistractor = true;
            
            DistractorDescriptionHashes.AddRange(distructorIDs);
        }

        public void SetSelectedCategory(DiagnosisType category)
        {
            SelectedDiagnosisType = category;
        }

        public void SetCorrectCategory(DiagnosisType category)
        {
            CorrectDiagnosisType = category;
        }

        /// <summary>
        /// Uses the real-entry constructor for both kinds and then restores IsDistractor, so a
        /// distractor's clone keeps null description fields. The distractor hashes are added to the
        /// clone's own list, the status is reset to None, and SelectedDescriptionHash and
        /// SelectedDescriptionText are not carried over.
        /// </summary>
        public ExtendedDiseaseModel Clone()
        {
            var result = new ExtendedDiseaseModel(this.Code, this.Hash, this.Name, this.DescriptionHash, this._descriptionText);
            result.AddDistractors(this.DistractorDescriptionHashes);

            result.AnswerStatus = RegisteredStatus.None;
            result.IsDistractor = this.IsDistractor;
            result.SetCorrectCategory(this.CorrectDiagnosisType);
            result.SetSelectedCategory(this.SelectedDiagnosisType);
            
            return result;
        }

        public void AddDistractors(List<string> distractorHashes)
        {
            DistractorDescriptionHashes.AddRange(distractorHashes);
        }
        
        /// <summary>
        /// Takes only the picked description from changedModel; the categories and distractor data
        /// of this instance stay as they are.
        /// </summary>
        public void RegisterDisease(RegisteredStatus status, ExtendedDiseaseModel changedModel)
        {
            this.AnswerStatus = status;
            this.SelectedDescriptionHash = changedModel.SelectedDescriptionHash;
            this.SelectedDescriptionText = changedModel.SelectedDescriptionText;
        }
        
        public void UnregisterDisease()
        {
            AnswerStatus = RegisteredStatus.None;
        }
        
        /// <summary>
        /// Shows the description the user picked, unlike GetStringValueWithDescription, which shows
        /// the reference text.
        /// </summary>
        public override string ToString()
        {   
            return $"{Code} {Name}: {SelectedDescriptionText}";
        }
        
        /// <summary>
        /// Example: Code "A1" and Name "X" give "A1 X" for a distractor and "A1 X: " followed by
        /// the reference text for a real entry.
        /// </summary>
        public string GetStringValue()
        {
            if (!IsDistractor)
                return GetStringValueWithDescription();

            return GetStringValueWithoutDescription();
        }
        
        public string GetStringValueWithoutDescription() 
            => $"{Code} {Name}";

        public string GetStringValueWithDescription() 
            => $"{Code} {Name}: {_descriptionText}";

        /// <summary>
        /// RegisteredCorrect and RegisteredWrong are aliases with the same values as Correct and
        /// Incorrect, so comparisons treat them as equal.
        /// </summary>
        public enum RegisteredStatus
        {
            None,
            Correct,
            Incorrect,
            RegisteredDistractor,
            RegisteredCorrect = Correct,
            RegisteredWrong = Incorrect
        }
    }

}
