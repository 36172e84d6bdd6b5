/*
 * Area token variant tagged AreaErr whose text form is always the fixed #REF! string, whatever
 * coordinates the inherited area holds.
 */
namespace C1.WPF.Excel.Tokens
{
	internal class AreaErrorToken : AreaToken
	{
		public AreaErrorToken(C1XLBook book) : base(book)
		{
		}

		public AreaErrorToken(C1XLBook book, string areaRef) : base(book, areaRef)
		{
		}
		#region ** object model
		public override TokenType Identifier
		{
			get { return TokenType.AreaErr; }
		}

        public override string ToString()
		{
			return "#REF!";
		}
		#endregion
	}
}
