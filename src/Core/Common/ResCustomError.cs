/*
 * Result for operations that give no value, whose error can be any type E. Success is kept in a
 * separate flag, so an error equal to E's default, such as null or 0, still counts as an error.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Core.Common
{
    /// <summary>
    /// The outcome of an operation that gives no value, with an error of the caller's own type.
    /// </summary>
    public class ResCustomError<E>
    {
        private readonly bool _ok;
        private readonly E _error;

        private ResCustomError(bool ok, E error)
        {
            _ok = ok;
            _error = error;
        }

        /// <summary>
        /// Each call creates a new instance that holds a default error.
        /// </summary>
        public static ResCustomError<E> Ok() => new ResCustomError<E>(true, default);

        public static ResCustomError<E> Err(E error) => new ResCustomError<E>(false, error);

        public static implicit operator ResCustomError<E>(E error) => Err(error);

        public bool IsOk() => _ok;

        public bool IsErr() => !_ok;

        public bool IsErr(out E error)
        {
            error = _error;
            return !_ok;
        }

        public TOut Match<TOut>(Func<TOut> ok, Func<E, TOut> err) => _ok ? ok() : err(_error);

        public void Match(Action ok, Action<E> err)
        {
            if (_ok) ok();
            else err(_error);
        }

        /// <summary>
        /// On error the err result is wrapped in a completed UniTask, so both branches can be
        /// awaited the same way.
        /// </summary>
        public UniTask<TOut> MatchAsync<TOut>(Func<UniTask<TOut>> ok, Func<E, TOut> err) =>
            _ok ? ok() : UniTask.FromResult(err(_error));

        public void MatchErr(Action<E> err)
        {
            if (!_ok) err(_error);
        }

        /// <summary>
        /// An error of null prints as "Err()".
        /// </summary>
        public override string ToString() => _ok ? "Ok" : $"Err({_error})";
    }
}
