/*
 * Binary operator token for text joining: it reports the Concat type and BinaryToken renders it as
 * "&" between two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class ConcatenationToken : BinaryToken
    {
        public ConcatenationToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Concat;
            }
        }
        public override string ToString()
        {
            return "&";
        }
    }
}
