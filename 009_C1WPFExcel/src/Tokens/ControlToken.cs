/*
 * Base for control tokens, which report no operands and IsBaseToken true. ToFormula writes the
 * token's ToString text and, if operand strings are passed, follows it with them as a
 * comma-separated list in parentheses.
 */
using System;
using System.Text;

using C1.WPF.Excel.Functions;

namespace C1.WPF.Excel.Tokens
{
	internal abstract class ControlToken : OperationToken
	{
		public ControlToken(C1XLBook book) : base(book)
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
                return 0;
			}
		}

		public override string ToFormula(string[] operands)
		{
			StringBuilder sb = new StringBuilder(ToString());
            // An AttributeToken with the ConditionalGoto flag and exactly one operand renders as
            // ";" plus that operand, dropping its own text. Operands must not be null here.
            if (operands.Length == 1 && this is AttributeToken && (((AttributeToken)this).Options & TokenAttributes.ConditionalGoto) == TokenAttributes.ConditionalGoto)
            {
                return String.Format(";{0}", operands[0]);
            }
			// For example, text "X" with operands A1 and 2 gives "X(A1,2)", and no operands give
			// just "X".
			if (operands.Length > 0)
			{
				sb.Append('(');
				for (int i = 0; i < operands.Length; i++)
				{
					if (i > 0)
					{
						sb.Append(',');
					}
					sb.Append(operands[i]);
				}
				sb.Append(')');
			}
			return sb.ToString();
		}
	}
}
