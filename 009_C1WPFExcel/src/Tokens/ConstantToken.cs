/*
 * Base for constant-value tokens, each of which reports IsBaseToken as true.
 */
namespace C1.WPF.Excel.Tokens
{
	internal abstract class ConstantToken : Token
	{
		public ConstantToken(C1XLBook book) : base(book)
		{
		}
		public override bool IsBaseToken
		{
			get
			{
				return true;
			}
		}
	}
}
