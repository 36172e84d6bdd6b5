/*
 * Binary operator token for multiplication: it reports the Mul type and BinaryToken renders it as
 * "*" between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class MultiplicationToken : BinaryToken
    {
        public MultiplicationToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Mul;
            }
        }
        public override string ToString()
        {
            return "*";
        }
    }
}
