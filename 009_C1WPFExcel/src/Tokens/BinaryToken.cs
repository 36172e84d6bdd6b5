/*
 * Base for operator tokens that take two operands and place their symbol between the operand
 * strings.
 */
namespace C1.WPF.Excel.Tokens
{
	internal abstract class BinaryToken : OperationToken
	{
		public BinaryToken(C1XLBook book) : base(book)
		{
		}
		public override bool IsBaseToken
		{
			get
			{
				return true;
			}
		}
		public override int OperandCount
		{
			get
			{
				return 2;
			}
		}
		/// <summary>
		/// For example, with "+" the operands [A1, B1] give "A1+B1", [A1] gives "+A1", and null or
		/// empty gives "+". Operands past the second are ignored.
		/// </summary>
		public override string ToFormula(string[] operands)
		{
			if (operands != null && operands.Length >= 2)
			{
				return operands[0] + this.ToString() + operands[1];
			}
			if (operands != null && operands.Length == 1)
			{
				return this.ToString() + operands[0];
			}
			return this.ToString();
		}
	}
}
