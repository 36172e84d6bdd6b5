/*
 * Binary operator token for addition: it reports the Add type and BinaryToken renders it as "+"
 * between its two operands.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class AdditionToken : BinaryToken
    {
        public AdditionToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Add;
            }
        }
        public override string ToString()
        {
            return "+";
        }
    }
}
