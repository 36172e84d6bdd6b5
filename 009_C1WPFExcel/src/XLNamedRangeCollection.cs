using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using C1.WPF.Excel;
using C1.WPF.Excel.Tokens;

namespace C1.WPF.Excel
{
	#region XLNamedRangeCollection
	/// <summary>
	/// Represents the collection of 
	/// <see cref="C1.WPF.Excel.XLNamedRange">NamedRanges</see> 
	/// within the <see cref="C1.WPF.Excel.C1XLBook">workbook</see>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <see cref="XLNamedRangeCollection"/> class provides all aspects of 
	/// interaction with named ranges in the workbook.
	/// </para>
	/// <para>
	/// To access a specified collection item the <see cref="this">Item</see> 
	/// indexer is used.
	/// </para>
	/// </remarks>
	public class XLNamedRangeCollection : IEnumerable
	{
		#region ** fields
		internal C1XLBook _book;
		List<XLNamedRange> _list;
		#endregion

		#region ** ctor
		internal XLNamedRangeCollection(C1XLBook book)
		{
			_list = new List<XLNamedRange>();
			_book = book;
		}
		#endregion

		#region ** IEnumerable
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}
		#endregion

		#region ** auxiliary functionality
		/// <summary>
		/// Gets a count of the named ranges in the workbook.
		/// </summary>
		public int Count { get { return _list.Count; } }
		/// <summary>
		/// Gets the <see cref="C1.WPF.Excel.C1XLBook">workbook</see> to which the collection belongs.
		/// </summary>
		public C1XLBook Book { get { return _book; } }
		/// <summary>
		/// Removes all items from the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		public void Clear()
		{
			UpdateBeforeRemove(0, _list.Count - 1);
			_list.Clear();
		}
		/// <summary>
		/// Determines whether a <see cref="XLNamedRange"/> is in the 
		/// <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="namedRange">The <see cref="XLNamedRange">named range</see> 
		/// to check for in the <see cref="XLNamedRangeCollection"/>.</param>
		/// <returns><c>true</c> if the <see cref="XLNamedRange"/> is in the 
		/// <see cref="XLNamedRangeCollection"/>; otherwise <c>false</c>.</returns>
		public bool Contains(XLNamedRange namedRange)
		{
			return _list.Contains(namedRange);
		}
		/// <summary>
		/// Determines whether a <see cref="XLNamedRange"/> is in the 
		/// <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">The <see langword="String"/> name of 
		/// <see cref="XLNamedRange">named range</see> to check for in the 
		/// <see cref="XLNamedRangeCollection"/>.</param>
		/// <returns><c>true</c> if the <see cref="XLNamedRange"/> is in the 
		/// <see cref="XLNamedRangeCollection"/>; otherwise <c>false</c>.</returns>
		public bool Contains(string name)
		{
			return (IndexOf(name) != -1);
		}
		/// <summary>
		/// Retrieves the index for the given <see cref="XLNamedRange"/>.
		/// </summary>
		/// <param name="nr">The <see cref="XLNamedRange">named range</see> 
		/// to search for in the <see cref="XLNamedRangeCollection"/>.</param>
		/// <returns>A zero-based index of the item in the 
		/// <see cref="XLNamedRangeCollection"/>.</returns>
		public int IndexOf(XLNamedRange nr)
		{
			return _list.IndexOf(nr);
		}
		/// <summary>
		/// Retrieves the index for the <see cref="XLNamedRange"/> with 
		/// the given name.
		/// </summary>
		/// <param name="name">The <see langword="String"/> name of 
		/// <see cref="XLNamedRange">named range</see> to search for in the 
		/// <see cref="XLNamedRangeCollection"/>.</param>
		/// <returns>A zero-based index of the item in the 
		/// <see cref="XLNamedRangeCollection"/>.</returns>
		public int IndexOf(string name)
		{
			for (int i = 0; i < _list.Count; i++)
				if (_list[i].Name.ToUpper().Equals(name.ToUpper()))
					return i;
			return -1;
		}
		/// <summary>
		/// Removes the first occurrence of a specific <see cref="XLNamedRange"/> 
		/// from the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="nr">The <see cref="XLNamedRange">named range</see> 
		/// to remove from the <see cref="XLNamedRangeCollection"/>.</param>
		/// <returns><c>true</c> if the <see cref="XLNamedRange"/> was successfully removed from the 
		/// <see cref="XLNamedRangeCollection"/>; otherwise, false. 
		/// This method also returns false if item was not 
		/// found in the <see cref="XLNamedRangeCollection"/>.</returns>
		public bool Remove(XLNamedRange nr)
		{
			int i = _list.IndexOf(nr);
			if (i != -1)
			{
				this.RemoveAt(i);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Removes the first named range with specified name from the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">Name of the named range to remove from the <see cref="XLNamedRangeCollection"/>.</param>
		public void Remove(string name)
		{
			int index = IndexOf(name);
			if (index < 0)
				throw new IndexOutOfRangeException(string.Format("Named range '{0}' not found.", name));
			this.RemoveAt(index);
		}
		/// <summary>
		/// Removes the named range at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			UpdateBeforeRemove(index, index);
			_list.RemoveAt(index);
		}
		/// <summary>
		/// Adds a <see cref="XLNamedRange">named range</see> to the 
		/// <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="namedRange">The <see cref="XLNamedRange">named range</see> 
		/// to add to the <see cref="XLNamedRangeCollection"/>.</param>
		/// <returns>The added <see cref="XLNamedRange"/>, or <c>null</c> if the 
		/// named range is empty.</returns>
		public XLNamedRange Add(XLNamedRange namedRange)
		{
			return Insert(Count, namedRange);
		}
		/// <summary>
		/// Creates a named range in the workbook and obligatory in the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">Name of the <see cref="XLNamedRange"/>.</param>
		/// <param name="cellRange">CellRanges that belongs to the <see cref="XLNamedRange"/>.</param>
		/// <returns>A new <see cref="XLNamedRange"/> added to the <see cref="XLNamedRangeCollection"/>.</returns>
		public XLNamedRange Add(string name, XLCellRange cellRange)
		{
			return Add(name, new XLCellRange[] { cellRange });
		}
		/// <summary>
		/// Creates a named range in the workbook and obligatory in the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">Name of the <see cref="XLNamedRange"/>.</param>
		/// <param name="cellRanges">Array of the <see cref="XLCellRange"/> that belongs to the <see cref="XLNamedRange"/>.</param>
		/// <returns>A new <see cref="XLNamedRange"/> added to the <see cref="XLNamedRangeCollection"/>.</returns>
		public XLNamedRange Add(string name, XLCellRange[] cellRanges)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (cellRanges == null || cellRanges.Length == 0)
				return null;

			foreach (XLCellRange cr in cellRanges)
			{
				if (cr == null || (cr.IsEmpty && !cr.IsZero))
					return null;
				cr.Book = _book;
				if (_book != null)
					if (cr.SheetFrom == -1 && !cr.IsZero)
					{
						cr.SheetFrom = 0;
						cr.SheetTo = _book.Sheets.Count - 1;
					}
			}
			return this.Add(new XLNamedRange(_book, name, cellRanges));
		}
		/// <summary>
		/// Creates a named range in the workbook and obligatory in the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">Name of the <see cref="XLNamedRange"/>.</param>
		/// <param name="sheet">The <see cref="XLSheet">worksheet</see> to which the cell belongs.</param>
		/// <param name="rowIndex">Zero-based row index.</param>
		/// <param name="colIndex">Zero-based column index.</param>
		/// <returns>A new <see cref="XLNamedRange"/> added to the <see cref="XLNamedRangeCollection"/>.</returns>
		public XLNamedRange Add(string name, XLSheet sheet, int rowIndex, int colIndex)
		{
			return Add(name, new XLCellRange(sheet, rowIndex, rowIndex, colIndex, colIndex, XLReferenceType.Absolute, XLReferenceType.Absolute, XLReferenceType.Absolute, XLReferenceType.Absolute));
		}
		/// <summary>
		/// Creates a named range in the workbook and obligatory in the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">Name of the <see cref="XLNamedRange"/>.</param>
		/// <param name="firstSheetIndex">The zero-based index of the <see cref="XLSheet">worksheet</see> that 
		/// starts building of a multisheet <see cref="XLCellRange"/>.</param>
		/// <param name="lastSheetIndex">The zero-based index of the <see cref="XLSheet">worksheet</see> that 
		/// ends building of a multisheet <see cref="XLCellRange"/>.</param>
		/// <param name="rowIndex">Zero-based row index.</param>
		/// <param name="colIndex">Zero-based column index.</param>
		/// <returns>A new <see cref="XLNamedRange"/> added to the <see cref="XLNamedRangeCollection"/>.</returns>
		public XLNamedRange Add(string name, int firstSheetIndex, int lastSheetIndex, int rowIndex, int colIndex)
		{
			return Add(name, new XLCellRange(firstSheetIndex, lastSheetIndex, rowIndex, rowIndex, colIndex, colIndex, XLReferenceType.Absolute, XLReferenceType.Absolute, XLReferenceType.Absolute, XLReferenceType.Absolute));
		}
		/// <summary>
		/// Creates a named range in the workbook and obligatory in the <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		/// <param name="name">Name of the <see cref="XLNamedRange"/>.</param>
		/// <param name="sheet">The <see cref="XLSheet">worksheet</see> to which the top-left <see cref="XLCell"/> 
		/// of the range belongs.</param>
		/// <param name="rowIndex">Zero-based row index.</param>
		/// <param name="colIndex">Zero-based column index.</param>
		/// <param name="rowCount">Count of rows in the range.</param>
		/// <param name="colCount">Count of columns in the range.</param>
		/// <returns>A new <see cref="XLNamedRange"/> added to the <see cref="XLNamedRangeCollection"/>.</returns>
		public XLNamedRange Add(string name, XLSheet sheet, int rowIndex, int colIndex, int rowCount, int colCount)
		{
			return Add(name, new XLCellRange(sheet, rowIndex, rowIndex + rowCount - 1, colIndex, colIndex + colCount - 1, XLReferenceType.Absolute, XLReferenceType.Absolute, XLReferenceType.Absolute, XLReferenceType.Absolute));
		}

