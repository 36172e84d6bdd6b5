/*
 * Abstract base for operand tokens; it adds nothing beyond Token.
 */
namespace C1.WPF.Excel.Tokens
{
	internal abstract class OperandToken : Token
	{
		public OperandToken(C1XLBook book) : base(book)
		{
		}
	}
}
