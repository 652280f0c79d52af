/*
 * Contract for an action that can be graded, flagged as an error, and give an optional hint.
 */
using Core.Common;

namespace Core.Abcde.Grading
{
    public interface ICorrectableAction
    {
        bool Gradable();
        bool Error();
        Opt<string> Hint();
    }
}
