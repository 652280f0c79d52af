/*
 * Optional value type with Some and None, mapping through AndThen, filtering and matching. OptNone
 * and the implicit conversions let code return a plain value or Opt.None wherever an Opt is
 * expected.
 */
using System;
using System.Collections.Generic;

namespace Core.Common
{
    /// <summary>
    /// An optional value: Some(value) or None. A default Opt is None, and a null value is None.
    /// </summary>
    public readonly struct Opt<T> : IEquatable<Opt<T>>
    {
        private readonly T _value;
        private readonly bool _some;

        private Opt(T value)
        {
            _value = value;
            // Null decides the state: Some(null) gives None, while a value type such as int is
            // always Some, even 0.
            _some = value != null;
        }

        public static Opt<T> Some(T value) => new Opt<T>(value);

        public static Opt<T> None() => default;

        public static implicit operator Opt<T>(T value) => new Opt<T>(value);

        public static implicit operator Opt<T>(OptNone none) => default;

        public bool IsSome() => _some;

        public bool IsSome(out T value)
        {
            // On None the out value is default.
            value = _some ? _value : default;
            return _some;
        }

        public bool IsNone() => !_some;

        public bool IsSomeAnd(Func<T, bool> predicate) => _some && predicate(_value);

        /// <summary>
        /// Throws InvalidOperationException naming the type, e.g. "Unwrap called on None of
        /// String".
        /// </summary>
        public T Unwrap() => _some ? _value : throw new InvalidOperationException($"Unwrap called on None of {typeof(T).Name}");

        /// <summary>
        /// The value; throws on None.
        /// </summary>
        public T Value => Unwrap();

        public T OrElse(T fallback) => _some ? _value : fallback;

        public T OrDefault() => _some ? _value : default;

        public Opt<TOut> AndThen<TOut>(Func<T, Opt<TOut>> bind) => _some ? bind(_value) : Opt<TOut>.None();

        /// <summary>
        /// A false predicate turns Some into None, and a None stays None without calling the
        /// predicate.
        /// </summary>
        public Opt<T> Filter(Func<T, bool> predicate) => _some && predicate(_value) ? this : None();

        public TOut Match<TOut>(Func<T, TOut> some, Func<TOut> none) => _some ? some(_value) : none();

        public void Match(Action<T> some, Action none)
        {
            if (_some) some(_value);
            else none();
        }

        public void IfSome(Action<T> action)
        {
            if (_some) action(_value);
        }

        /// <summary>
        /// Two Nones are equal whatever they hold, and two Somes compare their values with the
        /// type's default equality.
        /// </summary>
        public bool Equals(Opt<T> other) =>
            _some == other._some && (!_some || EqualityComparer<T>.Default.Equals(_value, other._value));

        public override bool Equals(object obj) => obj is Opt<T> other && Equals(other);

        /// <summary>
        /// None hashes to 0, matching Equals.
        /// </summary>
        public override int GetHashCode() => _some ? EqualityComparer<T>.Default.GetHashCode(_value) : 0;

        public static bool operator ==(Opt<T> a, Opt<T> b) => a.Equals(b);

        public static bool operator !=(Opt<T> a, Opt<T> b) => !a.Equals(b);

        /// <summary>
        /// Example: Some(5) prints as "Some(5)".
        /// </summary>
        public override string ToString() => _some ? $"Some({_value})" : "None";
    }
}
