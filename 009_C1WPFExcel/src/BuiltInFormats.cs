/*
 * Maps built-in number-format ids to Excel-style format strings and turns Japanese era date codes
 * into .NET date formats. A static constructor fills one shared table, keyed by short ids, once
 * when the class is first used. GetFormats hands that same table to callers.
 * FormatJapaneseDateTime rewrites the era ("g") and era-year ("e") tokens in a format string and
 * then formats the value with DateTime.ToString.
 */
namespace C1.WPF.Excel
{
    using System;
    using System.Collections;
    using System.Globalization;

    internal class BuiltInFormats
    {
        /// <summary>
        /// Shared id-to-format table. Its keys are boxed short values, so lookups through
        /// IDictionary need a short key. Ids not listed in the constructor have no entry.
        /// </summary>
        private static IDictionary _formats;
        /// <summary>
        /// These three arrays run in parallel, one entry per era from the earliest to the latest:
        /// long name, short name, and a quoted single letter. Each is indexed by era number minus
        /// one.
        /// </summary>
        private static string[] _htEraGgg = new string[] { "明治", "大正", "昭和", "平成", "令和" };
        private static string[] _htEraGg = new string[] { "明", "大", "昭", "平", "令" };
        private static string[] _htEraG = new string[] { "'M'", "'T'", "'S'", "'H'", "'R'" };
        /// <summary>
        /// Dates before this one do not go through the Japanese calendar and keep a four-digit
        /// Gregorian year.
        /// </summary>
        private static System.DateTime _minJpDate = new System.DateTime(0x74c, 9, 8);
        /// <summary>
        /// Created on the first call to FormatJapaneseDateTime that needs it, then reused.
        /// </summary>
        private static Calendar _jpCalendar;

        static BuiltInFormats()
        {
            // Id 14 copies the current culture's short date pattern at the moment the class first
            // loads, so a later culture change does not update it.
            DateTimeFormatInfo shortTimePattern = CultureInfo.CurrentCulture.DateTimeFormat;
            _formats = new System.Collections.Generic.Dictionary<short, string>
            {
                { (short) 0, string.Empty },
                { (short) 1, "0" },
                { (short) 2, "0.00" },
                { (short) 3, "#,##0" },
                { (short) 4, "#,##0.00" },
                { (short) 5, "\"$\"#,##0_);(\"$\"#,##0)" },
                { (short) 6, "\"$\"#,##0_);[Red](\"$\"#,##0)" },
                { (short) 7, "\"$\"#,##0.00_);(\"$\"#,##0.00)" },
                { (short) 8, "\"$\"#,##0.00_);[Red](\"$\"#,##0.00)" },
                { (short) 9, "0%" },
                { (short) 10, "0.00%" },
                { (short) 11, "0.00E+00" },
                { (short) 12, "# ?/?" },
                { (short) 13, "# ??/??" },
                { (short) 14, shortTimePattern.ShortDatePattern },
                { (short) 15, "D-MMM-YY" },
                { (short) 0x10, "D-MMM" },
                { (short) 0x11, "MMM-YY" },
                { (short) 0x12, "h:mm AM/PM" },
                { (short) 0x13, "h:mm:ss AM/PM" },
                { (short) 20, "H:mm" },
                { (short) 0x15, "H:mm:ss" },
                { (short) 0x16, "M/D/YY H:mm" },
                { (short) 0x25, "_(#,##0_);(#,##0)" },
                { (short) 0x26, "_(#,##0_);[Red](#,##0)" },
                { (short) 0x27, "_(#,##0.00_);(#,##0.00)" },
                { (short) 40, "_(#,##0.00_);[Red](#,##0.00)" },
                { (short) 0x29, "_(\"$\"* #,##0_);_(\"$\"* (#,##0);_(\"$\"* \"-\"_);_(@_)" },
                { (short) 0x2a, "_(* #,##0_);_(* (#,##0);_(* \"-\"_);_(@_)" },
                { (short) 0x2b, "_(* #,##0.00_);_(* \\(#,##0.00\\);_(* \"-\"??_);_(@_)" },
                { (short) 0x2c, "_(\"$\"* #,##0.00_);_(\"$\"* \\(#,##0.00\\);_(\"$\"* \"-\"??_);_(@_)" },
                { (short) 0x2d, "mm:ss" },
                { (short) 0x2e, "[h]:mm:ss" },
                { (short) 0x2f, "mm:ss.0" },
                { (short) 0x30, "##0.0E+0" },
                { (short) 0x31, "@" },
                { (short) 30, "M/D/YY" },
                { (short) 0x1f, "YYYY\"年\"M\"月\"D\"日\"" },
                { (short) 0x20, "hh\"時\"mm\"分\";@" },
                { (short) 33, "hh\"時\"mm\"分\"ss\"秒\";@" },
                { (short) 0x37, "YYYY\"年\"M\"月\"" },
                { (short) 0x38, "M\"月\"D\"日\";@" },
                { (short) 0x39, "ge.M.D;@" },
                { (short) 0x3a, "ggge\"年\"M\"月\"D\"日\";@" }
            };
        }

        internal static IDictionary GetFormats()
        {
            // Returns the live shared table rather than a copy, so changes made by a caller are
            // seen by every other user.
            return _formats;
        }

        internal static string FormatJapaneseDateTime(string fmt, System.DateTime value)
        {
            if (value >= _minJpDate)
            {
                if (_jpCalendar == null)
                {
                    _jpCalendar = new JapaneseCalendar();
                }
                // GetEra numbers eras from one, which is why each array index below subtracts one.
                int era = _jpCalendar.GetEra(value);
                // Longer tokens are replaced before shorter ones, so "ggg" is not consumed as
                // three separate "g" tokens. Example: "ge.M.D;@" in era 4, year 5 becomes
                // "'H'5.M.D;@".
                fmt = XLStyle.ReplaceUnquoted(fmt, "ggg", _htEraGgg[era - 1]);
                fmt = XLStyle.ReplaceUnquoted(fmt, "gg", _htEraGg[era - 1]);
                fmt = XLStyle.ReplaceUnquoted(fmt, "g", _htEraG[era - 1]);
                // "ee" gives the era year padded to two digits; a lone "e" gives it unpadded.
                fmt = XLStyle.ReplaceUnquoted(fmt, "ee", _jpCalendar.GetYear(value).ToString("00"));
                fmt = XLStyle.ReplaceUnquoted(fmt, "e", _jpCalendar.GetYear(value).ToString());
            }
            else
            {
                // This branch uses plain Replace, not ReplaceUnquoted, so tokens inside quoted
                // text are replaced too.
                fmt = fmt.Replace("ee", "yyyy");
                fmt = fmt.Replace("e", "yyyy");
            }
            // Whatever tokens remain are handled by standard .NET date formatting.
            return value.ToString(fmt);
        }
    }
}
