/*
 * Parses one comparison from the token queue: a field name, an operator symbol and a single-quoted
 * value. It renders that comparison as a SQL condition. The field is looked up in info.Fields and
 * the operator in the FilterOperator table by field type. For collection fields, a "#n" value is
 * replaced with that collection's filter SQL from info.CollectionSqlReader. ComputerSql wraps the
 * comparison in an exists subquery when the field defines one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal class FilterItem : IFilterItem
    {
        public readonly FilterField Field;
        public readonly FilterToken FieldName;
        public readonly FilterOperator Operator;
        public readonly FilterToken Value;
        private readonly FilterToken _conjunction = null;
        private readonly FilterToken _operatorToken = null;
        private readonly string _valueSql = null;
        private readonly string _valueText = null;

        #region Constructors

        public FilterItem(Queue<FilterToken> tokens, FilterParserInfo info)
        {
            var itemTokens = new List<FilterToken>();
            var endsAtConjunction = false;
            // Tokens are collected up to a ")", which is left for the enclosing group, or up to an
            // "and" or "or". A "(" inside an item is an error.
            while (tokens.Count > 0)
            {
                var nextToken = tokens.Peek();
                if (nextToken.Value == "(")
                {
                    throw new InvalidOperationException(Formatting.FormatWith("Unexpected parenthesis at {0}",
                                                                              nextToken.Index));
                }
                if (nextToken.Value == ")")
                {
                    break;
                }
                if (nextToken.Value == "and" || nextToken.Value == "or")
                {
                    endsAtConjunction = true;
                    break;
                }
                itemTokens.Add(tokens.Dequeue());
            }
            // The joiner is consumed here so that the group's next read starts at the following
            // term.
            if (endsAtConjunction)
                _conjunction = tokens.Dequeue();
            if (itemTokens.Count > 0)
                FieldName = itemTokens[0];
            var fieldName = FieldName.Value.ToLower();
            // A bracketed name such as "[Last Boot]" is matched without its brackets; "[]" is left
            // as it is. Names are lower-cased before lookup.
            if (fieldName.StartsWith("[")
                && fieldName.EndsWith("]")
                && fieldName.Length > 2)
            {
                fieldName = fieldName.Substring(1, fieldName.Length - 2);
            }
            if (!info.Fields.ContainsKey(fieldName))
            {
                throw new InvalidOperationException(Formatting.FormatWith("Unknown field '{0}' at {1}", fieldName,
                                                                          FieldName.Index));
            }
            Field = info.Fields[fieldName];
            // Only the first three collected tokens are used, as field, operator and value.
            if (itemTokens.Count > 1)
            {
                _operatorToken = itemTokens[1];
                // The operator is matched on the field's type and on the symbol written in the
                // filter text, such as "@" or "!<@", not on the SQL keyword.
                Operator = FilterOperator.GetFilterOperator(Field.Type, _operatorToken.Value);
                if (Operator == null)
                {
                    throw new InvalidOperationException(Formatting.FormatWith("Unknown operator '{0}' at {1}",
                                                                              _operatorToken.Value,
                                                                              _operatorToken.Index));
                }
                if (itemTokens.Count > 2)
                {
                    Value = itemTokens[2];
                    // The value must be a single quoted token. The tokenizer keeps spaces and
                    // parentheses inside quotes in that one token.
                    if (Value.Value.Length < 2
                        || !Value.Value.StartsWith("'")
                        || !Value.Value.EndsWith("'"))
                    {
                        throw new InvalidOperationException(Formatting.FormatWith("Unknown item '{0}' at {1}", Value.Value,
                                                                                  Value.Index));
                    }
                    _valueText = UnescapeValue(Value.Value);
                    // For a collection field, the first "#digits" in the text, for example "#42",
                    // is replaced with collection 42's filter SQL. The collection stack is passed
                    // along. An empty result becomes "1=0", so the item matches nothing.
                    if (Field.Type == "collection")
                    {
                        var m = Regex.Match(_valueText, @"#(\d+)");
                        if (m.Success)
                        {
                            var id = m.Groups[1].Value;
                            _valueText = info.CollectionSqlReader.GetCollectionFilter(Types.MakeInt(id),
                                                                                      info.CollectionStack);
                        }
                        if (_valueText == "") _valueText = "1=0";
                    }
                }
                // Converts the unescaped text to SQL according to the operator's processing mode.
                _valueSql = Operator.ProcessValue(_valueText);
            }
        }

        #endregion

        #region IFilterItem Members

        public FilterToken Conjunction
        {
            get { return _conjunction; }
        }

        public string ComputerSql
        {
            get
            {
                // Trim drops the space left at either end when the operator or the value part is
                // empty. For example, field "name", operator "=" and value "'a'" give "name =
                // 'a'".
                var sql = Formatting.FormatWith("{0} {1} {2}", Field.FieldName, Operator.SqlOperator, _valueSql).Trim();
                var con = Conjunction != null ? Formatting.FormatWith(" {0} ", Conjunction.Value) : "";
                // Field.ComputerSql is a format string whose {0} receives the comparison. The "and
                // computerid = computer.computerid" tail ties the subquery to the outer query's
                // computer row.
                if (Field.ComputerSql != "")
                {
                    sql = Formatting.FormatWith("exists ({0} and computerid = computer.computerid)",
                                                                                  Formatting.FormatWith(Field.ComputerSql, sql));
                }
                // The joiner goes after the exists wrapper, so it links whole conditions.
                return sql + con;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Strips the outer quotes and turns doubled quotes back into one, so "'it''s'" becomes
        /// "it's". Text that is not quoted yields an empty string.
        /// </summary>
        private static string UnescapeValue(string value)
        {
            if (value.StartsWith("'") && value.EndsWith("'"))
                return value.Substring(1, value.Length - 2).Replace("''", "'");
            return "";
        }

        #endregion
    }
}
