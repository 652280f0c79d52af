/*
 * Lists who an announcement is for: nobody, doctor, patient, or both.
 */
namespace Core.Communication
{
    public enum AnnounceType
    {
        None = 0,
        Both = 1,
        Doctor = 2,
        Patient = 3
    }
}
