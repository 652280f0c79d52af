using Cysharp.Threading.Tasks;

namespace Core.CorrectnessIndicator
{
    // The screen flash that tells the learner whether the last answer was right.
    public interface ICorrectnessIndicator
    {
        bool IsWorked { get; set; }
        UniTask Correct();
        UniTask Incorrect();
        UniTask Show(bool isCorrect);
        void Kill();
    }
}
