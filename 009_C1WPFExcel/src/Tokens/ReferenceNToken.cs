/*
 * Single-cell reference whose relative parts are offsets from an anchor cell. Write remaps large
 * values into the Excel2003 range for Beta5 output and then restores them. GetRealReference builds
 * an absolute ReferenceToken.
 */
namespace C1.WPF.Excel.Tokens
{
	// shared/relative row/column referenced
	internal class ReferenceNToken : ReferenceToken
	{
		public ReferenceNToken(C1XLBook book) : base(book)
		{
		}

		public ReferenceNToken(C1XLBook book, string cellRef) : base(book, cellRef)
		{
		}
		#region ** object model

		public override TokenType Identifier
		{
			get { return TokenType.RefN; }
		}
		#endregion

		#region ** readin/writing methods
		public override void Write(System.IO.BinaryWriter bw)
		{
			// Row and column are saved so the shifts below only change the written bytes; a value
			// stored as the Excel2007 limit minus k is written as the Excel2003 limit minus k.
			int r = Row;
			int c = Column;
			if (BiffVersion == Biff8Version.Beta5)
            {
                if (Row > C1XLBook.GetMaxRows(CompatibilityMode.Excel2003))
                {
                    Row -= (C1XLBook.GetMaxRows(CompatibilityMode.Excel2007) - C1XLBook.GetMaxRows(CompatibilityMode.Excel2003));
                }
                if (Column > C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003))
                {
                    Column -= (C1XLBook.GetMaxColumns(CompatibilityMode.Excel2007) - C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003));
                }
            }
			base.Write(bw);
            Row = r;
            Column = c;
        }
		#endregion

		/// <summary>
		/// Relative parts decode against the anchor: zero is the anchor itself, values under half
		/// the limit add to it, and larger ones wrap backward. For a MaxColumns of 16, a stored 14
		/// at column 5 gives 5 + 14 - 16 = 3. Absolute parts and ParamClass are copied as they are.
		/// </summary>
		public ReferenceToken GetRealReference(int row, int col)
		{
			ReferenceToken token = new ReferenceToken(Book);
			token.Row = Row;
			token.Column = Column;
			token.RowRef = RowRef;
			token.ColumnRef = ColumnRef;
			if (token.RowRef == XLReferenceType.Relative)
			{
				int maxRows = Book.MaxRows;
				if (Row == 0)
				{
					token.Row = row;
				}
				else if (Row < maxRows / 2)
				{
					token.Row = row + Row;
				}
				else
				{
					token.Row = row + Row - maxRows;
				}
			}
			if (token.ColumnRef == XLReferenceType.Relative)
			{
				int maxCols = Book.MaxColumns;
				if (Column == 0)
				{
					token.Column = col;
				}
				else if (Column < maxCols / 2)
				{
					token.Column = col + Column;
				}
				else
				{
					token.Column = col + Column - maxCols;
				}
			}
			token.ParamClass = ParamClass;
			return token;
		}
	}
}
