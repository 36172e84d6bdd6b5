/*
 * Builds a case-insensitive regex that must match the whole string, where * matches any run and ?
 * one character; a*.txt becomes ^a.*\.txt$.
 */
using System.Text.RegularExpressions;

namespace QuabeNix.Foundation {
    public static class RegexExtensions {
        public static Regex CreateWildcardPattern(string pattern) {
            pattern = Regex.Escape(pattern);
            pattern = pattern.Replace("\\*", ".*")
                .Replace("\\?", ".");
            pattern = "^" + pattern + "$";
            return new Regex(pattern, RegexOptions.IgnoreCase);
        }
    }
}
