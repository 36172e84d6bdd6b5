namespace C1.WPF.Excel
{
    using System;

    /// <summary>
    /// Represents a column in an Excel worksheet.
    /// </summary>
    public class XLColumn : ICloneable
    {
        #region Fields
        internal XLSheet _sheet;
        internal int _width;
        internal bool _hidden;
        internal bool _collapsed;
        internal bool _pageBreak;
        internal XLStyle _style;
        internal int _ixfe;
        internal int _outlineLevel; //level : 0...7
        #endregion

        #region Creation
        /// <summary>
        /// Initializes a new <see cref="XLColumn"/> instance.
        /// </summary>
        public XLColumn()
        {
            // -1 marks auto width. Zero is a real width that hides the column.
            _width = -1;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        /// <summary>
        /// Creates a copy of this <see cref="XLColumn"/> instance.
        /// </summary>
        /// <returns>
        /// The cloned <see cref="XLColumn"/>.
        /// </returns>
        public XLColumn Clone()
        {
            XLColumn colClone = (XLColumn)this.MemberwiseClone();
            // The copy is detached from any sheet, so Insert will accept it into a sheet.
            // MemberwiseClone copies fields shallowly, so the copy shares the same _style object.
            colClone._sheet = null;
            return colClone;
        }
        #endregion

        #region Object Model

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="XLColumn"/> is hidden.
        /// </summary>
        public bool Visible
        {
            get { return !_hidden; }
            set
            {
                // A zero width would keep a shown column invisible, so making it visible resets
                // that width to auto.
                if (value && _width == 0)
                    _width = -1;
                _hidden = !value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="XLColumn"/> represents a page break.
        /// The application can take this into account when paginating the document for print or other purposes.
        /// </summary>
        public bool PageBreak
        {
            get { return _pageBreak; }
            set { _pageBreak = value; }
        }

        /// <summary>
        /// Gets or sets the width of the <see cref="XLColumn"/> measured in average-size characters 
        /// of the normal font of its enclosing <see cref="C1XLBook"/>.
        /// </summary>
        /// <remarks>
        /// <b>-1</b> if the column is set to <b>auto</b>.
        /// </remarks>
        public int Width
        {
            get
            {
                if (_width >= 0 && this.Book != null)
                    return (int)Math.Round(_width * this.Book.TwipsPerChar / 256.0f, 0);
                return -1;
            }
            set
            {
                // Without a Book there is no scale, so a width set before the column joins a sheet
                // is stored as auto (-1).
                _width = (value < 0 || this.Book == null) ? -1 : (int)Math.Round(value * 256.0f / this.Book.TwipsPerChar, 0);
            }
        }

        /// <summary>
        /// Gets or sets the default <see cref="XLStyle"/> to use for the column.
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
        /// Gets the <see cref="XLSheet"/> the <see cref="XLColumn"/> is bound to.
        /// </summary>
        /// <remarks>
        /// This property will be <b>null</b> for <b>XLColumn</b>s that are
        /// returned as the result of a <b>ToArray</b> operation. 
        /// </remarks>
        public XLSheet Sheet
        {
            get { return _sheet; }
        }

        /// <summary>
        /// Gets the <see cref="C1XLBook"/> which the <see cref="XLColumn"/> belongs to.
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
        /// Gets a value indicating whether the <see cref="XLColumn"/> is
        /// based on a subtotal.
        /// </summary>
        public bool IsSubtotal
        {
            // Any outline level above zero counts as a subtotal.
            get { return _outlineLevel > 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating the level of the outline represented by the next
        ///	set of columns to the right.
        /// </summary>
        public int OutlineLevel
        {
            get { return _outlineLevel; }
            set { _outlineLevel = value; }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="XLColumn"/> is collapsed.
        /// </summary>
        public bool Collapsed
        {
            get { return _collapsed; }
            set { _collapsed = value; }
        }
        #endregion
    }
}
