/*
 * Binary operator token of the Range type that renders as ":" between two operands, as in "A1:B2".
 */
namespace C1.WPF.Excel.Tokens
{
    internal class RangeToken : BinaryToken
    {
        public RangeToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Range;
            }
        }
        public override string ToString()
        {
            return ":";
        }
    }
}
