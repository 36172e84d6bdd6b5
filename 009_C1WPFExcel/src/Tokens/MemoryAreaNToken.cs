/*
 * MemoryAreaToken variant that differs only in reporting the MemAreaN identifier.
 */
namespace C1.WPF.Excel.Tokens
{
	internal class MemoryAreaNToken : MemoryAreaToken
	{
		public MemoryAreaNToken(C1XLBook book) : base(book)
		{
		}
		#region **object model
		public override TokenType Identifier
		{
			get { return TokenType.MemAreaN; }
		}
		#endregion
	}
}
