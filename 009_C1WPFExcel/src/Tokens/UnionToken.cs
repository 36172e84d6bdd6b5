/*
 * Binary operator token of the Union type that renders as "," between two operands, as in "A1,B2".
 */
namespace C1.WPF.Excel.Tokens
{
    internal class UnionToken : BinaryToken
    {
        public UnionToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Union;
            }
        }
        public override string ToString()
        {
            return ",";
        }
    }
}
