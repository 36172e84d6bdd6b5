using System;
using System.Collections.Generic;

namespace QuabeNix.Foundation
{
    /// <summary>Command line of name=value arguments and positional ones.</summary>
    public class CommandLineArguments
    {
        private readonly Dictionary<string, string> _named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _positional = new List<string>();

        /// <param name="args">The arguments; "name=value" is a named one (split at the first '='), anything else positional.</param>
        /// <param name="urlDecode">URL-decodes names and values (the form Types.UrlEncode writes).</param>
        public CommandLineArguments(IEnumerable<string> args, bool urlDecode = false)
        {
            Func<string, string> decode = text => urlDecode ? text.UrlDecode() : text;

            foreach (var arg in args)
            {
                var index = arg.IndexOf('=');
                if (index > 0)
                    _named[decode(arg.Substring(0, index))] = decode(arg.Substring(index + 1));
                else
                    _positional.Add(decode(arg));
            }
        }

        /// <summary>Value of the named argument (name case-insensitive); "" when missing.</summary>
        public string this[string name] { get { return _named.GetValue(name).MakeString(); } }

        /// <summary>The positional argument at the index, or else the named one.</summary>
        public string GetEither(int index, string name)
        {
            return index < _positional.Count ? _positional[index] : this[name];
        }
    }
}
