namespace C1.WPF.Excel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a row in an Excel worksheet.
    /// </summary>
    public class XLRow : ICloneable
    {
        #region Fields
        internal XLSheet _sheet;
        internal bool _hidden;
        internal bool _collapsed;
        internal bool _pageBreak;
        /// <summary>
        /// Height is kept in twips, with -1 meaning auto. The getter and setter both fold any
        /// negative value to -1.
        /// </summary>
        internal int _height = -1; // in twips
        internal XLStyle _style;
        internal int _ixfe;
        /// <summary>
        /// The outline level is stored as given and is not clamped here.
        /// </summary>
        internal int _outlineLevel; //level : 0...7
        internal List<XLCell> _cells;
        #endregion

        #region Creation
        /// <summary>
        /// Initializes a new <see cref="XLRow"/> instance.
        /// </summary>
        public XLRow()
        {
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a copy of this <see cref="XLRow"/> instance.
        /// </summary>
        /// <returns>
        /// The cloned <see cref="XLRow"/>.
        /// </returns>
        public XLRow Clone()
        {
            // Cells are cloned against the current sheet first, and then the row itself is
            // detached, so Insert can place the copy elsewhere.
            XLRow rowClone = Clone(_sheet);
            rowClone._sheet = null;
            return rowClone;
        }
        internal XLRow Clone(XLSheet sheet)
        {
            XLRow rowClone = (XLRow)this.MemberwiseClone();
            rowClone._sheet = sheet;
            if (_cells != null)
            {
                // MemberwiseClone would share the cell list, so a new list is built here. Each
                // non-null cell is cloned separately.
                rowClone._cells = new List<XLCell>();
                foreach (XLCell cell in _cells)
                {
                    if (cell == null)
                        rowClone._cells.Add(null);
                    else
                    {
                        XLCell cellClone = cell.Clone(sheet);
                        rowClone._cells.Add(cellClone);
                    }
                }
            }
            return rowClone;
        }
        #endregion

        #region Object Model

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="XLRow"/> is hidden.
        /// </summary>
        public bool Visible
        {
            get { return !_hidden; }
            set
            {
                // A zero height would keep a shown row invisible, so making it visible resets that
                // height to auto.
                if (value && _height == 0)
                    _height = -1;
                _hidden = !value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="XLRow"/> represents a page break.
        /// The application can take this into account when paginating the document for print or other purposes.
        /// </summary>
        public bool PageBreak
        {
            get { return _pageBreak; }
            set { _pageBreak = value; }
        }

        /// <summary>
        /// Gets or sets the height for the <see cref="XLRow"/>
        /// <b>-1</b> if the row is set to <b>auto</b>.
        /// </summary>
        public int Height
        {
            get
            {
                return _height >= 0 ? _height : -1;
            }
            set
            {
                _height = value < 0 ? -1 : value;
            }
        }

        /// <summary>
        /// Gets or sets the default <see cref="XLStyle"/> to use for the row.
        /// </summary>
        /// <remarks>
        /// If set to <b>null</b>, the default style for the enclosing sheet will be used.
        /// </remarks>
        public XLStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// Gets the <see cref="XLSheet"/> the <see cref="XLRow"/> is bound to.
        /// </summary>
        /// <remarks>
        /// This property will be <b>null</b> for <b>XLRow</b>s that are
        /// returned as the result of a <b>ToArray</b> operation. 
        /// </remarks>
        public XLSheet Sheet
        {
            get { return _sheet; }
        }

        /// <summary>
        /// Gets the <see cref="C1XLBook"/> which the <see cref="XLRow"/> belongs to.
        /// </summary>
        public C1XLBook Book
        {
            get
            {
                if (_sheet == null)
                    return null;
                return _sheet.Book;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="XLRow"/> is
        /// based on a subtotal.
        /// </summary>
        public bool IsSubtotal
        {
            // Any outline level above zero counts as a subtotal.
            get { return _outlineLevel > 0; }  
        }

        /// <summary>
        /// Gets or sets a value indicating the level of the outline represented by the next
        ///	set of rows to the right.
        /// </summary>
        public int OutlineLevel
        {
            get { return _outlineLevel; }
            set { _outlineLevel = value; }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="XLRow"/> is collapsed.
        /// </summary>
        public bool Collapsed
        {
            get { return _collapsed; }
            set { _collapsed = value; }
        }

        #endregion
    }
}
