/*
 * Binary operator token for exponentiation: it reports the Power type and BinaryToken renders it
 * as "^" between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class ExponentiationToken : BinaryToken
    {
        public ExponentiationToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Power;
            }
        }
        public override string ToString()
        {
            return "^";
        }
    }
}
