// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.Extensions (served by no registry).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class Extensions
    {
        public static DateTime SubtractMinutes(this DateTime time, int minutes) => time.AddMinutes(-minutes);

        public static DateTime SubtractHours(this DateTime time, int hours) => time.AddHours(-hours);

        public static DateTime SubtractMilliseconds(this DateTime time, double milliseconds) => time.AddMilliseconds(-milliseconds);

        public static string ToStringTime(this DateTime time) => time.ToString("HH:mm:ss");

        public static string ToSqlStringLocal(this DateTime time) => time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static string ToString<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

        public static void AddRange<T>(this ConcurrentBag<T> bag, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                bag.Add(item);
            }
        }

        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> items,
            Func<TSource, TKey> key, Func<TSource, TValue> value)
            => new ConcurrentDictionary<TKey, TValue>(items.Select(i => new KeyValuePair<TKey, TValue>(key(i), value(i))));

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;

        public static string ToStringLog(this object item) => item == null ? "null" : JsonSerializer.Serialize(item, item.GetType());
    }
}
