/*
 * Central constants for the case books: backend IDs for the exam, research, vitals, device and
 * conversation groups, string IDs for trigger actions, and grade constants grouped by diagnostic
 * category. Two switch helpers translate between the four physical exam parent IDs and their
 * Select triggers in each direction, and IsCheckupInPhysicalExam tests a check-up's parent against
 * the same four.
 */
using Core.Common;
using Core.Books.V2;

namespace Core.Books
{
    public static class Config
    {
        public static class Cholesterol
        {
            public static readonly string[] CholesterolIds = {"3454","3422","3497"};
        }

        public static class DiagnosticParameters
        {
            /// <summary>
            /// Each category pairs an integer grade with a float distructor grade; all four
            /// distructor grades are 5.
            /// </summary>
            public const int UnderyingGrade = 40;
            public const float UnderlyingDistructorGrade = 5;
            
            public const int ConcomitantGrade = 15;
            public const float ConcomitantDistructorGrade = 5;
            
            public const int BackgroundGrade = 15;
            public const float BackgroundDistructorGrade = 5;
            
            public const int ComplicationGrade = 30;
            public const float ComplicationDistructorGrade = 5;
        }

        public const string InstrResearchParentId = "2815"; // инструментальные исследования
        public const string LabResearchParentId = "3420"; // лабораторные исследования

        public const string PalpationParentId = "5787";
        public const string LivePalpParentId = "11497";
        public const string LivePalpWasInitiatedInNonTenderAreaId = "11566";
        public const string PercussionParentId = "6067";
        public const string AuscultationParentId = "5849";
        public const string VisualExamParentId = "5831";
        public const string ComplaintParentId = "2732";
        public const string AnamnesisLifeParentId = "945";
        public const string AnamnesisDiseaseParentId = "946";
        
        public const string TemperatureParentId = "7770";
        public const string RespiratoryParentId = "7772";
        public const string PulseParentId = "7774";
        public const string PressureParentId = "7766";
        public const string SaturationParentId = "7768";
        public const string NewVitalsParentId = "7765";

        public const string OphtalmoscopeId = "7805";
        public const string OtoscopeID = "7762";
        public const string GlucometerID = "7787";

        public const string ConversationParentId = "11180";

        public const string SkipTriggerId = "skip";
        public const string ContinueTriggerId = "continue";
        /// <summary>
        /// These four physical exam triggers are the only ones the two helper switches map; the
        /// other Select IDs have no exam counterpart here.
        /// </summary>
        public const string PalpationTriggerId = "SelectPalpation";
        public const string VisualExamTriggerId = "SelectVisualExam";
        public const string PercussionTriggerId = "SelectPercussion";
        public const string AuscultationTriggerId = "SelectAuscultation";
        public const string SelectDiagnosisTriggerId = "SelectDiagnosis";
        public const string SelectComplaintTriggerId = "SelectComplaint";
        public const string SelectAnamLifeTriggerId = "SelectAnamLife";
        public const string SelectAnamDiseaseTriggerId = "SelectAnamDisease";
        public const string SelectTreatmentTriggerId = "SelectTreatment";
        public const string SelectLabTriggerId = "SelectLab";
        public const string SelectInstrumentalTriggerId = "SelectInstrumental";
        public const string SelectConversationPrefixTriggerId = "SelectConversation";

        /// <summary>
        /// Maps one of the four physical exam parent IDs to its trigger, so "5787" gives
        /// "SelectPalpation". Any other ID, including the research and vitals parents or null,
        /// gives an empty string rather than an exception.
        /// </summary>
        public static string GetTriggerByExamID(string examID)
        {
            return examID switch
            {
                PalpationParentId => PalpationTriggerId,
                VisualExamParentId => VisualExamTriggerId, 
                PercussionParentId => PercussionTriggerId,
                AuscultationParentId => AuscultationTriggerId,
                _ => string.Empty
            };
        }
        
        /// <summary>
        /// Works in the reverse direction of GetTriggerByExamID, but an unknown action ID yields
        /// None instead of an empty string, which lets a miss be told apart; "SelectPalpation"
        /// gives "5787".
        /// </summary>
        public static Opt<string> GetExamIDByTriggerActionId(string triggerActionId)
        {
            return triggerActionId switch
            {
                PalpationTriggerId => PalpationParentId,
                VisualExamTriggerId => VisualExamParentId, 
                PercussionTriggerId => PercussionParentId,
                AuscultationTriggerId => AuscultationParentId,
                _ => Opt<string>.None()
            };
        }

        /// <summary>
        /// Both arrays cover the same four exams but list them in different orders, so an index
        /// into one does not match the same index into the other.
        /// </summary>
        public static readonly string[] PhysicalExamIDs =
        {
            AuscultationParentId, VisualExamParentId, PalpationParentId, PercussionParentId
        };

        public static readonly string[] PhysicalExamSelectIDs =
        {
            PalpationTriggerId, VisualExamTriggerId, PercussionTriggerId, AuscultationTriggerId
        };

        public static bool IsCheckupInPhysicalExam(CheckUpRef fullCheckUp)
        {
            // True only when ParentId holds a value equal to one of the four physical exam parent
            // IDs; an empty ParentId gives false.
            return fullCheckUp.ParentId.IsSome(out var id) && id is 
                AuscultationParentId or 
                PalpationParentId or
                PercussionParentId or
                VisualExamParentId;
        }
    }
}
