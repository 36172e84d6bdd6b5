/*
 * Base for tokens that combine a declared number of operand strings into formula text.
 */
namespace C1.WPF.Excel.Tokens
{
	internal abstract class OperationToken : Token
	{
		public abstract int OperandCount
		{
			get;
		}
		public abstract string ToFormula(string[] operands);
		public OperationToken(C1XLBook book) : base(book)
		{
		}
	}
}