		/// <summary>
		/// Inserts a <see cref="XLNamedRange">named range</see> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the named range is inserted.</param>
		/// <param name="namedRange">The <see cref="XLNamedRange">named range</see> to insert.</param>
		/// <returns>The inserted <see cref="XLNamedRange"/>, or <c>null</c> if the named range is empty.</returns>
		public XLNamedRange Insert(int index, XLNamedRange namedRange)
		{
			if (namedRange.IsEmpty && !namedRange.IsBuiltInName && !namedRange.IsNameOnly)
				return null;
			if (namedRange.Book != null)
				if (!namedRange.IsBuiltInName)
				{
					int ind = IndexOf(namedRange.Name);
					if (ind != -1 && _list[ind].TabSheet == namedRange.TabSheet)
						throw new ArgumentException(C1XLBook.GetString("Named range is already a member of this workbook."));
				}
			namedRange._book = this._book;
			_list.Insert(index, namedRange);
			return namedRange;
		}

		/// <summary>
		/// Gets a <see cref="XLNamedRange">named range</see> with the specifeid index in the 
		/// <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		public XLNamedRange this[int index]
		{
			get
			{
				if (index >= 0 && index < this.Count)
					return _list[index];
				return null;
			}
		}
		/// <summary>
		/// Gets a <see cref="XLNamedRange">named range</see> with the specifeid name in the 
		/// <see cref="XLNamedRangeCollection"/>.
		/// </summary>
		public XLNamedRange this[string name]
		{
			get
			{
				int ind = IndexOf(name);
				if (ind != -1)
					return _list[ind];
				return null;
			}
		}
		#endregion

