/*
 * Constant token for an omitted argument, of the MissArg type. It has no payload beyond the id
 * byte and renders as a single space.
 */
namespace C1.WPF.Excel.Tokens
{
    internal class MissingArgumentToken : ConstantToken
    {
        public MissingArgumentToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.MissArg;
            }
        }
        public override string ToString()
        {
            return " ";
        }
    }
}
