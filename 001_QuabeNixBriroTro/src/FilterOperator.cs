/*
 * Holds the fixed table of filter operators and turns a filter value's text into a SQL literal or
 * pattern. Each entry pairs a field type with the SQL operator to emit, a value-processing mode, a
 * short symbol (Name) used in filter text and a wording (SimpleForm). GetFilterOperator and
 * GetSimpleFilterOperator look entries up by type and one of those two keys. ProcessValue
 * dispatches on the mode: it quotes text, normalizes booleans, integers and dates, builds LIKE
 * patterns that declare backslash as the escape character, splits between ranges, or passes
 * collection and SQL fragments through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal class FilterOperator
    {
        #region Enums

        /// <summary>
        /// Normal compares against a single literal. Contains, StartsWith and EndsWith add %
        /// wildcards around literal text. Matches translates a user wildcard pattern. Between
        /// splits "x and y". Passthru inserts the value unchanged.
        /// </summary>
        public enum ValueProcessTypeEnum
        {
            Normal,
            Contains,
            StartsWith,
            EndsWith,
            Matches,
            Between,
            Passthru
        }

        #endregion

        /// <summary>
        /// Both groups are greedy, so the split happens at the last " and ": "1 and 2 and 3" gives
        /// "1 and 2" and "3". IgnoreCase also accepts " AND ".
        /// </summary>
        private static readonly Regex BetweenPattern = new Regex("(.+) and (.+)",
                                                                RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Filled once by the static constructor; afterwards it is only searched.
        /// </summary>
        private static readonly List<FilterOperator> Operators = new List<FilterOperator>();

        /// <summary>
        /// Matches relative dates such as "3 days ago": digits, one space, then a unit phrase
        /// checked in ParseDateTime.
        /// </summary>
        private static readonly Regex RelativeDatePattern = new Regex(@"(\d+) (.+)",
                                                                     RegexOptions.Singleline);

        /// <summary>
        /// Chooses the branch ProcessValue takes for this operator's values.
        /// </summary>
        private readonly ValueProcessTypeEnum _valueProcessType;

        #region Constructors

        /// <summary>
        /// Several text entries share the SQL operator "like" or "not like" and differ only in mode
        /// and Name. Integer "&gt;=" and "&lt;=" are written "!&lt;" and "!&gt;" in filter text,
        /// while datetime uses "&gt;=" and "&lt;=". The collection entries emit "" or "not" before
        /// the passed-through filter SQL.
        /// </summary>
        static FilterOperator()
        {
            Operators.Add(new FilterOperator("text", "=", ValueProcessTypeEnum.Normal, "=", "equals"));
            Operators.Add(new FilterOperator("text", "!=", ValueProcessTypeEnum.Normal, "!=", "does not equal"));
            Operators.Add(new FilterOperator("boolean", "=", ValueProcessTypeEnum.Normal, "=", "equals"));
            Operators.Add(new FilterOperator("boolean", "!=", ValueProcessTypeEnum.Normal, "!=", "does not equal"));
            Operators.Add(new FilterOperator("text", "like", ValueProcessTypeEnum.Contains, "@", "contains"));
            Operators.Add(new FilterOperator("text", "not like", ValueProcessTypeEnum.Contains, "!@", "does not contain"));
            Operators.Add(new FilterOperator("text", "like", ValueProcessTypeEnum.StartsWith, "<@", "starts with"));
            Operators.Add(new FilterOperator("text", "not like", ValueProcessTypeEnum.StartsWith, "!<@", "does not start with"));
            Operators.Add(new FilterOperator("text", "like", ValueProcessTypeEnum.EndsWith, "@>", "ends with"));
            Operators.Add(new FilterOperator("text", "not like", ValueProcessTypeEnum.EndsWith, "!@>", "does not end with"));
            Operators.Add(new FilterOperator("text", "like", ValueProcessTypeEnum.Matches, "~", "matches"));
            Operators.Add(new FilterOperator("text", "not like", ValueProcessTypeEnum.Matches, "!~", "does not match"));
            Operators.Add(new FilterOperator("datetime", "=", ValueProcessTypeEnum.Normal, "=", "equals"));
            Operators.Add(new FilterOperator("datetime", "!=", ValueProcessTypeEnum.Normal, "!=", "does not equal"));
            Operators.Add(new FilterOperator("datetime", "<", ValueProcessTypeEnum.Normal, "<", "before"));
            Operators.Add(new FilterOperator("datetime", ">=", ValueProcessTypeEnum.Normal, ">=", "not before"));
            Operators.Add(new FilterOperator("datetime", ">", ValueProcessTypeEnum.Normal, ">", "after"));
            Operators.Add(new FilterOperator("datetime", "<=", ValueProcessTypeEnum.Normal, "<=", "not after"));
            Operators.Add(new FilterOperator("datetime", "between", ValueProcessTypeEnum.Between, "><", "between"));
            Operators.Add(new FilterOperator("datetime", "not between", ValueProcessTypeEnum.Between, "!><", "not between"));
            Operators.Add(new FilterOperator("integer", "=", ValueProcessTypeEnum.Normal, "=", "equals"));
            Operators.Add(new FilterOperator("integer", "!=", ValueProcessTypeEnum.Normal, "!=", "does not equal"));
            Operators.Add(new FilterOperator("integer", "<", ValueProcessTypeEnum.Normal, "<", "less than"));
            Operators.Add(new FilterOperator("integer", ">=", ValueProcessTypeEnum.Normal, "!<", "not less than"));
            Operators.Add(new FilterOperator("integer", ">", ValueProcessTypeEnum.Normal, ">", "greater than"));
            Operators.Add(new FilterOperator("integer", "<=", ValueProcessTypeEnum.Normal, "!>", "not greater than"));
            Operators.Add(new FilterOperator("integer", "between", ValueProcessTypeEnum.Between, "><", "between"));
            Operators.Add(new FilterOperator("integer", "not between", ValueProcessTypeEnum.Between, "!><", "not between"));
            Operators.Add(new FilterOperator("collection", "", ValueProcessTypeEnum.Passthru, "=", "member of"));
            Operators.Add(new FilterOperator("collection", "not", ValueProcessTypeEnum.Passthru, "!=", "not member of"));
            Operators.Add(new FilterOperator("sql", "", ValueProcessTypeEnum.Passthru, "=", "matches"));
        }

        public FilterOperator(string fieldType, string sqlOperator, ValueProcessTypeEnum valueProcessType,
                              string name, string simpleForm)
        {
            FieldType = fieldType;
            SqlOperator = sqlOperator;
            _valueProcessType = valueProcessType;
            Name = name;
            SimpleForm = simpleForm;
        }

        #endregion

        #region Public Properties

        public string FieldType { get; private set; }

        public string Name { get; private set; }
        public string SimpleForm { get; private set; }
        public string SqlOperator { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Wraps the value in single quotes and doubles any embedded quote, so "it's" becomes
        /// "'it''s'".
        /// </summary>
        public static string Escape(string value)
        {
            return Formatting.FormatWith("'{0}'",value.Replace("'", "''"));
        }

        /// <summary>
        /// Backslash is escaped first, so the backslashes added for %, [ and _ are not doubled
        /// again. For example, "50%_off" becomes "50\%\_off", read literally under the escape '\'
        /// clause that ProcessValue appends.
        /// </summary>
        private static string EscapeForLike(string text)
        {
            return text
                .Replace("\\", "\\\\")
                .Replace("%", "\\%")
                .Replace("[", "\\[")
                .Replace("_", "\\_");
        }

        /// <summary>
        /// Returns null when the type has no operator with that symbol; FilterItem reports that as
        /// an unknown operator.
        /// </summary>
        public static FilterOperator GetFilterOperator(string type, string name)
        {
            return
                Operators.FirstOrDefault(item => item.FieldType == type && item.Name == name);
        }

        /// <summary>
        /// Same lookup, keyed on the wording, for example "contains" for type "text".
        /// </summary>
        public static FilterOperator GetSimpleFilterOperator(string type, string name)
        {
            return Operators.FirstOrDefault(item => item.FieldType == type && item.SimpleForm == name);
        }

        /// <summary>
        /// Absolute dates are parsed by DateTime.TryParse in the current culture. Otherwise
        /// "&lt;n&gt; &lt;unit&gt; ago" or "&lt;n&gt; &lt;unit&gt; from now" is applied to the
        /// local current time; "2 weeks ago" subtracts 14 days. A matching pattern with an unlisted
        /// phrase leaves the current time. If nothing matches, d keeps the DateTime.MinValue set by
        /// the failed TryParse.
        /// </summary>
        private static string ParseDateTime(string value)
        {
            DateTime d;
            if (!DateTime.TryParse(value, out d))
            {
                var m = RelativeDatePattern.Match(value);
                if (m.Success)
                {
                    var units = Types.MakeInt(m.Groups[1].Value);
                    d = DateTime.Now;
                    var text = m.Groups[2].Value;
                    if (text == "day ago" || text == "days ago")
                    {
                        d = d.AddDays(-units);
                    }
                    else if (text == "week ago" || text == "weeks ago")
                    {
                        // A week is counted as 7 days.
                        d = d.AddDays(-(units*7));
                    }
                    else if (text == "month ago" || text == "months ago")
                    {
                        d = d.AddMonths(-units);
                    }
                    else if (text == "year ago" || text == "years ago")
                    {
                        d = d.AddYears(-units);
                    }
                    else if (text == "hour ago" || text == "hours ago")
                    {
                        d = d.AddHours(-units);
                    }
                    else if (text == "minute ago" || text == "minutes ago")
                    {
                        d = d.AddMinutes(-units);
                    }
                    else if (text == "second ago" || text == "seconds ago")
                    {
                        d = d.AddSeconds(-units);
                    }
                    else if (text == "day from now" || text == "days from now")
                    {
                        d = d.AddDays(units);
                    }
                    else if (text == "week from now" || text == "weeks from now")
                    {
                        d = d.AddDays(units*7);
                    }
                    else if (text == "month from now" || text == "months from now")
                    {
                        d = d.AddMonths(units);
                    }
                    else if (text == "year from now" || text == "years from now")
                    {
                        d = d.AddYears(units);
                    }
                    else if (text == "hour from now" || text == "hours from now")
                    {
                        d = d.AddHours(units);
                    }
                    else if (text == "minute from now" || text == "minutes from now")
                    {
                        d = d.AddMinutes(units);
                    }
                    else if (text == "second from now" || text == "seconds from now")
                    {
                        d = d.AddSeconds(units);
                    }
                }
            }
            // Emitted as a quoted literal in the fixed "yyyy-MM-dd HH:mm:ss" form, whatever the
            // input format.
            return Escape(d.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Uses this operator's own field type and mode.
        /// </summary>
        public string ProcessValue(string value)
        {
            return ProcessValue(value, FieldType, _valueProcessType);
        }

        /// <summary>
        /// Any combination not handled below, such as Normal with a collection or sql type, yields
        /// "1=0".
        /// </summary>
        public static string ProcessValue(string value, string fieldType, ValueProcessTypeEnum valueProcessType)
        {
            if (valueProcessType == ValueProcessTypeEnum.Normal)
            {
                if (fieldType == "text")
                {
                    return Escape(value);
                }
                if (fieldType == "boolean")
                {
                    // Matching is exact and case-sensitive, so "Y" or "TRUE" give 0, as does any
                    // other text.
                    var result = value == "y" || value == "yes"
                                 || value == "t" || value == "true"
                                 || value == "1";
                    return result ? "1" : "0";
                }
                if (fieldType == "integer")
                {
                    // The text is round-tripped through Types.MakeInt and Types.MakeString rather
                    // than inserted as written.
                    return Types.MakeString(Types.MakeInt(value));
                }
                if (fieldType == "datetime")
                {
                    return ParseDateTime(value);
                }
            }
            else
            {
                if (valueProcessType == ValueProcessTypeEnum.Contains)
                {
                    // For example, "ab" becomes "'%ab%' escape '\'".
                    return Escape("%" + EscapeForLike(value) + "%") + " escape '\\'";
                }
                if (valueProcessType == ValueProcessTypeEnum.StartsWith)
                {
                    return Escape(EscapeForLike(value) + "%") + " escape '\\'";
                }
                if (valueProcessType == ValueProcessTypeEnum.EndsWith)
                {
                    return Escape("%" + EscapeForLike(value)) + " escape '\\'";
                }
                if (valueProcessType == ValueProcessTypeEnum.Matches)
                {
                    return Escape(WildcardToLikePattern(value)) + " escape '\\'";
                }
                if (valueProcessType == ValueProcessTypeEnum.Between)
                {
                    // Each side is processed as a Normal value of the same field type, so "1 and
                    // 5" for an integer field becomes "1 and 5". Date sides become two quoted
                    // literals.
                    var m = BetweenPattern.Match(value);
                    if (!m.Success)
                        return "1=0";
                    return ProcessValue(m.Groups[1].Value, fieldType, ValueProcessTypeEnum.Normal)
                           + " and "
                           + ProcessValue(m.Groups[2].Value, fieldType, ValueProcessTypeEnum.Normal);
                }
                if (valueProcessType == ValueProcessTypeEnum.Passthru)
                {
                    // Collection and sql values arrive as ready SQL, for example from
                    // GetCollectionFilter, and are inserted as they are.
                    return value;
                }
            }
            return "1=0";
        }

        /// <summary>
        /// Translates a user wildcard into a LIKE pattern. * becomes %, ? becomes _, a literal % or
        /// _ gets a backslash, [...] classes are copied through, and ` escapes the next character.
        /// For example, "a*b?" gives "a%b_" and "`[x" gives "\[x".
        /// </summary>
        private static string WildcardToLikePattern(string wildcard)
        {
            var result = new StringBuilder();
            var inClass = false;
            var escape = false;
            foreach (var c in wildcard.ToCharArray())
            {
                if (escape)
                {
                    // After a backtick, the characters `, [, ] and \ get a backslash so that LIKE
                    // reads them literally. Any other character is copied as it is.
                    if (c == '`' || c == '[' || c == ']' || c == '\\')
                    {
                        result.Append('\\');
                    }
                    result.Append(c);
                    escape = false;
                }
                else
                {
                    if (c == '`')
                    {
                        escape = true;
                    }
                    else if (c == '\\')
                    {
                        // A backslash is doubled even inside a class, because this check comes
                        // before the class handling.
                        result.Append("\\\\");
                    }
                    else
                    {
                        // Inside a class only "]" is recognized, to close it; *, ?, % and _ are
                        // copied unchanged.
                        if (inClass)
                        {
                            if (c == ']')
                            {
                                inClass = false;
                            }
                            result.Append(c);
                        }
                        else
                        {
                            if (c == '*')
                            {
                                result.Append('%');
                            }
                            else if (c == '?')
                            {
                                result.Append('_');
                            }
                            else if (c == '%')
                            {
                                result.Append("\\%");
                            }
                            else if (c == '_')
                            {
                                result.Append("\\_");
                            }
                            else
                            {
                                result.Append(c);
                                if (c == '[')
                                {
                                    inClass = true;
                                }
                            }
                        }
                    }
                }
            }
            return result.ToString();
        }

        #endregion
    }
}
