/*
 * General extension helpers for sequences, doubles and enums, each enumerating its source at most
 * once: actions per item with or without an index, max and min with a fallback for empty input,
 * the first matching index, consecutive pairs, a one-item sequence, comparison within a tolerance
 * and enum display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalvaRex.Common
{
    public static class Extensions
    {
        /// <summary>
        /// On a List&lt;T&gt;, the instance method List&lt;T&gt;.ForEach is chosen over this
        /// extension for the same Action&lt;T&gt;.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Passes each item with its index, from 0.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<int, T> action)
        {
            int i = 0;
            foreach (T item in source)
            {
                action(i++, item);
            }
        }

        public static TResult MaxOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector, TResult defaultValue)
        {
            // The values are materialised once, so the count check and Max never enumerate the
            // source twice; Max compares them with the default comparer of TResult.
            var values = source.Select(selector).ToList();
            return values.Count == 0 ? defaultValue : values.Max();
        }

        public static TResult MinOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector, TResult defaultValue)
        {
            // Works like MaxOrDefault but uses Min; an empty source returns defaultValue without
            // calling selector.
            var values = source.Select(selector).ToList();
            return values.Count == 0 ? defaultValue : values.Min();
        }

        /// <summary>
        /// Index of the first item that matches, -1 if none does.
        /// </summary>
        public static int FirstIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Consecutive pairs (a, b), (b, c)...; closed adds (last, first).
        /// </summary>
        public static IEnumerable<Tuple<T, T>> Pairs<T>(this IEnumerable<T> source, bool closed)
        {
            // Example: [a, b, c] gives (a, b), (b, c) and, when closed, (c, a); a single item
            // gives nothing either way.
            var list = source.ToList();
            for (int i = 0; i + 1 < list.Count; i++)
            {
                yield return Tuple.Create(list[i], list[i + 1]);
            }
            if (closed && list.Count > 1)
            {
                yield return Tuple.Create(list[list.Count - 1], list[0]);
            }
        }

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The boundary is inclusive: 1.0 and 1.5 with delta 0.5 count as equal.
        /// </summary>
        public static bool EqualsWithDelta(this double a, double b, double delta) => Math.Abs(a - b) <= delta;

        /// <summary>
        /// The value's [Description], or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value) =>
            (value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute)?.Description ?? value.ToString();
    }
}
