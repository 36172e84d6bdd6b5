/*
 * Binary operator token for division: it reports the Div type and BinaryToken renders it as "/"
 * between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class DivisionToken : BinaryToken
    {
        public DivisionToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Div;
            }
        }
        public override string ToString()
        {
            return "/";
        }
    }
}
