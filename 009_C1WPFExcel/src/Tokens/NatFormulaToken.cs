/*
 * Control token of the NatFmla type with no operands, which renders through ControlToken.ToFormula
 * as "?".
 */
namespace C1.WPF.Excel.Tokens
{
    internal class NatFormulaToken : ControlToken
    {
        public NatFormulaToken(C1XLBook book) : base(book)
        {
        }
        public override TokenType Identifier
        {
            get
            {
                return TokenType.NatFmla;
            }
        }
        public override string ToString()
        {
            return "?";
        }
    }
}
