// Stand-in for the LORVIVIO.Base.Extensions extension methods (maker's framework library, not available).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// String formatting extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// String.Format with the current culture.
        /// </summary>
        public static string FormatCurrent(this string format, params object[] args)
        {
            return String.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats a value with the invariant culture.
        /// </summary>
        public static string ToStringInvariant<T>(this T value) where T : IFormattable
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Collection extensions.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds every entry of other; a key already present throws ArgumentException.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> other)
        {
            foreach (KeyValuePair<TKey, TValue> pair in other)
                dictionary.Add(pair.Key, pair.Value);
        }
    }
}
