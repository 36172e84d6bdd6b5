using System.Net;
using System.Text.RegularExpressions;

namespace QuabeNix.Foundation
{
    /// <summary>Plain text of an HTML document, for the text alternative of a mail.</summary>
    public static class HtmlToText
    {
        private static readonly Regex Hidden = new Regex(@"<(script|style|head)\b.*?</\1\s*>|<!--.*?-->", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex LineBreak = new Regex(@"<br\b[^>]*>|</?(p|div|tr|li|h[1-6]|table|ul|ol|hr|blockquote|pre)\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Cell = new Regex(@"</t[dh]\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex(@"<[^>]*>");
        private static readonly Regex Spaces = new Regex(@"[ \t\r\n\f]+");
        private static readonly Regex BlankLines = new Regex(@" *\n[ \n]*\n *");

        public static string GetText(string html)
        {
            var text = Hidden.Replace(Types.MakeString(html), "");
            text = Spaces.Replace(text, " ");
            text = LineBreak.Replace(text, "\n");
            text = Cell.Replace(text, "\t");
            text = WebUtility.HtmlDecode(Tag.Replace(text, ""));
            text = BlankLines.Replace(text.Replace('\u00A0', ' '), "\n\n");
            return Regex.Replace(text, @" *\n *", "\n").Trim().Replace("\n", "\r\n");
        }
    }
}
