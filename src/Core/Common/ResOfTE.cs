/*
 * Holds either a value or an error, picked by a flag fixed in the private constructor. Callers
 * build one through Ok, Err or the implicit conversions, then branch on it with IsOk/IsErr, Match
 * or Unwrap. The side that is not set holds its type's default.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Core.Common
{
    /// <summary>
    /// A value or an error of the caller's own type; both convert to it.
    /// </summary>
    public class Res<T, E>
    {
        private readonly bool _ok;
        private readonly T _value;
        private readonly E _error;

        private Res(bool ok, T value, E error)
        {
            _ok = ok;
            _value = value;
            _error = error;
        }

        public static Res<T, E> Ok(T value) => new Res<T, E>(true, value, default);

        public static Res<T, E> Err(E error) => new Res<T, E>(false, default, error);

        /// <summary>
        /// These conversions let a method returning Res&lt;T, E&gt; simply return a bare value or a
        /// bare error.
        /// </summary>
        public static implicit operator Res<T, E>(T value) => Ok(value);

        public static implicit operator Res<T, E>(E error) => Err(error);

        public bool IsOk() => _ok;

        public bool IsOk(out T value)
        {
            value = _value;
            return _ok;
        }

        public bool IsErr() => !_ok;

        public bool IsErr(out E error)
        {
            error = _error;
            return !_ok;
        }

        /// <summary>
        /// Gives out both fields in one call. On an error the value is default(T), and on a value
        /// the error is default(E).
        /// </summary>
        public bool IsErr(out E error, out T value)
        {
            error = _error;
            value = _value;
            return !_ok;
        }

        /// <summary>
        /// Throws InvalidOperationException with the error's text in its message.
        /// </summary>
        public T Unwrap() => _ok ? _value : throw new InvalidOperationException($"Unwrap called on error: {_error}");

        /// <summary>
        /// The value; throws on an error (as Unwrap).
        /// </summary>
        public T GetResult() => Unwrap();

        public T OrElse(T fallback) => _ok ? _value : fallback;

        public TOut Match<TOut>(Func<T, TOut> ok, Func<E, TOut> err) => _ok ? ok(_value) : err(_error);

        public void Match(Action<T> ok, Action<E> err)
        {
            if (_ok) ok(_value);
            else err(_error);
        }

        /// <summary>
        /// Only the ok branch is asynchronous. The error result is wrapped in an already completed
        /// UniTask.
        /// </summary>
        public UniTask<TOut> MatchAsync<TOut>(Func<T, UniTask<TOut>> ok, Func<E, TOut> err) =>
            _ok ? ok(_value) : UniTask.FromResult(err(_error));

        public void MatchErr(Action<E> err)
        {
            if (!_ok) err(_error);
        }

        public override string ToString() => _ok ? $"Ok({_value})" : $"Err({_error})";
    }
}
