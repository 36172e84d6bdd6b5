using System.Collections.Generic;
using System.Linq;

namespace QuabeNix.Foundation
{
    /// <summary>Text formatting helpers; every method can be called statically or as an extension.</summary>
    public static class Formatting
    {
        /// <summary>string.Format with this format.</summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>The singular text when the count is 1, else the plural format filled with the count.</summary>
        public static string Plural(this string singular, string plural, int count)
        {
            return count == 1 ? singular : plural.FormatWith(count);
        }

        /// <summary>One CSV line: each value quoted (inner quotes doubled), separated by commas.</summary>
        public static string ToCsvLine(params string[] values)
        {
            return ToCsvLine((IEnumerable<string>)values);
        }

        public static string ToCsvLine(this IEnumerable<string> values)
        {
            return values.Select(item => "\"" + Types.MakeString(item).Replace("\"", "\"\"") + "\"").JoinWith(",");
        }
    }
}
