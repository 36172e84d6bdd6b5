/*
 * Parses one parenthesized group of filter terms, or the whole filter when it is the root, from a
 * shared token queue into a tree of groups and items. It renders that tree back as SQL. Each child
 * consumes its own tokens, plus one trailing "and" or "or" kept as its Conjunction. Because of
 * this, ComputerSql only concatenates children, each already ending with its own joiner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    internal class FilterGroup : IFilterItem
    {
        private readonly FilterToken _conjunction = null;
        /// <summary>
        /// Children in source order; each is a nested FilterGroup or a FilterItem.
        /// </summary>
        public readonly List<IFilterItem> Items = new List<IFilterItem>();

        #region Constructors

        public FilterGroup(Queue<FilterToken> tokens, FilterParserInfo info, bool isRoot)
        {
            // A nested group is built while its "(" is still at the head of the queue, and its
            // index is kept for the error below; the root has no paren to consume.
            var openParen = isRoot ? null : tokens.Dequeue();
            while (tokens.Count > 0)
            {
                if (tokens.Peek().Value == "(")
                {
                    Items.Add(new FilterGroup(tokens, info, false));
                }
                else if (tokens.Count > 0)
                {
                    Items.Add(new FilterItem(tokens, info));
                }
                // The loop stops at ")" without consuming it, because that paren belongs to
                // whichever group is being closed.
                if (tokens.Count > 0 && tokens.Peek().Value == ")")
                {
                    break;
                }
            }
            if (!isRoot)
            {
                // A nested group that runs out of tokens before ")" reports the position of its
                // own opening paren.
                if (tokens.Count == 0 || tokens.Peek().Value != ")")
                {
                    throw new InvalidOperationException(Formatting.FormatWith("Unclosed parenthesis at {0}",
                                                                              openParen.Index));
                }
            }
            if (!isRoot)
            {
                tokens.Dequeue();
            }
            // The group's own joiner comes right after its ")", as in "(a = '1') or b = '2'".
            if (tokens.Count > 0)
            {
                if (tokens.Peek().Value == "and" || tokens.Peek().Value == "or")
                {
                    _conjunction = tokens.Dequeue();
                }
            }
            // The last child may not carry a joiner. In "(a = '1' and)" the item takes "and" and
            // then meets ")", so this throws at the "and".
            if (Items.Count > 0 && Items[Items.Count - 1].Conjunction != null)
            {
                throw new InvalidOperationException(Formatting.FormatWith("Unexpectd '{0}' at {1}",
                                                                           Items[Items.Count - 1].Conjunction.Value,
                                                                           Items[Items.Count - 1].Conjunction.Index));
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
                // Children are joined with no separator, since each child's text already ends in "
                // and " or " or ". For example, two items give "(x = 'a' or y = 'b')".
                var items = Types.Join("", Items.Select(item => item.ComputerSql).ToArray());
                var con = Conjunction != null ? Formatting.FormatWith(" {0} ", Conjunction.Value) : "";
                return Formatting.FormatWith("({0}){1}", items, con);
            }
        }

        #endregion
    }
}
