/*
 * Names three kinds of diagnostic answer: single, multiple and point value.
 */
namespace Core.Abcde.Diagnostic
{
    public enum DhType
    {
        SingleAnswer,
        MultipleAnswer,
        PointValue
    }
}
