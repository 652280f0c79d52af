/*
 * Helpers that Core code calls on strings, sequences, exceptions and UI graphics. The sequence
 * helpers walk an IEnumerable once and stop as early as they can. TryGetFirst and ToOpt pass their
 * results to Opt, and AnimateAlpha runs a fade across frames through UniTask.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Common
{
    /// <summary>
    /// Small helpers on collections, options and UI graphics.
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool IsOperationCanceledException(this Exception exception) => exception is OperationCanceledException;

        /// <summary>
        /// Counts come from ICollection or IReadOnlyCollection when the sequence has one, so lists
        /// and arrays are not walked. Any other sequence is started and asked for one element only.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            if (items == null) return true;
            if (items is ICollection<T> collection) return collection.Count == 0;
            if (items is IReadOnlyCollection<T> readOnly) return readOnly.Count == 0;
            using var enumerator = items.GetEnumerator();
            return !enumerator.MoveNext();
        }

        /// <summary>
        /// True for text that holds something besides white space.
        /// </summary>
        public static bool IsCorrect(this string text) => !string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// True for a collection that holds something.
        /// </summary>
        public static bool IsCorrect<T>(this IEnumerable<T> items) => !items.IsNullOrEmpty();

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items) action(item);
        }

        public static bool TryGetFirst<T>(this IEnumerable<T> items, Func<T, bool> predicate, out T found)
        {
            foreach (var item in items)
            {
                if (!predicate(item)) continue;
                found = item;
                return true;
            }

            found = default;
            return false;
        }

        /// <summary>
        /// Found values go through Opt.Some, which turns null into None, so a matching null element
        /// gives None just as no match does.
        /// </summary>
        public static Opt<T> TryGetFirst<T>(this IEnumerable<T> items, Func<T, bool> predicate) =>
            items.TryGetFirst(predicate, out var found) ? Opt<T>.Some(found) : Opt<T>.None();

        public static bool TryGetFirst<T>(this IEnumerable<T> items, out T found) => items.TryGetFirst(_ => true, out found);

        /// <summary>
        /// Compares with the type's default equality and counts from zero: in a, b, c the index of
        /// c is 2, and no match gives -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            var index = 0;
            var comparer = EqualityComparer<T>.Default;
            foreach (var candidate in items)
            {
                if (comparer.Equals(candidate, item)) return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Starts one task per item at once and gives them all, e.g. for UniTask.WhenAll.
        /// </summary>
        public static UniTask<TOut>[] USelect<T, TOut>(this IEnumerable<T> items, Func<T, UniTask<TOut>> start)
        {
            // The list is filled before returning, so every task is started here, before the
            // caller awaits any of them.
            var tasks = new List<UniTask<TOut>>();
            foreach (var item in items) tasks.Add(start(item));
            return tasks.ToArray();
        }

        /// <summary>
        /// A null value gives None.
        /// </summary>
        public static Opt<T> ToOpt<T>(this T value) => Opt<T>.Some(value);

        /// <summary>
        /// Fades the graphic's alpha to the target over the duration (unscaled time), a step each frame.
        /// </summary>
        public static async UniTask AnimateAlpha(this Graphic graphic, float targetAlpha, TimeSpan duration,
            CancellationToken cancellationToken = default)
        {
            var startAlpha = graphic.color.a;
            var seconds = (float)duration.TotalSeconds;
            var elapsed = 0f;
            // A zero or negative duration skips the loop and sets the target at once. Example: a
            // 0.5 s fade from alpha 1 to 0 with 0.1 s frames sets 1, 0.8, 0.6 and so on, then sets
            // 0 once elapsed reaches about 0.5.
            while (elapsed < seconds)
            {
                cancellationToken.ThrowIfCancellationRequested();
                SetAlpha(graphic, Mathf.Lerp(startAlpha, targetAlpha, elapsed / seconds));
                await UniTask.Yield(PlayerLoopTiming.Update, cancellationToken);
                // A Unity object destroyed during the wait compares equal to null, so the fade
                // stops there without touching it again.
                if (graphic == null) return;
                elapsed += Time.unscaledDeltaTime;
            }

            SetAlpha(graphic, targetAlpha);
        }

        private static void SetAlpha(Graphic graphic, float alpha)
        {
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
    }
}
