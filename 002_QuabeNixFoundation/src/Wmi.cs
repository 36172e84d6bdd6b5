/*
 * Runs WQL queries through ManagementObjectSearcher and turns each returned ManagementObject into
 * one row of a DataTable. QueryTable gathers the matching objects, stopping after the first when
 * oneOnly is set, then EncodeManagementObject adds columns as needed and writes a row per object,
 * converting WMI datetimes and replacing trademark text in strings. Query and QueryOne reduce that
 * table to a row array or a single row, and Lookup does the same for one object fetched by path. A
 * ManagementException from QueryTable is rethrown as WmiException, or WmiTimeoutException for
 * timeouts. The static QueryTimeout is shared by every later query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using QuabeNix.Foundation;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    ///<summary>
    /// Provides <see cref="DataTable"/>-centric access to WMI.
    ///</summary>
    public static class Wmi
    {
        const string DefaultScope = @"root\cimv2";

        /// <summary>
        /// Thirty seconds unless changed through QueryTimeout; QueryTable copies it into the
        /// searcher options on each call.
        /// </summary>
        static TimeSpan _queryTimeout = TimeSpan.FromSeconds(30);

        public static TimeSpan QueryTimeout
        {
            get { return _queryTimeout; }
            set { _queryTimeout = value; }
        }

        /// <summary>
        /// For example "Intel(R) Core(TM)" becomes "Intel® Core™".
        /// </summary>
        static string CleanSpecialCharacters(string text)
        {
            return text.Replace("(R)", "®").Replace("(TM)", "™");
        }

        internal static void EncodeManagementObject(ManagementObject o, DataTable result)
        {
            var wmiPath = o.Path.ToString();

            // When the path string equals its relative form it carries no namespace, so the scope
            // path and a colon are prepended to make the wmi-path value complete.
            if (wmiPath == o.Path.RelativePath)
                wmiPath = o.Scope.Path + @":" + wmiPath;

            if (!result.Columns.Contains("wmi-path"))
                result.Columns.Add("wmi-path", typeof(string));

            foreach (PropertyData prop in o.Properties)
            {
                // Columns are only ever added, so encoding objects with different properties into
                // one table widens it, and earlier rows hold DBNull in columns added later.
                if (!result.Columns.Contains(prop.Name))
                {
                    // Only string arrays get an array column; numbers, dates and every other array
                    // property are given a string column.
                    Type type = typeof(string);

                    if (prop.IsArray)
                        if (prop.Type == CimType.String)
                            type = typeof(string[]);

                    result.Columns.Add(prop.Name, type);
                }
            }

            DataRow row = result.NewRow();

            foreach (PropertyData prop in o.Properties)
            {
                object value = prop.Value;

                // Datetimes are parsed, single strings are cleaned, and string arrays are cleaned
                // in place before being stored; any other value is stored as returned.
                if (prop.Type == CimType.DateTime)
                    value = ParseWmiDate(value);

                else if (prop.Type == CimType.String && !prop.IsArray)
                    value = CleanSpecialCharacters(Types.MakeString(value));

                else if (prop.Type == CimType.String && prop.IsArray && value is string[])
                {
                    var texts = (string[])value;

                    for (int i = 0; i < texts.Length; i++)
                        texts[i] = CleanSpecialCharacters(texts[i]);

                    value = texts;
                }

                row[prop.Name] = value;
            }

            // The path column is filled last, after all property values are set on the row.
            row["wmi-path"] = wmiPath;
            result.Rows.Add(row);
        }


        ///<summary>
        /// Escapes the given path by doubling backslashes, which are common in WMI scopes and WQL values.
        ///</summary>
        public static string Escape(string path)
        {
            // Backslashes are doubled before quotes are escaped so the backslash added before each
            // quote is not doubled again: a\b'c becomes a\\b\'c.
            return path
                .Replace(@"\", @"\\")
                .Replace(@"'", @"\'");
        }

        public static DataRow Lookup(string path)
        {
            using (var o = new ManagementObject(path))
            using (var result = new DataTable("WMI"))
            {
                result.Locale = CultureInfo.CurrentCulture;
                Wmi.EncodeManagementObject(o, result);
                // The row is taken from a one-object table, so it is null only if encoding added
                // no row.
                return result.Rows.Count == 0 ? null : result.Rows[0];
            }
        }

        ///<summary>
        /// Converts a WMI datetime value to a .NET <see cref="DateTime"/>.
        ///</summary>
        static DateTime ParseWmiDate(object value)
        {
            try
            {
                // Expects fourteen date and time digits, a dot, six fraction digits that are
                // ignored, and a signed three-digit offset in minutes captured by group 7.
                Match match = Regex.Match(Types.MakeString(value),
                    @"(\d\d\d\d)(\d\d)(\d\d)(\d\d)(\d\d)(\d\d)\.\d\d\d\d\d\d([+-]\d\d\d)");

                if (match.Success)
                {
                    var result = new DateTime(
                        year: Types.MakeInt(match.Groups[1].Value),
                        month: Types.MakeInt(match.Groups[2].Value),
                        day: Types.MakeInt(match.Groups[3].Value),
                        hour: Types.MakeInt(match.Groups[4].Value),
                        minute: Types.MakeInt(match.Groups[5].Value),
                        second: Types.MakeInt(match.Groups[6].Value)
                    );

                    int timezoneOffset = Types.MakeInt(match.Groups[7].Value);
                    // The machine's current offset from UTC, in minutes, measured at the moment of
                    // parsing.
                    int localOffset = (int)DateTime.Now.Subtract(DateTime.Now.ToUniversalTime()).TotalMinutes;

                    // The value is shifted from the offset it carries into local time: an offset
                    // of +060 on a machine at +120 adds 60 minutes.
                    if (timezoneOffset != localOffset)
                        result = result.AddMinutes(localOffset - timezoneOffset);

                    return result;
                }

                // Text that does not match the pattern falls back to Types.MakeDateTime; any
                // exception, such as an out-of-range month, yields DateTime.MinValue.
                return Types.MakeDateTime(value);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        public static DataRow[] Query(string scope, string wql)
        {
            return Query(scope, wql, false);
        }

        static DataRow[] Query(string scope, string wql, bool oneOnly)
        {
            return
                QueryTable(scope, wql, oneOnly).Rows
                    .Cast<DataRow>()
                    .ToArray();
        }

        ///<summary>
        /// Executes the given query and returns an array of <see cref="DataRow"/>s containing the results, using
        ///  the default WMI scope of "root\cimv2".
        ///</summary>
        public static DataRow[] Query(string wql)
        {
            return Query(DefaultScope, wql);
        }

        ///<summary>
        /// Executes the given query, returning the first result set as a <see cref="DataRow"/>
        /// or <c>null</c> if no results were returned.
        ///</summary>
        public static DataRow QueryOne(string wql)
        {
            return QueryOne(DefaultScope, wql);
        }

        ///<summary>
        /// Executes the given query in the specified scope, returning the first result set as a <see cref="DataRow"/>
        /// or <c>null</c> if no results were returned.
        ///</summary>
        public static DataRow QueryOne(string scope, string wql)
        {
            DataRow[] rows = Query(scope, wql, true);
            // Query with oneOnly stops enumeration after the first object, so at most one row
            // comes back.
            return rows.Length == 0 ? null : rows[0];
        }

        public static DataTable QueryTable(string wql)
        {
            return QueryTable(DefaultScope, wql);
        }
        
        public static DataTable QueryTable(string scope, string wql)
        {
            return QueryTable(scope, wql, false);
        }

        public static DataTable QueryTable(string scope, string wql, bool oneOnly)
        {
            try
            {
                var results = new List<ManagementObject>();

                using (var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(wql)))
                {
                    // Results are fetched from WMI in blocks of ten while the foreach runs, and
                    // the call returns before the whole result set is ready.
                    searcher.Options.BlockSize = 10;
                    searcher.Options.ReturnImmediately = true;
                    searcher.Options.Timeout = QueryTimeout;

                    // Objects are collected first and encoded only after the searcher is disposed.
                    foreach (ManagementObject found in searcher.Get())
                    {
                        results.Add(found);

                        if (oneOnly)
                            break;
                    }
                }

                var result = new DataTable("WMI");
                result.Locale = CultureInfo.CurrentCulture;

                results.ForEach(item => Wmi.EncodeManagementObject(item, result));

                return result;
            }
            catch (ManagementException exception)
            {
                // Only ManagementException is translated; any other exception propagates
                // unchanged.
                throw WmiException.Create(exception);
            }
        }
    }

    [Serializable]
    public class WmiException : Exception
    {
        public WmiException(string message, ManagementException innerException)
            : base(message, innerException)
        {
            // The WMI status code is kept in the exception's Data dictionary under "WMI Error
            // Code".
            Data["WMI Error Code"] = innerException.ErrorCode;
        }

        public WmiException(ManagementException innerException)
            : this(innerException.Message, innerException)
        {
        }

        public static WmiException Create(ManagementException exception)
        {
            // Timeouts get their own subclass so callers can catch them apart from other WMI
            // failures.
            switch (exception.ErrorCode)
            {
                case ManagementStatus.Timedout:
                    return new WmiTimeoutException(exception);

                default:
                    return new WmiException(exception);
            }
        }
    }

    [Serializable]
    public class WmiTimeoutException : WmiException
    {
        /// <summary>
        /// The fixed message replaces the WMI message; the original stays reachable through
        /// InnerException.
        /// </summary>
        public WmiTimeoutException(ManagementException innerException)
            : base("WMI operation timed out", innerException)
        {
        }
    }
}
