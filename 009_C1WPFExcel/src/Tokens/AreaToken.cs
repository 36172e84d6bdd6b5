/*
 * Represents a rectangular cell range in a formula as two corners. The first corner is held in the
 * inherited Row/Column fields and the last corner in this class's fields, and each corner has its
 * own relative/absolute flags. Read and Write move the range through two row numbers and two
 * column words, with the top two bits of each column word carrying the relative flags. ToString
 * renders the range as two cell references joined by a colon. RowCorrect and ColumnCorrect shift
 * both corners when rows or columns move, and GetSharedArea rebases the relative parts against an
 * anchor cell to build a shared-formula token.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class AreaToken : ReferenceToken
	{
		private int _rowLast;
		private int _colLast;
		private XLReferenceType _refRowLast;
		private XLReferenceType _refColumnLast;

		public AreaToken(C1XLBook book) : base(book)
		{
			RowLast = -1;
			ColumnLast = -1;
			RowLastRef = XLReferenceType.Relative;
			ColumnLastRef = XLReferenceType.Relative;
		}

		/// <summary>
		/// Parses the text into two corner references. The parameter class becomes Ref only for a
		/// multi-cell range whose first corner is fully relative; otherwise it keeps the Value set
		/// by the base constructor.
		/// </summary>
		public AreaToken(C1XLBook book, string areaRef) : base(book)
		{
			AreaReference ar = new AreaReference(areaRef);
			Row = ar.CellReferences[0].Row;
			Column = ar.CellReferences[0].Column;
			RowRef = ar.CellReferences[0].RowRef;
			ColumnRef = ar.CellReferences[0].ColumnRef;
			RowLast = ar.CellReferences[1].Row;
			ColumnLast = ar.CellReferences[1].Column;
			RowLastRef = ar.CellReferences[1].RowRef;
			ColumnLastRef = ar.CellReferences[1].ColumnRef;
			if (CellCount > 1 && RowRef == XLReferenceType.Relative && ColumnRef == XLReferenceType.Relative)
			{
				ParamClass = ParamClassType.Ref;
			}
		}
		#region ** object model
		public int RowLast
		{
			get { return _rowLast; }
			set { _rowLast = value; }
		}

		public int ColumnLast
		{
			get { return _colLast; }
			set { _colLast = value; }
		}

		public XLReferenceType RowLastRef
		{
			get { return _refRowLast; }
			set { _refRowLast = value; }
		}

		public XLReferenceType ColumnLastRef
		{
			get { return _refColumnLast; }
			set { _refColumnLast = value; }
		}

        /// <summary>
        /// Width times height, which assumes the last corner is not before the first. For rows 2..4
        /// in one column, (4-2+1)*1 gives 3.
        /// </summary>
        public int CellCount
        {
            get { return (RowLast - Row + 1) * (ColumnLast - Column + 1); }
        }

		public override int Length
		{
			get { return 9; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.Area; }
		}
		#endregion

		#region ** reading/writing methods
		/// <summary>
		/// Consumes one leading byte and then four 16-bit fields, nine bytes in all, matching
		/// Length.
		/// </summary>
		public override void Read(BinaryReader br)
		{
			br.ReadByte(); // reserved
			Row = br.ReadUInt16(); // RwFirst
			RowLast = br.ReadUInt16(); // RwLast
			UInt16 flags0 = br.ReadUInt16();
			UInt16 flags2 = br.ReadUInt16();
			// The low 14 bits hold the column, while bits 15 and 14 hold the row and column
			// relative flags, cast directly to the enum.
			Column = flags0 & 0x3fff;
			ColumnLast = flags2 & 0x3fff;
			RowRef = (XLReferenceType)(byte)((flags0 & 0x8000) >> 15);
			ColumnRef = (XLReferenceType)(byte)((flags0 & 0x4000) >> 14);
			RowLastRef = (XLReferenceType)(byte)((flags2 & 0x8000) >> 15);
			ColumnLastRef = (XLReferenceType)(byte)((flags2 & 0x4000) >> 14);
		}

		public override void Write(BinaryWriter bw)
		{
			bw.Write(RealIdentifier);
			UInt16 flags0 = 0;
			UInt16 flags2 = 0;
			if (RowRef == XLReferenceType.Relative)
				flags0 |= 0x8000;
			if (ColumnRef == XLReferenceType.Relative)
				flags0 |= 0x4000;
			if (RowLastRef == XLReferenceType.Relative)
				flags2 |= 0x8000;
			if (ColumnLastRef == XLReferenceType.Relative)
				flags2 |= 0x4000;
			bw.Write((ushort)Row);
			bw.Write((ushort)RowLast);
			// A column number above 0x3fff would spill into the flag bits set above.
			flags0 |= (UInt16)Column;  // Caller must limit max column...
			flags2 |= (UInt16)ColumnLast; // Caller must limit max column...
			bw.Write(flags0);
			bw.Write(flags2);
		}

		public override string ToString()
		{
			CellReference cr0 = new CellReference(Row, Column, RowRef, ColumnRef);
			CellReference cr1 = new CellReference(RowLast, ColumnLast, RowLastRef, ColumnLastRef);
			return cr0.ToString() + ":" + cr1.ToString();
		}
		#endregion

		#region ** event handling
		internal override void RowCorrect(XLSheet sheet, int row, int delta)
		{
			if (sheet == null || row < 0 || delta == 0)
			{
				return;
			}
			base.RowCorrect(sheet, row, delta);
			// Only the last corner is handled here, because the base call shifts the first. For
			// rows 5..10 with row 7 and delta 2, the first row stays 5 and the last moves to 12,
			// so the range grows.
			if (row <= _rowLast)
			{
				_rowLast = _rowLast + delta;
			}
		}

		internal override void ColumnCorrect(XLSheet sheet, int col, int delta)
		{
			if (sheet == null || col < 0 || delta == 0)
			{
				return;
			}
			base.ColumnCorrect(sheet, col, delta);
			if (col <= _colLast)
			{
				_colLast = _colLast + delta;
			}
		}

		/// <summary>
		/// Copies the area into an AreaNToken and turns each relative coordinate into an offset
		/// from the anchor (row, col), while absolute parts keep their values. A coordinate equal
		/// to the anchor becomes 0. If the anchor lies in the first half of the sheet, the offset
		/// is stored plus MaxRows or MaxColumns; otherwise it is the plain difference, which can be
		/// negative. With Row 5 and row 3, for example, the stored row is MaxRows + 2.
		/// </summary>
		public AreaToken GetSharedArea(int row, int col)
		{
			AreaNToken token = new AreaNToken(Book);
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
				if (Row == row)
				{
					token.Row = 0;
				}
				else if (row < maxRows / 2)
				{
					token.Row = maxRows + Row - row;
				}
				else
				{
					token.Row = Row - row;
				}
			}
			if (token.ColumnRef == XLReferenceType.Relative)
			{
				int maxCols = Book.MaxColumns;
				if (Column == col)
				{
					token.Column = 0;
				}
				else if (col < maxCols / 2)
				{
					token.Column = maxCols + Column - col;
				}
				else
				{
					token.Column = Column - col;
				}
			}
			if (token.RowLastRef == XLReferenceType.Relative)
			{
				int maxRows = Book.MaxRows;
				if (RowLast == row)
				{
					token.RowLast = 0;
				}
				else if (row < maxRows / 2)
				{
					token.RowLast = maxRows + RowLast - row;
				}
				else
				{
					token.RowLast = RowLast - row;
				}
			}
			if (token.ColumnLastRef == XLReferenceType.Relative)
			{
				int maxCols = Book.MaxColumns;
				if (ColumnLast == col)
				{
					token.ColumnLast = 0;
				}
				else if (col < maxCols / 2)
				{
					token.ColumnLast = maxCols + ColumnLast - col;
				}
				else
				{
					token.ColumnLast = ColumnLast - col;
				}
			}
			token.ParamClass = ParamClass;
			return token;
		}
		#endregion
	}
}
