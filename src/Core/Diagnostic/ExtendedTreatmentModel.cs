/*
 * Holds one treatment answer, serialized with Newtonsoft.Json under explicit property names. A
 * model is either a distractor carrying a list of dosage IDs or a concrete pick of release form,
 * taking method and dosage. RegisterTreatment stores a correct or incorrect status and copies the
 * three choice IDs from an edited model. UnregisterTreatment clears the flag and status but keeps
 * the copied IDs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Diagnostic
{
    public class ExtendedTreatmentModel
    {
        [JsonProperty(PropertyName = "ID")] public string ID;

        [JsonProperty(PropertyName = "Name")] public string Name;

        [JsonProperty(PropertyName = "ReleaseFormID")]
        public string ReleaseFormID;

        [JsonProperty(PropertyName = "TakingMethodID")]
        public string TakingMethodID;

        [JsonProperty(PropertyName = "DosageID")]
        public string DosageID;

        [JsonProperty(PropertyName = "DistructorsDosagesIDs")]
        public readonly List<string> DistructorsDosagesIDs = new();

        [JsonProperty(PropertyName = "IsDistructor")]
        public bool IsDistructor { get; private set; }

        [JsonProperty(PropertyName = "IsRegistered")]
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// This is a private field, but the JsonProperty attribute still serializes it; outside
        /// code can read it only through IsCorrectAnswer.
        /// </summary>
        [JsonProperty(PropertyName = "AnswerStatus")]
        private RegisteredStatus AnswerStatus;

        /// <summary>
        /// Json.NET uses this private constructor; the field initializer still runs, so the dosage
        /// list starts empty.
        /// </summary>
        [JsonConstructor]
        private ExtendedTreatmentModel()
        {
        }

        public ExtendedTreatmentModel(string id, string name, List<string> distructorIDs)
        {
            ID = id;
            Name = name;
            IsDistructor = true;
            DistructorsDosagesIDs.AddRange(distructorIDs);
        }

        public ExtendedTreatmentModel(string id, string name, string releaseFormID, string takingMethodID,
            string dosageID)
        {
            ID = id;
            Name = name;
            ReleaseFormID = releaseFormID;
            TakingMethodID = takingMethodID;
            DosageID = dosageID;
            IsDistructor = false;
        }

        public ExtendedTreatmentModel Clone()
        {
            // The concrete-pick constructor forces IsDistructor to false, which is why the flag is
            // copied afterwards.
            var newInstance = new ExtendedTreatmentModel(ID, Name, ReleaseFormID, TakingMethodID, DosageID);
            // AddRange copies the IDs into the clone's own list, so later additions to either list
            // do not affect the other.
            newInstance.AddDosageDistructors(DistructorsDosagesIDs);
            // The status is reset while IsRegistered is copied, so a registered clone returns
            // false from IsCorrectAnswer until it is registered again.
            newInstance.AnswerStatus = RegisteredStatus.None;
            newInstance.IsDistructor = IsDistructor;
            newInstance.IsRegistered = IsRegistered;

            return newInstance;
        }

        public bool IsCorrectAnswer()
        {
            return AnswerStatus == RegisteredStatus.Correct;
        }

        public void AddDosageDistructors(List<string> distructorIDs)
        {
            DistructorsDosagesIDs.AddRange(distructorIDs);
        }

        public void RegisterTreatment(bool isCorrect, ExtendedTreatmentModel changedModel)
        {
            IsRegistered = true;
            AnswerStatus = isCorrect ? RegisteredStatus.Correct : RegisteredStatus.Incorrect;
            // Only the three choice IDs are taken from changedModel; ID, Name and the distractor
            // data stay as they were.
            TakingMethodID = changedModel.TakingMethodID;
            ReleaseFormID = changedModel.ReleaseFormID;
            DosageID = changedModel.DosageID;
        }

        public void UnregisterTreatment()
        {
            IsRegistered = false;
            AnswerStatus = RegisteredStatus.None;
        }

        public enum RegisteredStatus
        {
            None,
            Correct,
            Incorrect
        }
    }
}
