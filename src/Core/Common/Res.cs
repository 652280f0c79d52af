/*
 * Result type for operations that give no value. The implicit conversions let a method return an
 * exception or a message directly, as the file handlers do, and AndThen chains steps until the
 * first error.
 */
using System;

namespace Core.Common
{
    /// <summary>
    /// The outcome of an operation that gives no value: Ok, or an error held as an exception.
    /// A string or an exception converts to an error.
    /// </summary>
    public class Res
    {
        private readonly Exception _error;

        private Res(Exception error)
        {
            _error = error;
        }

        /// <summary>
        /// Ok holds no state, so one shared instance serves every Ok() call.
        /// </summary>
        private static readonly Res OkInstance = new Res(null);

        public static Res Ok() => OkInstance;

        /// <summary>
        /// A null exception still becomes an error, with the message "Unknown error", so Err never
        /// reads as Ok.
        /// </summary>
        public static Res Err(Exception error) => new Res(error ?? new Exception("Unknown error"));

        public static Res Err(string error) => new Res(new Exception(error));

        public static implicit operator Res(Exception error) => Err(error);

        public static implicit operator Res(string error) => Err(error);

        public bool IsOk() => _error == null;

        public bool IsErr() => _error != null;

        public bool IsErr(out Exception error)
        {
            error = _error;
            return _error != null;
        }

        public Exception Error => _error;

        public void Unwrap()
        {
            // Throws the stored exception object itself.
            if (_error != null) throw _error;
        }

        public TOut Match<TOut>(Func<TOut> ok, Func<Exception, TOut> err) => _error == null ? ok() : err(_error);

        public void Match(Action ok, Action<Exception> err)
        {
            if (_error == null) ok();
            else err(_error);
        }

        public void MatchErr(Action<Exception> err)
        {
            if (_error != null) err(_error);
        }

        /// <summary>
        /// An error skips next and returns this same result.
        /// </summary>
        public Res AndThen(Func<Res> next) => _error == null ? next() : this;

        public override string ToString() => _error == null ? "Ok" : $"Err({_error.Message})";
    }
}
