namespace Core.Diagnostic.Characters.Patient
{
    /// <summary>
    /// Ids of the book's patient states (PatientStateCase) that the scenario launches directly.
    /// </summary>
    public enum PatientAnimationStateId
    {
        Sitting = 3
    }
}
