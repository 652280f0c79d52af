namespace Core.Diagnostic
{
	/// <summary>
	/// Implemented by scenario stages so navigation can block and restore their step button.
	/// </summary>
	public interface ILockable
    {
        void Lock();
        void Unlock();
    }

    public enum PhysicalPointAnswerType
    {
        NoAnswer,
        Norma,
        Pathology
    }

    public enum TreatmentType
    {
        Rec,
        Surgery,
        Therapie,
        StandardAtc
    }
}
