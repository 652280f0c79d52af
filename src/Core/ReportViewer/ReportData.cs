namespace Core.ReportViewer
{
    public enum AnswerStatus
    {
        Pass,
        Wrong,
        NotSet,
        // Names the module reports use for the same statuses.
        NotPassed = Wrong, WrongAnswer = Wrong, NotCompleted = NotSet, Empty = NotSet,
    }

    public enum LabHeaderStatus
    {
        Passed,
        NotPassed,
    }
    
    public enum Section {
        /// <summary>
        /// Values are explicit from 1 on and the rest follow in order, so inserting a member shifts
        /// every later value.
        /// </summary>
        Other = 0,
        VisualExam = 1,
        SelectPalpation,
        SelectLab,
        SelectInstrumental,
        SelectTreatment, 
        SelectDiagnosis, 
        SelectComplaint, 
        SelectAnamLife,
        SelectAnamDisease, 
        SelectPercussion,
        SelectAuscultation,
    }

    public enum ReportEntryType
    {
        /// <summary>
        /// Numeric values are explicit; reordering them would change any stored or compared
        /// numbers.
        /// </summary>
        Space = 0,
        Header = 1,
        Skip = 2,
        NotInOrder = 3,
        NotAppointed = 4,
        AppointedWithError = 5,
        OverAppointed = 6,
        Incorrect = 7,
        Correct = 8,
    }

    public enum ReportAnswerType
    {
        Space,
        Correct,
        Wrong,
        // Names the module reports use: a blank entry, a passed step, an error text.
        Blank = Space, NONE = Space, Green = Correct, PASS = Correct, TextWithBlot = Wrong, ERROR = Wrong,
    } 
}
