/*
 * Binary operator token for greater-than: it reports the GT type and BinaryToken renders it as ">"
 * between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class GreaterToken : BinaryToken
    {
        public GreaterToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.GT;
            }
        }
        public override string ToString()
        {
            return ">";
        }
    }
}
