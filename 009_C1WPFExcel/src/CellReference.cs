/*
 * Parses and formats spreadsheet cell addresses. The string constructor splits an A1 reference
 * such as "$B$3" into column letters and row digits with Seperate. A leading '$' marks a part
 * absolute, and indices are stored zero-based, with -1 when a part is absent. ToString rebuilds
 * the A1 text, ToR1Format writes R1C1 text relative to a base cell, and ToA1Format reads R1C1 text
 * back against such a base.
 */
using System;
using System.Text;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Internal cell reference
	/// </summary>
	internal class CellReference
	{
		private int _row;
		private int _col;
		private XLReferenceType _rowRef;
		private XLReferenceType _colRef;

		public CellReference(string cellRef)
		{
			_rowRef = _colRef = XLReferenceType.Relative;
			_row = _col = -1;
			string[] refs = Seperate(cellRef);
			string rpc = refs[0];
			// Length > 1 keeps a lone "$" from being stripped to an empty part.
			if (rpc.Length > 1 && rpc[0] == '$')
			{
				_colRef = XLReferenceType.Absolute;
				rpc = rpc.Substring(1);
			}
			if (rpc.Length > 0)
				_col = ColumnToInteger(rpc);

			rpc = refs[1];
			if (rpc.Length > 1 && rpc[0] == '$')
			{
				_rowRef = XLReferenceType.Absolute;
				rpc = rpc.Substring(1);
			}
			// Rows are one-based in the text, so "3" is stored as 2.
			if (rpc.Length > 0)
				_row = Convert.ToInt32(rpc) - 1;
		}

		public CellReference(int row, int col)
		{
			_rowRef = _colRef = XLReferenceType.Relative;
			_row = row;
			_col = col;
		}

		public CellReference(int row, int col, XLReferenceType rowRef, XLReferenceType colRef)
		{
			_row = row;
			_col = col;
			_rowRef = rowRef;
			_colRef = colRef;
		}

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
			get { return _rowRef; }
			set { _rowRef = value; }
		}

		public XLReferenceType ColumnRef
		{
			get { return _colRef; }
			set { _colRef = value; }
		}

		/// <summary>
		/// Convert from Arbitrary Relative Reference to A1-Format
		/// </summary>
		public static string ToA1Format(string cellRef, int row, int col)
		{
			int relativeRow, relativeCol;
			int index = cellRef.IndexOf('C', 1);
			StringBuilder sb = new StringBuilder();
			if (BracketValue(cellRef.Substring(index), out relativeCol))
				relativeCol += col;
			else
			{
				sb.Append('$');
				relativeCol--;
			}
			sb.Append(ColumnToString(relativeCol));
			// The row text lies between 'R' and 'C'. A bracketed value is an offset added to the
			// base row, while a bare number is an absolute one-based row that gets a '$' and is
			// made zero-based.
			if (BracketValue(cellRef.Substring(1, index - 1), out relativeRow))
				relativeRow += row;
			else
			{
				sb.Append('$');
				relativeRow--;
			}
			sb.Append(relativeRow + 1);
			return sb.ToString();
		}

		/// <summary>
		/// Convert from A1-format to R1-format
		/// </summary>
		public string ToR1Format(int row, int col)
		{
			StringBuilder sb = new StringBuilder();
			// row
			sb.Append('R');
			if (_rowRef == XLReferenceType.Relative)
			{
				sb.Append('[');
				// A relative row is written as its offset from the base row, so row 5 against base
				// 2 gives "R[3]". A zero offset gives "R[]".
				int deltaR = _row - row;
				if (deltaR != 0)
					sb.Append(deltaR);
				sb.Append(']');
			}
			else
			{
				sb.Append(_row + 1);
			}
			// col
			sb.Append('C');
			if (_colRef == XLReferenceType.Relative)
			{
				sb.Append('[');
				int deltaC = _col - col;
				if (deltaC != 0)
					sb.Append(deltaC);
				sb.Append(']');
			}
			else
			{
				sb.Append(_col + 1);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Return cell reference by A1 format
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// A negative index means that part is absent, so only the other part is printed.
			if (_col >= 0)
			{
				if (_colRef == XLReferenceType.Absolute)
					sb.Append('$');
				sb.Append(ColumnToString(_col));
			}
			if (_row >= 0)
			{
				if (_rowRef == XLReferenceType.Absolute)
					sb.Append('$');
				sb.Append((_row + 1).ToString());
			}
			return sb.ToString();
		}

		#region R1 format to A1 format
		private static string[] Seperate(string cellRef)
		{
			string[] parts = new string[2];
			char[] token = cellRef.ToCharArray();
			int i = 0;
			bool startSeparate = true;
			for (; i < token.Length; i++)
			{
				// The split happens at the first digit, at any '$' after the first character, or
				// at a leading '$' followed by a digit. For "$B$3" it stops at index 2, giving
				// "$B" and "$3".
				if (Char.IsDigit(token[i]) || (token[i] == '$' && (!startSeparate || (i + 1 < token.Length && Char.IsDigit(token[i + 1])))))
					break;
				startSeparate = false;
			}
			parts[0] = cellRef.Substring(0, i);
			parts[1] = cellRef.Substring(i);
			return parts;
		}

		private static bool BracketValue(string s, out int n)
		{
			bool hasBracket = false;
			if (s[0] == '[')
			{
				hasBracket = true;
				// The first and last characters are dropped as the brackets, and empty text yields
				// 0.
				s = s.Substring(1, s.Length - 2);
			}
			n = s.Length > 0 ? Convert.ToInt32(s) : 0;
			return hasBracket;
		}

		#endregion

		#region internal method for extra format
		internal static string ColumnToString(int col)
		{
			int n = col;
			StringBuilder sb = new StringBuilder();
			for (; ; )
			{
				// This is bijective base 26. For 27, the first pass gives 'B', n becomes 1 and
				// then 0 after the decrement, and the next pass gives 'A', so the result is "AB".
				char c = (char)('A' + n % 26);
				sb.Insert(0, new string(c, 1));
				n = n / 26;
				if (n == 0)
					break;
				n--;
			}
			return sb.ToString();
		}

		internal static int ColumnToInteger(string colRef)
		{
			int size = colRef.Length;
			int id = 0;
			int j = 1;
			for (int i = size - 1; i > -1; i--)
			{
				int letter = Convert.ToInt32(colRef[i]);
				// Uppercase 'A' is 65, so letters map to 1 to 26. "AB" gives 2 + 1*26 = 28, and
				// the final -1 makes it 27.
				id += (letter - 64) * j;
				j *= 26;
			}
			return id - 1;
		}

		#endregion
	}
}
