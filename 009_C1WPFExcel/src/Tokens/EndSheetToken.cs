/*
 * Control token of the EndSheet type with no operands, which renders through
 * ControlToken.ToFormula as "?".
 */
namespace C1.WPF.Excel.Tokens
{
    internal class EndSheetToken : ControlToken
    {
        public EndSheetToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.EndSheet;
            }
        }
        public override string ToString()
        {
            return "?";
        }
    }
}
