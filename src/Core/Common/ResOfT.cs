/*
 * Result that holds either a value of T or an exception. The error alone decides the state, and
 * the value field is default on error. Conversions from T, Exception and string let methods return
 * either directly. AndThen chains steps, Ok turns a result into an Opt, and ToRes drops the value.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Core.Common
{
    /// <summary>
    /// A value, or an error held as an exception. A value, an exception or a string (an error
    /// message) converts to it; a Res&lt;string&gt; value is made with Ok.
    /// </summary>
    public class Res<T>
    {
        private readonly T _value;
        private readonly Exception _error;

        private Res(T value, Exception error)
        {
            _value = value;
            _error = error;
        }

        public static Res<T> Ok(T value) => new Res<T>(value, null);

        /// <summary>
        /// Err always holds an exception: a null one is replaced by one with the message "Unknown
        /// error".
        /// </summary>
        public static Res<T> Err(Exception error) => new Res<T>(default, error ?? new Exception("Unknown error"));

        public static Res<T> Err(string error) => new Res<T>(default, new Exception(error));

        public static implicit operator Res<T>(T value) => Ok(value);

        public static implicit operator Res<T>(Exception error) => Err(error);

        public static implicit operator Res<T>(string error) => Err(error);


        public bool IsOk() => _error == null;

        /// <summary>
        /// The out value is the stored one even on error, where it is default.
        /// </summary>
        public bool IsOk(out T value)
        {
            value = _value;
            return _error == null;
        }

        public bool IsErr() => _error != null;

        public bool IsErr(out Exception error)
        {
            error = _error;
            return _error != null;
        }

        /// <summary>
        /// Gives both parts in one call, and on error the value is default.
        /// </summary>
        public bool IsErr(out Exception error, out T value)
        {
            error = _error;
            value = _value;
            return _error != null;
        }

        public Exception Error => _error;

        /// <summary>
        /// On error the stored exception is thrown.
        /// </summary>
        public T Unwrap() => _error == null ? _value : throw _error;

        public T OrElse(T fallback) => _error == null ? _value : fallback;

        /// <summary>
        /// Converting to Opt turns an Ok null value into None, as well as an error.
        /// </summary>
        public Opt<T> Ok() => _error == null ? Opt<T>.Some(_value) : Opt<T>.None();

        public TOut Match<TOut>(Func<T, TOut> ok, Func<Exception, TOut> err) => _error == null ? ok(_value) : err(_error);

        public void Match(Action<T> ok, Action<Exception> err)
        {
            if (_error == null) ok(_value);
            else err(_error);
        }

        public UniTask<TOut> MatchAsync<TOut>(Func<T, UniTask<TOut>> ok, Func<Exception, TOut> err) =>
            _error == null ? ok(_value) : UniTask.FromResult(err(_error));

        public void MatchErr(Action<Exception> err)
        {
            if (_error != null) err(_error);
        }

        /// <summary>
        /// On error the same exception is passed on under the new value type, and next is not
        /// called.
        /// </summary>
        public Res<TOut> AndThen<TOut>(Func<T, Res<TOut>> next) => _error == null ? next(_value) : Res<TOut>.Err(_error);

        public Res ToRes() => _error == null ? Res.Ok() : Res.Err(_error);

        public override string ToString() => _error == null ? $"Ok({_value})" : $"Err({_error.Message})";
    }
}
