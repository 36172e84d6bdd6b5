namespace C1.WPF.Excel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="XLSheet"/> objects.
    /// </summary>
    public class XLSheetCollection : System.Collections.IEnumerable
    {
        C1XLBook _book;
        List<XLSheet> _list;
        int _firstIndex;
        int _selectedIndex;

        #region Creation
        internal XLSheetCollection(C1XLBook book)
        {
            _book = book;
            _list = new List<XLSheet>();
            _selectedIndex = 0;
        }
        #endregion

        #region Object Model
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Gets the <see cref="C1XLBook"/> which the <see cref="XLSheetCollection"/> belongs to.
        /// </summary>
        public C1XLBook Book
        {
            get { return _book; }
        }

        /// <summary>
        /// Gets the number of sheets in this collection.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Appends a new <see cref="XLSheet"/> to this collection.
        /// </summary>
        /// <returns>
        /// The created <see cref="XLSheet"/>.
        /// </returns>
        public XLSheet Add()
        {
            return Insert(Count);
        }
        /// <summary>
        /// Appends a <see cref="XLSheet"/> to this collection.
        /// </summary>
        /// <param name="sheet">The <see cref="XLSheet"/> to append.</param>
        /// <returns>
        /// The added <see cref="XLSheet"/>.
        /// </returns
        public XLSheet Add(XLSheet sheet)
        {
            return Insert(Count, sheet);
        }
       /// <summary>
        /// Inserts a new <see cref="XLSheet"/> to this collection at the specified index.
        /// </summary>
        /// <param name="index">The index into this collection at which the <see cref="XLSheet"/> is to be inserted.</param>
        /// <returns>
        /// The created <see cref="XLSheet"/>.
        /// </returns>
        public XLSheet Insert(int index)
        {
            return Insert(index, new XLSheet(Book));
        }
        /// <summary>
        /// Determines whether this collection contains a specific <see cref="XLSheet"/> .
        /// </summary>
        /// <param name="sheet">
        /// The <see cref="XLSheet"/> to locate in this collection.
        /// </param>
        /// <returns>
        /// <b>true</b> if the <see cref="XLSheet"/> is found in the collection; otherwise <b>false</b>.
        /// </returns>
        public bool Contains(XLSheet sheet)
        {
            return _list.Contains(sheet);
        }
        /// <summary>
        /// Determines whether this collection contains a <see cref="XLSheet"/> with the specified sheet name.
        /// </summary>
        /// <param name="sheetName">The name of the sheet to locate in this collection.</param>
        /// <returns><b>true</b> if the sheet is found in the collection, otherwise <b>false</b>.</returns>
        public bool Contains(string sheetName)
        {
            return IndexOf(sheetName) > -1;
        }
        /// <summary>
        /// Searches for the specified <see cref="XLSheet"/> object and returns the zero-based index of the first occurrence within 
        /// the entire collection.
        /// </summary>
        /// <param name="sheet">
        /// The <see cref="XLSheet"/> to locate in this collection.
        /// </param>
        /// <returns>
        /// The zero-based index of the first occurrence of the XLSheet within the
        /// entire collection, if found; otherwise, –1.
        /// </returns>
        public int IndexOf(XLSheet sheet)
        {
            return _list.IndexOf(sheet);
        }
        /// <summary>
        /// Removes the first occurrence of a specific <see cref="XLSheet"/> from this collection.
        /// </summary>
        /// <param name="sheet">The <see cref="XLSheet"/> element to remove. </param>
        public void Remove(XLSheet sheet)
        {
            UpdateBeforeRemove(sheet);
            _list.Remove(sheet);
            UpdateSelectedIndex();
        }
        /// <summary>
        /// Removes the sheet at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the <see cref="XLSheet"/>to remove.
        /// </param>
        public void RemoveAt(int index)
        {
            // The sheet is looked up by index before anything is removed. An out-of-range index
            // throws before any correction is made.
            UpdateBeforeRemove(_list[index]);
            _list.RemoveAt(index);
            UpdateSelectedIndex();
        }
        /// <summary>
        /// Removes all <see cref="XLSheet"/>s from this collection.
        /// </summary>
        public void Clear()
        {
            // Every sheet is processed before the list is cleared, so named ranges and formulas
            // referring to them are corrected first.
            foreach (XLSheet sheet in _list)
            {
                UpdateBeforeRemove(sheet);
            }
            _list.Clear();
            UpdateSelectedIndex();
        }
        /// <summary>
        /// Appends a new <see cref="XLSheet"/> to this collection.
        /// </summary>
        /// <param name="name">The name for the new <see cref="XLSheet"/> to add</param>
        /// <returns>
        /// The created <see cref="XLSheet"/>.
        /// </returns>
        public XLSheet Add(string name)
        {
            XLSheet s = new XLSheet(_book);
            s.Name = name;
            return Add(s);
        }
        /// <summary>
        /// Removes the <see cref="XLSheet"/> with the specified name from this collection.
        /// </summary>
        /// <param name="name">The name of the sheet to remove. </param>
        public void Remove(string name)
        {
            int index = IndexOf(name);
            if (index < 0)
            {
                string msg = C1XLBook.GetString("Sheet '{0}' not found.");
                throw new IndexOutOfRangeException(string.Format(msg, name));
            }
            RemoveAt(index);
            // RemoveAt already re-clamps the indexes, so this second call finds nothing left to
            // change.
            UpdateSelectedIndex();
        }
        /// <summary>
        /// Inserts a <see cref="XLSheet"/> to this collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index into this collection at which the
        /// <see cref="XLSheet"/> is to be inserted.</param>
        /// <param name="sheet">The <see cref="XLSheet"/> to insert.</param>
        /// <returns>
        /// The inserted <see cref="XLSheet"/>.
        /// </returns>
        public XLSheet Insert(int index, XLSheet sheet)
        {
            // A sheet still listed by a different book is rejected. One whose Book is set but
            // which is absent from that book's list is accepted and rebound.
            if (sheet.Book != this.Book && sheet.Book != null && sheet.Book.Sheets.Contains(sheet))
            {
                string msg = "Sheet belongs to another book.";
                throw new ArgumentException(C1XLBook.GetString(msg));
            }
            if (this.Contains(sheet))
            {
                string msg = "Sheet is already a member of this book.";
                throw new ArgumentException(C1XLBook.GetString(msg));
            }
            // Names are compared case-insensitively with the invariant culture, so "Data" and
            // "DATA" collide.
            if (this.Contains(sheet.Name))
            {
                string msg = "Sheet names must be unique.";
                throw new ArgumentException(C1XLBook.GetString(msg));
            }
            // The sheet is bound to this book before it is listed, so later lookups through
            // sheet.Book reach this collection.
            sheet._book = this.Book;
            _list.Insert(index, sheet);
            // Inserting can change Count, so the first and selected indexes are re-clamped
            // afterwards.
            UpdateSelectedIndex();
            return sheet;
        }
        /// <summary>
        /// Searches for the specified sheet name in this collection and returns the 
        /// zero-based index of the first occurrence within the entire collection.
        /// </summary>
        /// <param name="name">
        /// The name of the sheet to locate in this collection.
        /// </param>
        /// <returns>
        /// The zero-based index of the first occurrence of the XLSheet within the
        /// entire collection, if found; otherwise, –1.
        /// </returns>
        public int IndexOf(string name)
        {
            foreach (XLSheet s in _list)
            {
                // IndexOf(s) returns the first matching position in the list.
                if (string.Compare(s.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return _list.IndexOf(s);
            }
            return -1;
        }

        /// <summary>
        /// Gets or sets the index of the first <see cref="XLSheet"/> to be displayed.
        /// </summary>
        public int FirstIndex
        {
            get { return _firstIndex; }
            set
            {
                _firstIndex = value;
                UpdateSelectedIndex();
            }
        }

        /// <summary>
        /// Gets or sets the zero-based index of the selected <see cref="XLSheet"/>.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                UpdateSelectedIndex();
            }
        }

        /// <summary>
        /// Gets the <see cref="XLSheet"/> at the specified position.
        /// </summary>
        /// <param name="index">
        /// The zero-based position of the <see cref="XLSheet"/>.
        /// </param>
        /// <returns>
        /// The <see cref="XLSheet"/>  at the specified position.
        /// </returns>
        public XLSheet this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        /// <summary>
        /// Gets the <see cref="XLSheet"/> with the specified sheet name.
        /// </summary>
        /// <param name="name">
        /// The name of the <see cref="XLSheet"/>.
        /// </param>
        /// <returns>
        /// The <see cref="XLSheet"/>  with the specified name.
        /// </returns>
        /// <exception cref="IndexOutOfRangeException">
        /// The sheet with the specified name does not exist.
        /// </exception>
        public XLSheet this[string name]
        {
            get
            {
                int index = IndexOf(name);
                if (index < 0)
                {
                    string msg = C1XLBook.GetString("Sheet '{0}' not found.");
                    throw new IndexOutOfRangeException(string.Format(msg, name));
                }
                return _list[index];
            }
        }
        #endregion

        #region Implementation
        internal XLSheetCollection Clone(C1XLBook book)
        {
            XLSheetCollection sc = new XLSheetCollection(book);
            // SelectedIndex is assigned while the new collection is still empty, so the clamping
            // runs against Count 0.
            sc.SelectedIndex = this.SelectedIndex;
            for (int index = 0; index < Count; index++)
            {
                XLSheet sheetOld = this[index];
                XLSheet sheetNew = sheetOld.Clone(book);
                sc._list.Add(sheetNew);
            }
            return sc;
        }
        private void UpdateBeforeRemove(XLSheet sheet)
        {
            // update named ranges and formulas
            if (sheet != null && sheet.Book != null)
            {
                // remove referencing named ranges
                for (int i = 0; i < sheet.Book.NamedRanges.Count; )
                {
                    XLNamedRange range = sheet.Book.NamedRanges[i];
                    if (range.OnRemovingSheet(sheet))
                        sheet.Book.NamedRanges.Remove(range);
                    else
                        i++;
                }
                // Formulas are corrected while the sheet is still listed, so the shift is taken
                // from its current position.
                sheet.Book._formulas.SheetCorrect(sheet, -1);
            }
        }
        private void UpdateSelectedIndex()
        {
            // FirstIndex is clamped to [0, Count - 1]. On an empty collection it ends at -1: it is
            // first set to 0, and then 0 > -1 moves it to -1.
            if (_firstIndex < 0)
                _firstIndex = 0;
            else if (_firstIndex > Count - 1)
                _firstIndex = Count - 1;
            // An out-of-range selection falls back to 0, not to FirstIndex. For example, with
            // Count 3 and FirstIndex 2, a selection of 1 becomes 0.
            if (_selectedIndex < _firstIndex || _selectedIndex > Count - 1)
                _selectedIndex = 0;
        }
        #endregion
    }
}
