using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	// Note: Full rows and cols use a default value for RowColRelativeType that
	// makes opening the file in XL3 invalid.  That's why we omit reading and writing it. 
	// This default value is called "sentinel" and it is some value that's a combination 
	// of XXXX101X and XXXXX100___________ .  In XL2007, it was as follows.
	// 
	// 5 1 1 1 5 4 4 4 3 3 3 2 2 2 1 1 8 8 7 7 5 4 3 2 1 0
	// 
	// Right off the bat, this didn't work because we have 9 digits required for
	// max rows, and only eight there.  In XL3, we would need a combination of
	//
	// 5 4 4 4 4 4 4 4 3 3 3 3 3 3 2 2 2 2 2 2 2 2 1 1 1 1 1 1 8 7 6 5 4 3 2 1 0
	// 
	// This won't work because we need 10 digits of relative row and 10 of relative col.
	// So the earliest version that allowed opening a full-sheet reference was XL4,
	// which is where the RowColRelativeType was introduced.
	//
	internal class ReferenceToken : OperandToken
	{
		private int _row;
		private int _col;
		private XLReferenceType _refRow;
		private XLReferenceType _refColumn;

		public ReferenceToken(C1XLBook book) : base(book)
		{
			Row = -1;
			Column = -1;
			RowRef = XLReferenceType.Relative;
			ColumnRef = XLReferenceType.Relative;
			ParamClass = ParamClassType.Value;
        }

		public ReferenceToken(C1XLBook book, string cellRef) : base(book)
		{
			CellReference cr = new CellReference(cellRef);
			Row = cr.Row;
			Column = cr.Column;
			RowRef = cr.RowRef;
			ColumnRef = cr.ColumnRef;
			ParamClass = ParamClassType.Value;
		}

		#region ** object model
		public int Row
		{
			get { return _row; }
			set { _row = value; }
		}

		public int Column
		{
			get { return _col; }
			set { _col = value; }
		}

		public XLReferenceType RowRef
		{
			get { return _refRow; }
			set { _refRow = value; }
		}

		public XLReferenceType ColumnRef
		{
			get { return _refColumn; }
			set { _refColumn = value; }
		}

		public override int Length
		{
			get { return 5; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.Ref; }
		}
		#endregion

		#region ** reading/writing methods
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			Row = br.ReadUInt16(); // Row
			UInt16 colflags = br.ReadUInt16(); // Col
			Column = (Int32)(colflags & 0x3fff);
			RowRef = (XLReferenceType)(byte)((colflags & 0x8000) >> 15);
			ColumnRef = (XLReferenceType)(byte)((colflags & 0x4000) >> 14);
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			bw.Write((UInt16)Row); // Row
			UInt16 colflags = (UInt16)Column;
			if (RowRef == XLReferenceType.Relative)
				colflags |= 0x8000;
			if (ColumnRef == XLReferenceType.Relative)
				colflags |= 0x4000;
			bw.Write(colflags); // Col
		}

		public override string ToString()
		{
			CellReference cr = new CellReference(Row, Column, RowRef, ColumnRef);
			return cr.ToString();
		}
		#endregion

		#region ** event handling
		internal override void RowCorrect(XLSheet sheet, int row, int delta)
		{
			if (sheet == null || row < 0 || delta == 0)
			{
				return;
			}
			if (row <= _row)
			{
				_row = _row + delta;
			}
		}

		internal override void ColumnCorrect(XLSheet sheet, int col, int delta)
		{
			if (sheet == null || col < 0 || delta == 0)
			{
				return;
			}
			if (col <= _col)
			{
				_col = _col + delta;
			}
		}

		public ReferenceToken GetSharedReference(int row, int col)
		{
			ReferenceNToken token = new ReferenceNToken(Book);
			token.Row = Row;
			token.Column = Column;
			token.RowRef = RowRef;
			token.ColumnRef = ColumnRef;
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
			token.ParamClass = ParamClass;
			return token;
		}
		#endregion
	}
}
