/*
 * Binary operator token for less-than: it reports the LT type and BinaryToken renders it as "<"
 * between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class LessToken : BinaryToken
    {
        public LessToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.LT;
            }
        }
        public override string ToString()
        {
            return "<";
        }
    }
}
