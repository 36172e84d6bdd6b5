/*
 * Holds the definition of one filterable field as read from the filterfield table, and loads all
 * of them into a lookup keyed by lower-cased name for the filter parser.
 */
using System;
using System.Collections.Generic;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal class FilterField
    {
        #region Constructors

        /// <summary>
        /// All six values are stored as given and cannot change afterwards, since the setters are
        /// private.
        /// </summary>
        public FilterField(string name, string type, string tableName,
                           string fieldName, string computerSql, string rowSql
            )
        {
            Name = name;
            Type = type;
            TableName = tableName;
            FieldName = fieldName;
            ComputerSql = computerSql;
            RowSql = rowSql;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// ComputerSql and RowSql are held as raw text; the code here does not build or check them.
        /// </summary>
        public string ComputerSql { get; private set; }
        public string FieldName { get; private set; }
        public string Name { get; private set; }
        public string RowSql { get; private set; }
        public string TableName { get; private set; }
        public string Type { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs a new query on every call; DynamicCollection calls it each time it parses a filter.
        /// </summary>
        public static Dictionary<string, FilterField> GetAllFromDatabase()
        {
            var results = new Dictionary<string, FilterField>();
            using (var cmd = Database.Current.CreateCommand())
            {
                cmd.CommandText =
                    "select Name, Type, TableName, FieldName, ComputerSql, RowSql from filterfield";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Keys are the name lower-cased, while Name keeps its stored casing; if
                        // two rows differ only in case, the row read later replaces the earlier
                        // one.
                        results[Types.MakeString(reader.GetValue(0)).ToLower()] =
                            new FilterField(
                                Types.MakeString(reader.GetValue(0)),
                                Types.MakeString(reader.GetValue(1)),
                                Types.MakeString(reader.GetValue(2)),
                                Types.MakeString(reader.GetValue(3)),
                                Types.MakeString(reader.GetValue(4)),
                                Types.MakeString(reader.GetValue(5))
                                );
                    }
                }
            }
            return results;
        }

        #endregion
    }
}
