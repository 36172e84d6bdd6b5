/*
 * Single-cell reference token tagged RefErr whose text form is always #REF!, regardless of the row
 * and column it holds.
 */
namespace C1.WPF.Excel.Tokens
{
	internal class ReferenceErrorToken : ReferenceToken
	{
		public ReferenceErrorToken(C1XLBook book) : base(book)
		{
		}

		public ReferenceErrorToken(C1XLBook book, string cellRef) : base(book, cellRef)
		{
		}
		#region ** object model
		public override TokenType Identifier
		{
			get { return TokenType.RefErr; }
		}

        public override string ToString()
		{
			return "#REF!";
		}
		#endregion
	}
}
