using C1.WPF.Excel.Tokens;

namespace C1.WPF.Excel
{
	using System.Collections.ObjectModel;

    // formulas collection: contains one element for each "UNIQUE" formula
    internal class FormulaCollection : Collection<BiffFormula>
	{
		internal C1XLBook _book;

		#region ** object model

		internal FormulaCollection(C1XLBook book)
		{
			_book = book;
		}
		public C1XLBook Book
		{
			get { return _book; }
		}

		#endregion

		#region ** implementation

		// fill list from book rows
		void Fill(XLSheet excludeSheet)
		{
			Clear();
			for (int i = 0; i < _book.Sheets.Count; i++)
			{
				var sheet = _book.Sheets[i];
				// Do not include the given sheet -- it caused problems in SharedTokens.
				// since we're going to re-validate it anyway.
				if (sheet != excludeSheet)
				{
					for (int r = 0; r < sheet.Rows.Count; r++)
					{
						var row = sheet.Rows[r];
						if (row != null)
						{
							int ncols = row._cells != null ? row._cells.Count : 0;
							if (ncols > 0)
							{
								for (int c = 0; c < ncols; c++)
								{
									var cell = row._cells[c];
									if (cell != null && cell._formula != null)
										Add(cell._formula);
								}
							}
						}
					}
				}
			}
		}

        // adjust formulas after a sheet has been deleted or inserted.
        internal void SheetCorrect(XLSheet sheet, int delta)
        {
            // fill array with unique formulas
            Fill(sheet);

            // adjust all references
            for (int i = 0; i < this.Count; i++)
            {
                foreach (Token token in this[i].Tokens)
                {
                    token.SheetCorrect(sheet, delta);
                }
                foreach (Token token in this[i].SharedTokens)
                {
                    token.SheetCorrect(sheet, delta);
                }

                // mark as "recalc", "dirty", and invalidate consolidated expression
                this[i].Options |= FormulaFlags.RecalcAlways;
                this[i].Data = null;
            }
        }

        // adjust formulas after a row has been deleted or inserted.
        internal void RowCorrect(XLSheet sheet, int row, int delta)
        {
            // fill array with unique formulas
            if (Count == 0) Fill(null);

            // adjust all references
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Sheet == null || sheet == this[i].Sheet)
                {
                    foreach (Token token in this[i].Tokens)
                    {
                        token.RowCorrect(sheet, row, delta);
                    }
                    foreach (Token token in this[i].SharedTokens)
                    {
                        token.RowCorrect(sheet, row, delta);
                    }

                    // mark as "recalc", "dirty", and invalidate consolidated expression
                    this[i].Options |= FormulaFlags.RecalcAlways;
                    this[i].Data = null;
                }
            }
        }

        // adjust formulas after a column has been deleted or inserted.
        internal void ColumnCorrect(XLSheet sheet, int col, int delta)
        {
            // fill array with unique formulas
            if (Count == 0) Fill(null);

            // adjust all references
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Sheet == null || sheet == this[i].Sheet)
                {
                    foreach (Token token in this[i].Tokens)
                    {
                        token.ColumnCorrect(sheet, col, delta);
                    }
                    foreach (Token token in this[i].SharedTokens)
                    {
                        token.ColumnCorrect(sheet, col, delta);
                    }

                    // mark as "recalc", "dirty", and invalidate consolidated expression
                    this[i].Options |= FormulaFlags.RecalcAlways;
                    this[i].Data = null;
                }
            }
        }

        #endregion
    }
}