		#region ** implementation
		internal XLNamedRangeCollection Clone(C1XLBook book)
		{
			XLNamedRangeCollection c = new XLNamedRangeCollection(book);
			foreach (XLNamedRange n in this)
				c._list.Add(n.Clone(book));
			return c;
		}

		internal void RemoveUncorrected()
		{
			for (int i = 0; i < this.Count; i++)
				if (!this[i].Corrected)
				{
					this.RemoveAt(i);
					i--;
				}
		}

		void UpdateBeforeRemove(int begin, int end)
		{
			if (_book == null || begin > end || begin < 0 || end >= _list.Count)
				return;
			
			if (_book.KeepFormulas)
			{
				// names
				foreach (XLSheet sheet in this._book.Sheets)
				{
					SharedFormulaCollection sharedFormula = new SharedFormulaCollection(sheet);
					for (int r = 0; r < sheet.Rows.Count; r++)
					{
						XLRow row = sheet.Rows[r];
						if (row._cells != null)
							for (int c = 0; c < row._cells.Count; c++)
							{
								XLCell cell = row._cells[c];
								if (cell != null && cell._formula != null)
								{
									if (cell._formula.IsShared)
									{
										foreach (BiffFormula f in sharedFormula)
											if (cell._formula.IsSharedFormula(f))
											{
												cell._formula = null;
												break;
											}
									}
									if (cell._formula != null)
									{
										bool parentShared = cell._formula.IsParentShared;
										Token[] ts = parentShared ? cell._formula.SharedTokens : cell._formula.Tokens;
										foreach (Token t in ts)
											if (t is NameToken)
											{
												int nameIndex = ((NameToken)t).Index - 1;
												if (begin <= nameIndex && end >= nameIndex)
												{
													if (parentShared)
														sharedFormula.Add(cell._formula);
													cell._formula = null;
													break;
												}
												else if (nameIndex > end)
												{
													((NameToken)t).Index -= end - begin + 1;
													cell._formula.Data = cell._formula.SharedData = null;
												}
											}
									}
								}
							}
					}
				}
			}
		}

		internal void SheetCorrect(XLSheet sheet, int delta)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Book.Sheets.Contains(sheet))
					this[i]._rawDefinition = null;
		}
		internal void RowCorrect(XLSheet sheet, int row, int delta)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Book.Sheets.Contains(sheet))
				{
					foreach (XLCellRange cr in this[i].CellRanges)
						cr.RowCorrect(sheet, row, delta);
					this[i]._rawDefinition = null;
				}
		}
		internal void ColumnCorrect(XLSheet sheet, int col, int delta)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Book.Sheets.Contains(sheet))
				{
					foreach (XLCellRange cr in this[i].CellRanges)
						cr.ColumnCorrect(sheet, col, delta);
					this[i]._rawDefinition = null;
				}
		}
		#endregion
	}
	#endregion
}
