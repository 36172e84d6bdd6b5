/*
 * Control token of the Sheet type with no operands, which renders through ControlToken.ToFormula
 * as "?".
 */
namespace C1.WPF.Excel.Tokens
{
    internal class SheetToken : ControlToken
    {
        public SheetToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.Sheet;
            }
        }
        public override string ToString()
        {
            return "?";
        }
    }
}
