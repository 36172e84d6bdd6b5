namespace C1.WPF.Excel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="XLColumn"/> objects.
    /// </summary>
    public class XLColumnCollection : System.Collections.IEnumerable
    {
        XLSheet _sheet;
        List<XLColumn> _list;
        int _frozen;

        #region Creation
        internal XLColumnCollection(XLSheet sheet)
        {
            _sheet = sheet;
            _list = new List<XLColumn>();
        }
        #endregion

        #region Object Model
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Gets the number of columns in this collection.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Gets the <see cref="C1XLBook"/> which the <see cref="XLColumnCollection"/> belongs to.
        /// </summary>
        public C1XLBook Book
        {
            get { return _sheet.Book; }
        }

        /// <summary>
        /// Gets the <see cref="XLSheet"/> which the <see cref="XLColumnCollection"/> belongs to.
        /// </summary>
        public XLSheet Sheet
        {
            get { return _sheet; }
        }
        /// <summary>
        /// Removes all <see cref="XLColumn"/>s from this collection.
        /// </summary>
        public void Clear()
        {
            // Per-row cell lists are indexed by column position, so they are discarded together
            // with the columns.
            foreach (XLRow row in _sheet.Rows)
                row._cells = null;
            _list.Clear();
            _frozen = 0;
        }

        /// <summary>
        /// Appends a new <see cref="XLColumn"/> to this collection.
        /// </summary>
        /// <returns>
        /// The created <see cref="XLColumn"/>.
        /// </returns>
        public XLColumn Add()
        {
            return Insert(Count);
        }
        /// <summary>
        /// Appends a <see cref="XLColumn"/> to this collection.
        /// </summary>
        /// <param name="col">The <see cref="XLColumn"/> to append.</param>
        /// <returns>
        /// The added <see cref="XLColumn"/>.
        /// </returns
        public XLColumn Add(XLColumn col)
        {
            return Insert(Count, col);
        }
        /// <summary>
        /// Inserts a new <see cref="XLColumn"/> to this collection at the specified index.
        /// </summary>
        /// <param name="index">The index into this collection at which the <see cref="XLColumn"/> is to be inserted.</param>
        /// <returns>
        /// The created <see cref="XLColumn"/>.
        /// </returns>
        public XLColumn Insert(int index)
        {
            return Insert(index, new XLColumn());
        }
        /// <summary>
        /// Determines whether this collection contains a <see cref="XLColumn"/>.
        /// </summary>
        /// <param name="col">
        /// The <see cref="XLColumn"/> to locate in this collection.
        /// </param>
        /// <returns>
        /// <b>true</b> if the <see cref="XLColumn"/> is found in the collection; otherwise <b>false</b>.
        /// </returns>
        public bool Contains(XLColumn col)
        {
            return _list.Contains(col);
        }
        /// <summary>
        /// Searches for a <see cref="XLColumn"/>  object and returns the zero-based index of the first occurrence within 
        /// the entire collection.
        /// </summary>
        /// <param name="col">
        /// The <see cref="XLColumn"/> to locate in this collection.
        /// </param>
        /// <returns>
        /// The zero-based index of the first occurrence of a XLColumn object within the
        /// entire collection, if found; otherwise, –1.
        /// </returns>
        public int IndexOf(XLColumn col)
        {
            return _list.IndexOf(col);
        }
        /// <summary>
        /// Removes the <see cref="XLColumn"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the <see cref="XLColumn"/>to remove.</param>
        /// <returns>The <see cref="XLColumn"/> which was removed.</returns>
        public XLColumn RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
                _list.RemoveAt(index);
            return Remove(this[index]);
        }
        /// <summary>
        /// Inserts a <see cref="XLColumn"/> to this collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index into this collection at which the
        /// <see cref="XLColumn"/> is to be inserted.</param>
        /// <param name="col">The <see cref="XLColumn"/> to append.</param>
        /// <returns>
        /// The inserted <see cref="XLColumn"/>.
        /// </returns>
        public XLColumn Insert(int index, XLColumn col)
        {
            C1XLBook book = this.Book;
            // With no book, the limit falls back to 256 columns.
            int maxColumns = book != null ? book.MaxColumns : 256;
            string msg;

            if (Count >= maxColumns)
            {
                msg = C1XLBook.GetString("Maximum number of columns exceeded ({0:N0}).");
                msg = string.Format(msg, maxColumns);
                throw new ArgumentException(msg);
            }
            if (_list.Contains(col))
            {
                throw new ArgumentException(C1XLBook.GetString("Column is already a member of this sheet."));
            }
            // A column still listed by another sheet is rejected. One whose _sheet is set but
            // which is no longer in that sheet's list can be adopted.
            if (col._sheet != null && col._sheet.Columns.Contains(col))
            {
                throw new ArgumentException(C1XLBook.GetString("Column belongs to another sheet."));
            }

            // correct named ranges, merged cells, and formulas
            if (book != null && !book._loading)
            {
                book.NamedRanges.ColumnCorrect(_sheet, index, 1);
                foreach (XLCellRange merged in _sheet.MergedCells)
                    merged.ColumnCorrect(_sheet, index, 1);
                book._formulas.ColumnCorrect(_sheet, index, 1);
            }

            // correct rows
            List<XLCell> rowcells = null;
            foreach (XLRow row in _sheet.Rows)
            {
                rowcells = row._cells;
                // Only rows whose cell list reaches past index get a null slot. Shorter lists need
                // nothing, because cells beyond their end are empty.
                if (rowcells != null && index < rowcells.Count)
                    rowcells.Insert(index, null);
            }

            col._sheet = _sheet;
            // The list insert comes after the corrections and row shifts, which all read index as
            // the position before the new column exists.
            _list.Insert(index, col);
            return col;
        }
        /// <summary>
        /// Removes a <see cref="XLColumn"/> from this collection.
        /// </summary>
        /// <param name="col">The <see cref="XLColumn"/> element to remove. </param>
        /// <returns>The <see cref="XLColumn"/> which was removed.</returns>
        public XLColumn Remove(XLColumn col)
        {
            C1XLBook book = this.Book;
            int index = this.IndexOf(col);

            // correct named ranges
            if (book != null)
                book.NamedRanges.ColumnCorrect(_sheet, index + 1, -1);

            // correct merged cells
            List<XLCellRange> removedCells = new List<XLCellRange>();
            foreach (XLCellRange merged in _sheet.MergedCells)
            {
                // A single-sheet merge covering only the removed column has nothing left, so it is
                // dropped rather than shifted. Removals are collected first and applied after the
                // loop, so MergedCells is not changed while it is being enumerated.
                if (merged.SheetCount == 1 && merged.ColumnFrom == index && merged.ColumnTo == index)
                    removedCells.Add(merged);
                else
                    merged.ColumnCorrect(_sheet, index + 1, -1);
            }
            foreach (XLCellRange removed in removedCells)
                _sheet.MergedCells.Remove(removed);

            // correct formulas
            if (book != null)
                book._formulas.ColumnCorrect(_sheet, index + 1, -1);

            // correct rows
            List<XLCell> rowcells = null;
            foreach (XLRow row in _sheet.Rows)
            {
                rowcells = row._cells;
                if (rowcells != null && index < rowcells.Count)
                    rowcells.RemoveAt(index);
            }

            _list.Remove(col);
            return col;
        }

        /// <summary>
        /// Gets the <see cref="XLColumn"/> at the specified position.
        /// </summary>
        /// <param name="index">
        /// The zero-based position of the <see cref="XLColumn"/>.
        /// </param>
        /// <returns>
        /// The <see cref="XLColumn"/>  at the specified position.
        /// </returns>
        public XLColumn this[int index]
        {
            get
            {
                // Reading past the end appends new columns up to the index. The column limit in
                // Insert still applies and throws when exceeded.
                while (Count <= index)
                    Add();
                return _list[index];
            }
        }

        /// <summary>
        /// Gets or sets the number of columns to freeze in the enclosing <see cref="XLSheet"/>.
        /// </summary>
        public int Frozen
        {
            get { return _frozen; }
            // Negative values are stored as 0.
            set { _frozen = (int)Math.Max(0, value); }
        }
        #endregion

        #region Implementation
        internal XLColumnCollection Clone(XLSheet sheet)
        {
            XLColumnCollection colClone = new XLColumnCollection(sheet);
            colClone.Frozen = this.Frozen;
            for (int index = 0; index < Count; index++)
            {
                XLColumn colOld = this[index];
                XLColumn colNew = colOld.Clone();
                colNew._sheet = sheet;
                colClone._list.Add(colNew);
            }
            return colClone;
        }
        internal void Load(BiffReader br)
        {
            int minCol = br.ReadUInt16();
            int maxCol = br.ReadUInt16();
            int colWidth = br.ReadUInt16();
            int ixfe = br.ReadIXFE();
            int flags = br.ReadUInt16();

            // Column numbers are clamped to 255 before the range loop.
            if (maxCol > 255)
                maxCol = 255;
            if (maxCol == 255 && minCol < 100 && flags == 0 && ixfe == 0xF)
                return;

            // apply style
            XLStyle style = _sheet.Book._styles[ixfe];

            for (int i = minCol; i <= maxCol; i++)
            {
                // The indexer grows the collection, so a record for column 40 creates columns 0
                // through 40.
                XLColumn col = _sheet.Columns[i];
                col._width = colWidth;
                // Flag layout: bit 0 is hidden, bit 12 is collapsed, and bits 8-11 hold the
                // outline level.
                col._hidden = (flags & 0x0001) != 0;
                col._collapsed = (flags & 0x1000) != 0;
                col._outlineLevel = (flags & 0x0F00) >> 8;
                col.Style = style;
            }
        }
        internal void Save(BiffWriter bw)
        {
            for (int i = 0; i < Count; i++)
            {
                XLColumn col = this[i];
                // A record is written only for columns that differ from the defaults. Each record
                // covers a single column, with first and last both set to i.
                if (col.Width >= 0 || !col.Visible || col.Style != null || col.OutlineLevel != 0)
                {
                    int cw = (col._width < 0) ? _sheet._defColWidth : col._width;
                    // The width is written as a ushort, so it is capped just below 65535.
                    if (cw >= 65535)
                        cw = 65534;
                    int flags = 0;
                    if (col._hidden)
                        flags |= 0x0001;
                    // Bit 1 marks an explicitly set width. Auto columns are written with the
                    // sheet's default width instead.
                    if (col._width >= 0)
                        flags |= 0x0002;
                    if (col._collapsed)
                        flags |= 0x1000;
                    if (col._outlineLevel > 0)
                        flags |= col._outlineLevel << 8;

                    bw.Open(BiffCode.COLINFO);
                    bw.Write((ushort)i);
                    bw.Write((ushort)i);
                    bw.Write((ushort)cw);
                    bw.Write((ushort)col._ixfe);
                    bw.Write((ushort)flags);
                    bw.Write((ushort)0);
                    bw.Close();
                }
            }
        }
        #endregion
    }
}
