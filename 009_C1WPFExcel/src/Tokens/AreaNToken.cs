/*
 * Area token whose relative row and column fields hold offsets from an anchor cell instead of
 * absolute positions. Write temporarily remaps large coordinate values into the smaller Excel2003
 * range when the BIFF version is Beta5, then restores them. GetRealArea turns the stored offsets
 * into an absolute AreaToken for a given anchor row and column.
 */
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	// shared/relative row/column referenced
	internal class AreaNToken : AreaToken
	{
		public AreaNToken(C1XLBook book) : base(book)
		{
		}

		public AreaNToken(C1XLBook book, string areaRef) : base(book, areaRef)
		{
		}
		#region ** object model
		public override TokenType Identifier
		{
			get { return TokenType.AreaN; }
		}
		#endregion

		#region ** reading/writing
		public override void Write(System.IO.BinaryWriter bw)
		{
			// The four coordinates are saved so the in-place shifts below can be undone after
			// writing; without the restore the token would stay shifted, and a second Write would
			// shift it again.
			int r = Row;
			int c = Column;
			int rl = RowLast;
			int col = ColumnLast;
            // A value above the Excel2003 limit is lowered by the gap between the two limits, so
            // one stored as the Excel2007 limit minus k is written as the Excel2003 limit minus k,
            // keeping its wrapped backward offset.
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
                if (RowLast > C1XLBook.GetMaxRows(CompatibilityMode.Excel2003))
                {
                    RowLast -= (C1XLBook.GetMaxRows(CompatibilityMode.Excel2007) - C1XLBook.GetMaxRows(CompatibilityMode.Excel2003));
                }
                if (ColumnLast > C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003))
                {
                    ColumnLast -= (C1XLBook.GetMaxColumns(CompatibilityMode.Excel2007) - C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003));
                }
            }
			base.Write(bw);
            Row = r;
            Column = c;
			RowLast = rl;
			ColumnLast = col;
		}
        #endregion

        /// <summary>
        /// Each relative component is decoded against the anchor: zero means the anchor itself,
        /// values below half the limit are forward offsets, and the rest are backward offsets
        /// wrapped by the limit. For a MaxRows of 100, a stored 98 at row 10 gives 10 + 98 - 100 =
        /// 8. Absolute components are copied unchanged.
        /// </summary>
        public AreaToken GetRealArea(int row, int col)
		{
			AreaToken token = new AreaToken(Book);
			token.Row = Row;
			token.Column = Column;
			token.RowLast = RowLast;
			token.ColumnLast = ColumnLast;
			token.RowRef = RowRef;
			token.ColumnRef = ColumnRef;
			token.RowLastRef = RowLastRef;
			token.ColumnLastRef = ColumnLastRef;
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
			if (token.RowLastRef == XLReferenceType.Relative)
			{
				int maxRows = Book.MaxRows;
				if (RowLast == 0)
				{
					token.RowLast = row;
				}
				else if (RowLast < maxRows / 2)
				{
					token.RowLast = row + RowLast;
				}
				else
				{
					token.RowLast = row + RowLast - maxRows;
				}
			}
			if (token.ColumnLastRef == XLReferenceType.Relative)
			{
				int maxCols = Book.MaxColumns;
				if (ColumnLast == 0)
				{
					token.ColumnLast = col;
				}
				else if (ColumnLast < maxCols / 2)
				{
					token.ColumnLast = col + ColumnLast;
				}
				else
				{
					token.ColumnLast = col + ColumnLast - maxCols;
				}
			}
			token.ParamClass = ParamClass;
			return token;
		}
	}
}
