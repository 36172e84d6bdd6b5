/*
 * Binary operator token for less-or-equal: it reports the LE type and BinaryToken renders it as
 * "<=" between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class LessEqualToken : BinaryToken
    {
        public LessEqualToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.LE;
            }
        }
        public override string ToString()
        {
            return "<=";
        }
    }
}
