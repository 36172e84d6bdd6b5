/*
 * Turns filter text into a parsed tree. Tokenize splits the text into a queue of tokens with their
 * starting positions. Parse hands that queue to a root FilterGroup, whose constructor and the
 * FilterItems it creates consume the queue in order. Text is split at whitespace and parentheses,
 * while square-bracketed names and single-quoted values stay single tokens even when they contain
 * either.
 */
using System;
using System.Collections.Generic;

namespace QuabeNix.BriroTro
{
    internal class FilterParser
    {
        #region Public Methods

        /// <summary>
        /// Parse errors surface as InvalidOperationException thrown by the group and item
        /// constructors, carrying the token's character index.
        /// </summary>
        public static FilterGroup Parse(string text, FilterParserInfo info)
        {
            var tokens = Tokenize(text);
            return new FilterGroup(tokens, info, true);
        }

        #endregion

        #region Private Methods

        private static Queue<FilterToken> Tokenize(string text)
        {
            var tokens = new Queue<FilterToken>();

            var cPos = 0;

            var isInSquareBrackets = false;
            var isInQuotes = false;
            var tokenText = "";
            var tokenIndex = 0;
            // Set once a quote opens in the current token. The next ordinary character after the
            // closing quote then starts a new token, so "'a'b" gives "'a'" and "b".
            var hasText = false;

            for (; cPos < text.Length; cPos++)
            {
                var c = text[cPos];
                if (isInSquareBrackets)
                {
                    // Inside brackets every character, including spaces, quotes and parentheses,
                    // stays in the token until "]".
                    if (c == ']')
                    {
                        isInSquareBrackets = false;
                    }
                    tokenText += c;
                }
                else if (isInQuotes)
                {
                    // A doubled quote closes the value and at once reopens it, so "'it''s'" stays
                    // one token for UnescapeValue.
                    if (c == '\'')
                    {
                        isInQuotes = false;
                    }
                    tokenText += c;
                }
                else
                {
                    if (c == '[')
                    {
                        isInSquareBrackets = true;
                        tokenText += c;
                    }
                    else if (c == '\'')
                    {
                        isInQuotes = true;
                        hasText = true;
                        tokenText += c;
                    }
                    else if (c == '(' || c == ')' || Char.IsWhiteSpace(c))
                    {
                        if (tokenText != "")
                        {
                            tokens.Enqueue(new FilterToken(tokenText, tokenIndex));
                            hasText = false;
                        }
                        // A parenthesis becomes its own token at its own position, while
                        // whitespace only ends the current token.
                        if (!Char.IsWhiteSpace(c))
                        {
                            tokens.Enqueue(new FilterToken(c.ToString(), cPos));
                        }
                        tokenText = "";
                    }
                    else
                    {
                        if (hasText)
                        {
                            tokens.Enqueue(new FilterToken(tokenText, tokenIndex));
                            hasText = false;
                            tokenText = "";
                        }
                        tokenText += c;
                    }
                }
                // A token's index is taken when its first character is appended, that is, when its
                // text length becomes 1.
                if (tokenText.Length == 1)
                {
                    tokenIndex = cPos;
                }
            }
            // Flushes the final token; an unclosed quote or bracket runs to the end of the text
            // and lands here.
            if (tokenText != "")
            {
                tokens.Enqueue(new FilterToken(tokenText, tokenIndex));
            }
            return tokens;
        }

        #endregion
    }
}
