using System;
using System.Collections.Generic;

namespace Dornebex.Noah.Lib.Tools
{
    public static class Extensions
    {
        /// <summary>
        /// The value under key, or default(TValue) when there is none.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
