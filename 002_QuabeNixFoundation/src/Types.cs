using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace QuabeNix.Foundation
{
    /// <summary>Conversion and collection helpers; every method can be called statically or as an extension.</summary>
    public static class Types
    {
        #region Conversions

        /// <summary>Text of a value; "" for null or DBNull, never null.</summary>
        public static string MakeString(this object value)
        {
            return MakeString(value, "");
        }

        /// <summary>Text of a value; the default for null or DBNull.</summary>
        public static string MakeString(this object value, string defaultValue)
        {
            return IsNull(value) ? defaultValue : value.ToString() ?? "";
        }

        public static int MakeInt(this object value)
        {
            return MakeInt0(value) ?? 0;
        }

        public static int MakeInt(this object value, int defaultValue)
        {
            return MakeInt0(value) ?? defaultValue;
        }

        /// <summary>The value as an int; null when empty or not a number in range.</summary>
        public static int? MakeInt0(this object value)
        {
            var result = MakeDecimal0(value);
            return result >= int.MinValue && result <= int.MaxValue ? (int?)Math.Round(result.Value) : null;
        }

        public static long MakeLong(this object value)
        {
            return MakeLong0(value) ?? 0;
        }

        public static long? MakeLong0(this object value)
        {
            var result = MakeDecimal0(value);
            return result >= long.MinValue && result <= long.MaxValue ? (long?)Math.Round(result.Value) : null;
        }

        public static decimal MakeDecimal(this object value)
        {
            return MakeDecimal0(value) ?? 0;
        }

        /// <summary>The value as a decimal (numbers, numeric text, enums, RowIds); null when empty or invalid.</summary>
        public static decimal? MakeDecimal0(this object value)
        {
            if (value is RowId)
                return ((RowId)value).Value;

            if (IsNull(value) || value is DateTime)
                return null;

            if (value is string)
            {
                decimal result;
                return decimal.TryParse(((string)value).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? (decimal?)result : null;
            }

            try
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is OverflowException || ex is FormatException)
            {
                return null;
            }
        }

        public static bool MakeBool(this object value)
        {
            return MakeBool0(value) ?? false;
        }

        public static bool MakeBool(this object value, bool defaultValue)
        {
            return MakeBool0(value) ?? defaultValue;
        }

        /// <summary>The value as a bool: a bool, "true"/"false" or a number (non-zero is true); null when empty or invalid.</summary>
        public static bool? MakeBool0(this object value)
        {
            if (value is bool)
                return (bool)value;

            bool result;
            if (value is string && bool.TryParse(((string)value).Trim(), out result))
                return result;

            var number = MakeDecimal0(value);
            return number.HasValue ? number != 0 : (bool?)null;
        }

        public static DateTime MakeDateTime(this object value)
        {
            return MakeDateTime0(value) ?? DateTime.MinValue;
        }

        /// <summary>The value as a DateTime (a DateTime or date text); null when empty or invalid.</summary>
        public static DateTime? MakeDateTime0(this object value)
        {
            if (value is DateTime)
                return (DateTime)value;

            DateTime result;
            return DateTime.TryParse(MakeString(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? (DateTime?)result : null;
        }

        public static Guid MakeGuid(this object value)
        {
            return MakeGuid0(value) ?? Guid.Empty;
        }

        /// <summary>The value as a Guid (a Guid, 16 bytes or Guid text); null when empty or invalid.</summary>
        public static Guid? MakeGuid0(this object value)
        {
            if (value is Guid)
                return (Guid)value;

            var bytes = value as byte[];
            if (bytes != null)
                return bytes.Length == 16 ? new Guid(bytes) : (Guid?)null;

            Guid result;
            return Guid.TryParse(MakeString(value).Trim(), out result) ? (Guid?)result : null;
        }

        /// <summary>Parses a version; null when the text is no version.</summary>
        public static Version MakeVersion(this string value)
        {
            Version result;
            return Version.TryParse(MakeString(value).Trim(), out result) ? result : null;
        }

        /// <summary>The enum value named (case-insensitive) or numbered by the value; the default otherwise.</summary>
        public static T ToEnum<T>(this object value, T defaultValue) where T : struct
        {
            if (value is T)
                return (T)value;

            T result;
            if (!Enum.TryParse(MakeString(value).Trim(), true, out result))
                return defaultValue;

            return Enum.IsDefined(typeof(T), result) || typeof(T).IsDefined(typeof(FlagsAttribute), false) ? result : defaultValue;
        }

        public static string ToString(this bool value, string whenTrue, string whenFalse)
        {
            return value ? whenTrue : whenFalse;
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        #endregion

        #region Text

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static string IfEmpty(this string value, string fallback)
        {
            return IsEmpty(value) ? fallback : value;
        }

        public static bool IsInt(this string value)
        {
            int result;
            return int.TryParse(value, out result);
        }

        public static bool IsGuid(this string value)
        {
            Guid result;
            return Guid.TryParse(value, out result);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string Join(string separator, params string[] values)
        {
            return Join(separator, (IEnumerable<string>)values);
        }

        public static string Join(string separator, IEnumerable<string> values)
        {
            return JoinWith(values, separator);
        }

        public static string JoinWith<T>(this IEnumerable<T> values, string separator)
        {
            return string.Join(separator, values ?? Enumerable.Empty<T>());
        }

        /// <summary>Joins the lines with CR LF.</summary>
        public static string JoinLines<T>(this IEnumerable<T> values)
        {
            return JoinWith(values, "\r\n");
        }

        /// <summary>Parses XML text; null when the text is not XML.</summary>
        public static XElement ToXElement(this string xml)
        {
            if (IsEmpty(xml))
                return null;

            try
            {
                return XElement.Parse(xml);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>Value of the direct child element with this name; "" when there is none.</summary>
        public static string GetElementValue(this XContainer element, XName name)
        {
            var child = element == null ? null : element.Element(name);
            return child == null ? "" : child.Value;
        }

        public static byte[] Utf8Encode(this string value)
        {
            return Encoding.UTF8.GetBytes(MakeString(value));
        }

        public static string Utf8Decode(this byte[] value)
        {
            return value == null ? null : Encoding.UTF8.GetString(value);
        }

        public static string Base64Encode(this byte[] value)
        {
            return value == null ? "" : Convert.ToBase64String(value);
        }

        /// <summary>Decodes Base64 text; null when the text is not Base64.</summary>
        public static byte[] Base64Decode(this string value)
        {
            try
            {
                return Convert.FromBase64String(MakeString(value).Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Percent-encodes every reserved character (spaces too, so the result holds no space).</summary>
        public static string UrlEncode(this string value)
        {
            return Uri.EscapeDataString(MakeString(value));
        }

        public static string UrlDecode(this string value)
        {
            return Uri.UnescapeDataString(MakeString(value));
        }

        #endregion

        #region Numbers and dates

        /// <summary>True when min &lt;= value &lt;= max.</summary>
        public static bool IsInRange(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        public static int MakeInRange(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static bool IsOdd(this int value)
        {
            return value % 2 != 0;
        }

        public static DateTime StripMilliseconds(this DateTime value)
        {
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        }

        public static TimeSpan GetElapsed(this DateTime since)
        {
            return DateTime.Now - since;
        }

        #endregion

        #region Collections

        public static bool IsEmpty<T>(this IEnumerable<T> values)
        {
            return values == null || !values.Any();
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> values)
        {
            return !IsEmpty(values);
        }

        public static bool IsOneOf<T>(this T value, params T[] set)
        {
            return set.Contains(value);
        }

        /// <summary>Value under the key; default when the key is null or missing.</summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue result;
            return key != null && dictionary.TryGetValue(key, out result) ? result : default(TValue);
        }

        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items)
                target.Add(item);
        }

        public static void RemoveRange<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
                target.Remove(item);
        }

        /// <summary>Replaces the content of the collection with the items.</summary>
        public static void ResetWith<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            var newItems = items.ToArray();
            target.Clear();
            AddRange(target, newItems);
        }

        public static void RemoveWhere<T>(this ICollection<T> target, Func<T, bool> predicate)
        {
            RemoveRange(target, target.Where(predicate));
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        #endregion

        /// <summary>Messages, types and stack traces of the exception and all its inner exceptions.</summary>
        public static string GetFullStackTrace(Exception ex)
        {
            return ex == null ? "" : new Error(ex).FullStackTrace;
        }
    }
}
