using System.Threading;
using Core.Books;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;

namespace Core.Miscellaneous
{
    /// <summary>
    /// Examiner ("prof") mode: after an exam the result is held until the examiner confirms in a
    /// modal window; the caller awaits that confirmation.
    /// </summary>
    public static class ExaminatorAwaiter
    {
        public static UniTask WaitConfirmation() => WaitConfirmation(CancellationToken.None);

        public static async UniTask WaitConfirmation(this CancellationToken token)
        {
            var confirmed = false;
            var text = TextData.Get("ExaminerConfirmation");
            var button = TextData.Get("ExaminerConfirmationButton");
            Supyrb.Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                new WarningTextConfig(string.IsNullOrEmpty(text) ? "Examiner: confirm to show the results." : text),
                new WarningButtonConfig(string.IsNullOrEmpty(button) ? "OK" : button, () => confirmed = true)));

            try
            {
                await UniTask.WaitUntil(() => confirmed, cancellationToken: token);
            }
            finally
            {
                if (!confirmed) Supyrb.Signals.Get<HideWarningSignal>().Dispatch();
            }
        }
    }
}
