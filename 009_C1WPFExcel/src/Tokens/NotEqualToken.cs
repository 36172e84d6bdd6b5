/*
 * Binary operator token for inequality: it reports the NE type and BinaryToken renders it as "<>"
 * between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class NotEqualToken : BinaryToken
    {
        public NotEqualToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.NE;
            }
        }
        public override string ToString()
        {
            return "<>";
        }
    }
}
