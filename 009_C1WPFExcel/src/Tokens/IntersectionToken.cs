/*
 * Binary operator token of the Isect type that renders as a single space, so BinaryToken joins its
 * two operands as "A B".
 */
namespace C1.WPF.Excel.Tokens
{
    internal class IntersectionToken : BinaryToken
    {
        public IntersectionToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Isect;
            }
        }
        public override string ToString()
        {
            return " ";
        }
    }
}
