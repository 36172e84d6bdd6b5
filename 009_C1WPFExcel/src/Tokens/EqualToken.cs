/*
 * Binary operator token for equality: it reports the EQ type and BinaryToken renders it as "="
 * between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class EqualToken : BinaryToken
    {
        public EqualToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.EQ;
            }
        }
        public override string ToString()
        {
            return "=";
        }
    }
}
