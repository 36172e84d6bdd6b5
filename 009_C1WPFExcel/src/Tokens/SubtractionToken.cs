/*
 * Binary operator token for subtraction: it reports the Sub type and BinaryToken renders it as "-"
 * between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class SubtractionToken : BinaryToken
    {
        public SubtractionToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Sub;
            }
        }
        public override string ToString()
        {
            return "-";
        }
    }
}
