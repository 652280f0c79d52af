/*
 * Declares the lock and unlock contract, answer kinds for a physical point, and treatment kinds.
 * The extra answer names are aliases with the three base values, so ToString may print any alias.
 */
namespace Core.Diagnostic
{
	public interface ILockable
    {
        void Lock();
        void Unlock();
    }

    public enum PhysicalPointAnswerType
    {
        NoAnswer,
        Norma,
        Pathology,

        // Other names the instruments use for the same answers.
        None = NoAnswer,
        Norm = Norma,
        Normal = Norma,
        Correct = Norma,
        NotNorm = Pathology,
        Patalogy = Pathology,
        Incorrect = Pathology
    }

    public enum TreatmentType
    {
        Rec,
        Surgery,
        Therapie,
        StandardAtc
    }
}
