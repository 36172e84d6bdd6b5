/*
 * Binary operator token for greater-or-equal: it reports the GE type and BinaryToken renders it as
 * ">=" between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class GreaterEqualToken : BinaryToken
    {
        public GreaterEqualToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.GE;
            }
        }
        public override string ToString()
        {
            return ">=";
        }
    }
}
