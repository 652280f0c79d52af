/*
 * Per-scenario runtime instructions read from JSON: patient state, dressing, checkups, diagnosis
 * and treatment answer sets, a score id and prompt ids. Nullable ints separate an absent or null
 * key from a real 0, and instruction objects stay null when their key is missing.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class ScenarioRuntimeDataRaw
    {
        [JsonProperty(PropertyName = "patient_state_id")] 
        public int? PatientStateId;

        /// <summary>
        /// A nullable int rather than a bool, so callers must interpret the number themselves.
        /// </summary>
        [JsonProperty(PropertyName = "is_patient_dressed")]
        public int? IsPatientDressed;

        [JsonProperty(PropertyName = "parent_state_id")]
        public int? ParentStateId;
        
        [JsonProperty(PropertyName = "checkups")]
        public CheckUpInstruction[] CheckUpInstructions;
        
        [JsonProperty(PropertyName = "ICD10")]
        public Icd10Instruction Icd10Instruction;

        /// <summary>
        /// Holds the correct and distractor syndrome id lists.
        /// </summary>
        [JsonProperty(PropertyName = "syndromes")]
        public SyndromesInstruction SyndromesInstruction;

        [JsonProperty(PropertyName = "crb_65_score_id")]
        public int? Crb65ScoreId;

        //Общепрофессиональные
        [JsonProperty(PropertyName = "place_treatment_id")]
        public int? PlaceTreatmentId;

        [JsonProperty(PropertyName = "talvetec_id")]
        public int? TalvetecId;

        [JsonProperty(PropertyName = "place_treatment_talvetec_id")] 
        public int? PlaceTreatmentTalvetecId;

        [JsonProperty(PropertyName = "ATCCS")]
        public AtccsInstruction AtccsInstruction;

        /// <summary>
        /// Carries correct and distractor id sets for recommendations, therapy and surgery.
        /// </summary>
        [JsonProperty(PropertyName = "treatments")]
        public TreatmentsInstruction TreatmentsInstruction;

        /// <summary>
        /// Bound only to the keys ending in "_v2".
        /// </summary>
        [JsonProperty(PropertyName = "prompt_analysis_id_v2")]
        public int? PromptAnalysisId;

        [JsonProperty(PropertyName = "prompt_behavior_id_v2")]
        public int? PromptBehaviorId;
    }
}
