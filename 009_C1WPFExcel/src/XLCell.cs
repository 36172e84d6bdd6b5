/*
 * Holds one worksheet cell's value, style, hyperlink and parsed formula, and converts cells
 * between that model and BIFF records. Reading goes from Read to ReadSingleCell or ReadMultiCell
 * and then to StoreCell, which looks up the style by XF index, turns date-formatted doubles into
 * DateTime and keeps the formula only when the book's KeepFormulas is set. Writing starts in
 * WriteRecord, which packs runs of empty cells into MULBLANK and runs of integer cells into MULRK,
 * and otherwise calls WriteSingleCell. WriteSingleCell writes one cell record plus any HLINK,
 * SHRFMLA, ARRAY, TABLE or STRING record that goes with it. During a save, the _linkCovered flag
 * on neighbouring cells makes sure a shared hyperlink rectangle is written only once.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using C1.WPF.Excel.Tokens;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Excel cell.
	/// </summary>
	public class XLCell : ICloneable
	{
		/// <summary>
		/// Raw content of the cell: a string (possibly RTF), a number, bool, DateTime, an Exception
		/// standing for an Excel error, or another object.
		/// </summary>
		internal object _value;
		internal XLStyle _style;
		/// <summary>
		/// XF index written on save; 0 makes the writers fall back to the row's XF and then the
		/// column's.
		/// </summary>
		internal int _ixfe;
		internal string _link;
		internal bool _linkCovered; // link written by a neighbour's HLINK in the save under way
		/// <summary>
		/// Parsed formula; a shared one also reaches other cells through its SharedArea.
		/// </summary>
		internal BiffFormula _formula;

		#region ** ctor
		internal XLCell() { }
		#endregion ** ctor

		#region ** ICloneable
		/// <summary>
		/// Returns a copy of the cell.
		/// </summary>
		/// <returns>A copy of the cell.</returns>
		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion ** ICloneable

		#region ** implementation

		/// <summary>
		/// Returns a copy of the cell.
		/// </summary>
		/// <returns>A copy of the cell.</returns>
		public XLCell Clone()
		{
			return Clone(null);
		}

		/// <summary>
		/// MemberwiseClone shares the style and link strings; the value is deep-copied only when it
		/// implements ICloneable.
		/// </summary>
		internal XLCell Clone(XLSheet sheet)
		{
			XLCell cell = (XLCell)MemberwiseClone();
			if (this._value is ICloneable)
				cell._value = ((ICloneable)this._value).Clone();

			// The formula reference copied by MemberwiseClone is dropped, because
			// BiffFormula.Clone needs the target book; without a sheet and book the copy has no
			// formula.
			cell._formula = null;
			if (_formula != null && sheet != null && sheet._book != null)
			{
				cell._formula = _formula.Clone(sheet._book);
			}

			return cell;
		}

		/// <summary>
		/// Gets or sets the data content of the cell.
		/// </summary>
		public object Value
		{
			get { return _value; }
			set 
			{ 
				_value = value;
				// A shared formula is one definition spread over a rectangle (cells[0] top-left,
				// cells[1] bottom-right). Assigning any cell in it clears the formula of every
				// other cell in that rectangle and unregisters the definition from the sheet. For
				// example, setting B2 in a group B2:B4 clears B3 and B4.
				if (_formula != null && _formula.SharedIndex != -1)
				{
					CellReference[] cells = _formula.SharedArea.CellReferences;
					for (int r = cells[0].Row; r <= cells[1].Row; r++)
						for (int c = cells[0].Column; c <= cells[1].Column; c++)
						{
							XLCell cell = _formula.Sheet[r, c];
							if (cell != null && cell != this)	// We compare references, not the value, here
								cell._formula = null;
						}
					_formula.Sheet._sharedFormulas.Remove(_formula);
				}
				_formula = null;
			}
		}
		/// <summary>
		/// Gets or sets formatting information for the cell.
		/// </summary>
		public XLStyle Style
		{
			get { return _style; }
			set { _style = value; }
		}
		/// <summary>
		/// Gets or sets the URL of a link in a cell.
		/// </summary>
		public string Hyperlink
		{
			get { return _link; }
			// An empty cell also takes the URL as its value, so the link shows as text.
			set { _link = value; if (_value == null) _value = value; }
		}
		/// <summary>
		/// Gets or sets the formula of a cell.
		/// </summary>
		public string Formula
		{
			get { return _formula == null ? string.Empty : _formula.Text; }
			// Null or empty text removes the formula; otherwise the new BiffFormula has no sheet
			// yet, and WriteSingleCell binds and parses it on save.
			set { _formula = string.IsNullOrEmpty(value) ? null : new BiffFormula(value); }
		}

		/// <summary>
		/// Sets the data content of the cell and the formatting information.
		/// </summary>
		/// <param name="value">The object to set.</param>
		/// <param name="style">The formatting information.</param>
		public void SetValue(object value, XLStyle style)
		{
			// The Value setter runs first and clears any formula on the cell.
			Value = value;
			Style = style;
		}

		/// <summary>
		/// Gets text of the cell.
		/// </summary>
		public string Text
		{
			get
			{
				// RTF strings are parsed through XLRichText to return plain text; an Exception
				// returns its message, such as "#DIV/0!".
				if (_value is string)
				{
					if (((string)_value).StartsWith("{\\rtf"))
					{
						XLRichText rt = new XLRichText(new C1XLBook());
						rt.Rtf = (string)_value;
						return rt.Text;
					}
					return (string)_value;
				}
				if (_value is Exception) return ((Exception)_value).Message;
				if (_value == null || _value == DBNull.Value || _value is WriteableBitmap || _value is XLShape) return string.Empty;
				if (_value is DateTime) return ((DateTime)_value).ToShortDateString();
				if (!(_value is IConvertible)) return _value.ToString();
				// Other IConvertible values go through double in the current culture, so an int 5
				// gives "5" and a bool true gives "1".
				return Convert.ToDouble(_value).ToString();
			}
		}
		#endregion ** implementation

		#region ** internal

		#region ** read

		/// <summary>
		/// Cell record codes not listed here are ignored.
		/// </summary>
		internal static void Read(XLSheet sheet, BiffReader br)
		{
			switch (br.Code)
			{
				case BiffCode.FORMULA:
				case BiffCode.LABELSST:
				case BiffCode.BLANK:
				case BiffCode.NUMBER:
				case BiffCode.LABEL:
				case BiffCode.BOOLERR:
				case BiffCode.RK:
					ReadSingleCell(sheet, br);
					break;
				case BiffCode.MULBLANK:
				case BiffCode.MULRK:
					ReadMultiCell(sheet, br);
					break;
			}
		}

		/// <summary>
		/// Every record starts with row, column and XF; each value case then falls through to the
		/// BLANK case, which stores the cell.
		/// </summary>
		private static void ReadSingleCell(XLSheet sheet, BiffReader br)
		{
			C1XLBook book = sheet.Book;
			int row = br.ReadUInt16();
			int col = br.ReadUInt16();
			int ixfe = br.ReadIXFE();

			object value = null;
			BiffFormula formula = null;

			switch (br.Code)
			{
				case BiffCode.LABEL:	//0x204
					value = br.ReadString();
					goto case BiffCode.BLANK;

				case BiffCode.LABELSST:	//0xfd
					int isst = br.ReadInt32();
					// An SST index outside the table leaves the value null, so the cell is stored
					// empty.
					if (isst > -1 && isst < book._sst.Count)
						value = book._sst[isst];
					goto case BiffCode.BLANK;

				case BiffCode.NUMBER:	//0x203
					value = br.ReadDouble();
					goto case BiffCode.BLANK;

				case BiffCode.RK:		//0x27e
					value = br.ReadRK();
					goto case BiffCode.BLANK;

				case BiffCode.FORMULA:	//0x406
					// The 8-byte result field is a double unless its last two bytes are 0xFFFF. In
					// that case byte 0 is the result type and byte 2 is the bool or error value.
					byte resultType = br.ReadByte();
					br.ReadByte();
					byte resultValue = br.ReadByte();
					br.ReadBytes(3);
					ushort chn = br.ReadUInt16();
					if (chn != 0xffff)		// double
					{
						// Offset 6 is just past row, column and XF, where the double starts; after
						// either branch the reader sits at offset 14.
						br.Position = 6;
						value = br.ReadDouble();
					}
					else
					{
						switch (resultType)
						{
							case 0: // string
								value = string.Empty;
								break;
							case 1: // bool
								value = resultValue != 0;
								break;
							case 2: // error code
								value = GetErrorValue(resultValue);
								break;
							case 3: // empty
								value = null;
								break;
						}
					}
					formula = new BiffFormula(sheet, br);
					// The owning row and column are recorded on a shared formula. Only the parent
					// of a shared group goes into _sharedFormulas, and only a main table formula
					// goes into _tableFormulas.
					if (formula.IsShared)
					{
						formula.SharedRow = row;
						formula.SharedColumn = col;
						if (formula.IsParentShared)
							sheet._sharedFormulas.Add(formula);
					}
					else if (formula.IsMainTable)
					{
						sheet._tableFormulas.Add(formula);
					}
					// A string result is held in the next record, so the reader advances one
					// record; if that record is not STRINGRESULT, the value stays an empty string.
					if (chn == 0xffff && resultType == 0) // stringValue
					{
						br.Read();
						if (br.Code == BiffCode.STRINGRESULT)
							value = br.ReadString();
					};
					goto case BiffCode.BLANK;

				case BiffCode.BOOLERR:	//0x205
					byte boolOrError = br.ReadByte();
					// A flag of 0 means the first byte is a bool; any other flag means it is an
					// error code.
					byte errorFlag = br.ReadByte();
					if (errorFlag == 0) value = boolOrError != 0;
					else value = GetErrorValue(boolOrError);
					goto case BiffCode.BLANK;
				// Records with this code return without storing a cell.
				case (BiffCode)0x202: // unknown_202?
					return;

				case BiffCode.BLANK:	//0x201
					StoreCell(sheet, row, col, ixfe, value, formula);
					break;
			}
		}

		/// <summary>
		/// The record body is 6 bytes of row, first column and last column, plus 2 bytes per XF for
		/// MULBLANK or 6 bytes per XF and RK pair for MULRK. For example, a MULRK of size 18 holds
		/// 2 cells.
		/// </summary>
		private static void ReadMultiCell(XLSheet sheet, BiffReader br)
		{
			int row = br.ReadUInt16();
			int col = br.ReadUInt16();
			int count = 0;
			ushort[] xf = null;
			double[] rk = null;
			switch (br.Code)
			{
				case BiffCode.MULBLANK:		//0xbe
					count = (br._size - 6) / 2;
					xf = new ushort[count];
					for (int i = 0; i < count; i++)
						xf[i] = br.ReadIXFE();
					break;
				case BiffCode.MULRK:		//0xbd
					count = (br._size - 6) / 6;
					xf = new ushort[count];
					rk = new double[count];
					for (int i = 0; i < count; i++)
					{
						xf[i] = br.ReadIXFE();
						rk[i] = br.ReadRK();
					}
					break;
				default:
					return;
			}

			// The trailing last-column field is read past; cells are placed at col + i instead.
			br.ReadInt16();
			// store cells
			object value = null;
			for (int i = 0; i < count; i++)
			{
				if (rk != null) value = rk[i];
				StoreCell(sheet, row, col + i, xf[i], value, null);
			}

		}

		/// <summary>
		/// A double is turned into a DateTime only when the style found by XF index has
		/// _isDateFormat set, using the book's 1904 setting.
		/// </summary>
		private static void StoreCell(XLSheet sheet, int row, int col, int ixfe, object value, BiffFormula formula)
		{
			XLStyle style = sheet.Book._styles[ixfe];

			string format;
			if (value is double && style != null && style.Format != null)
			{
				format = XLStyle.FormatXLToDotNet(style.Format);
				format = format.ToLower();
				if (style._isDateFormat) value = FromExcelDate((double)value, sheet.Book._use1904DateSystem);
			}
			XLCell cell = sheet[row, col];
			cell._value = value;
			cell._style = style;
			cell._formula = sheet.Book.KeepFormulas ? formula : null;
		}
		/// <summary>
		/// Maps BIFF error bytes to Exceptions carrying Excel's error text; codes not listed become
		/// "#N/A!".
		/// </summary>
		internal static Exception GetErrorValue(short errorCode)
		{
			switch (errorCode)
			{
				case 0x00:
					return new Exception("#NULL!");
				case 0x07:
					return new Exception("#DIV/0!");
				case 0x0F:
					return new Exception("#VALUE!");
				case 0x17:
					return new Exception("#REF!");
				case 0x1D:
					return new Exception("#NAME?");
				case 0x24:
					return new Exception("#NUM!");
				case 0x2A:
					return new Exception("#N/A!");
			}
			return new Exception("#N/A!");
		}

		internal static byte GetErrorCode(Exception x)
		{
			/*
			 * 0x00	#NULL!
				0x07	#DIV/0!
				0x0F	#VALUE!
				0x17	#REF!
				0x1D	#NAME?
				0x24	#NUM!
				0x2A	#N/A
			 */
			string msg = x.Message.ToUpper();
			// Substrings are checked in this order on the upper-cased message, so "#DIV/0!" gives
			// 7 and "#NUM!" gives 36 (0x24). Any text with none of these words gives 42, the same
			// as "#N/A!".
			if (msg.IndexOf("NULL") >= 0) return 0;
			if (msg.IndexOf("DIV") >= 0) return 7;
			if (msg.IndexOf("VALUE") >= 0) return 15;
			if (msg.IndexOf("REF") >= 0) return 23;
			if (msg.IndexOf("NAME") >= 0) return 29;
			if (msg.IndexOf("NUM") >= 0) return 36;
			if (msg.IndexOf("N/A") >= 0) return 42;
			return 42;
		}
		#endregion ** read

		#region ** write

		/// <summary>
		/// Returns count for which cells to write (1 or more).
		/// </summary>
		internal static int WriteRecord(XLSheet sheet, BiffWriter bw, int rowIndex, int colIndex)
		{
			// The result is the number of columns consumed, so the caller advances by it. A run of
			// 1 or 0 falls through to the next form.
			int cnt = GetMulBlankCount(sheet, rowIndex, colIndex);
			if (cnt > 1)
			{
				bw.Open(BiffCode.MULBLANK);
				bw.Write((short)rowIndex);
				bw.Write((short)colIndex);
				for (int i = 0; i < cnt; i++)
				{
					XLCell cell = sheet.GetCell(rowIndex, colIndex + i);
					int xf = cell != null ? cell._ixfe : 0;
					// XF fallback order: cell, then row, then column; 0 if all three are default.
					if (xf == 0) xf = sheet.Rows[rowIndex]._ixfe;
					if (xf == 0) xf = sheet.Columns[colIndex + i]._ixfe;
					bw.Write((UInt16)xf);
				}
				bw.Write((short)(colIndex + cnt - 1));
				bw.Close();
				return cnt;
			}
			cnt = GetMulRKCount(sheet, rowIndex, colIndex);
			if (cnt > 1)
			{
				bw.Open(BiffCode.MULRK);
				bw.Write((short)rowIndex);
				bw.Write((short)colIndex);
				for (int i = 0; i < cnt; i++)
				{
					XLCell cell = sheet.GetCell(rowIndex, colIndex + i);
					int xf = cell != null ? cell._ixfe : 0;
					if (xf == 0) xf = sheet.Rows[rowIndex]._ixfe;
					if (xf == 0) xf = sheet.Columns[colIndex + i]._ixfe;
					bw.Write((UInt16)xf);
					double number = Convert.ToDouble(cell.Value);
					// RK integer form: the value is shifted left 2 and bit 1 is set to mark an
					// integer. For example, 5 becomes 22 (0x16).
					int rk = ((int)number << 2) | 0x2;
					bw.Write(rk);
				}
				bw.Write((short)(colIndex + cnt - 1));
				bw.Close();
				return cnt;
			}
			WriteSingleCell(sheet, bw, rowIndex, colIndex);
			return 1;
		}

		/// <summary>
		/// Counts consecutive columns, up to Columns.Count, whose cell is missing or has no
		/// formula, value or hyperlink; styled empty cells count too. For example, empty columns 3
		/// to 5 followed by a value in column 6 give 3.
		/// </summary>
		private static int GetMulBlankCount(XLSheet sheet, int rowIndex, int colIndex)
		{
			int colCount;
			for (colCount = colIndex; colCount < sheet.Columns.Count; colCount++)
			{
				XLCell cell = sheet.GetCell(rowIndex, colCount);

				if (cell != null && (cell != null && (cell._formula != null || cell.Value != null || cell.Hyperlink != null))) break;
			}
			return colCount - colIndex;
		}

		/// <summary>
		/// Stops at a missing cell, a value that is not RK-encodable, or a hyperlink, because HLINK
		/// records are written only by WriteSingleCell.
		/// </summary>
		private static int GetMulRKCount(XLSheet sheet, int rowIndex, int colIndex)
		{
			int colCount;
			for (colCount = colIndex; colCount < sheet.Columns.Count; colCount++)
			{
				XLCell cell = sheet.GetCell(rowIndex, colCount);
				if (cell == null || !cell.IsRKValue || cell.Hyperlink != null) break;
			}
			return colCount - colIndex;
		}

		/// <summary>
		/// Formula cells and non-numeric types such as bool and DateTime never qualify, even when
		/// their value is numeric.
		/// </summary>
		private bool IsRKValue
		{
			get
			{
				if (_formula != null) return false;
				if (_value is System.Byte
					|| _value is System.SByte
					|| _value is System.Int16
					|| _value is System.UInt16
					|| _value is System.Int32
					|| _value is System.UInt32
					|| _value is System.Int64
					|| _value is System.UInt64
					|| _value is System.Single
					|| _value is System.Double
					|| _value is System.Decimal)
				{
					double number = Convert.ToDouble(_value);
					return IsValidRK(number);
				}

				return false;
			}
		}

		/// <summary>
		/// True only when truncating to int and shifting in and out returns the same value. 3.5
		/// fails (3 != 3.5), and 536870912 fails because the shift wraps to a negative int.
		/// </summary>
		static bool IsValidRK(double number)
		{
			int rk = ((int)number << 2) | 0x2;
			return (number == (rk >> 2));
		}

		private static void WriteSingleCell(XLSheet sheet, BiffWriter bw, int rowIndex, int colIndex)
		{
			XLRow row = sheet.Rows[rowIndex];
			// A row without a cell list, or one shorter than colIndex, writes nothing.
			if (row._cells == null
				|| colIndex >= row._cells.Count) return;
			XLCell cell = row._cells[colIndex];
			if (cell == null)
				return;


			// A cell already covered by an earlier HLINK only has its flag reset, ready for the
			// next save. Otherwise a non-empty link grows a rectangle right and then down over
			// cells with the same link text. For example, A1:B2 all holding one URL give col_span
			// 2 and row_span 2, one HLINK record, and three covered cells.
			if (cell._linkCovered)
				cell._linkCovered = false;
			else if (cell.Hyperlink != null && cell.Hyperlink.Length > 0)
			{
				// merge right
				int col_span = 1;
				for (int j = colIndex + 1; j < sheet.Columns.Count; j++)
				{
					if (!cell.Hyperlink.Equals(sheet[rowIndex, j].Hyperlink) || sheet[rowIndex, j]._linkCovered)
						break;
					sheet[rowIndex, j]._linkCovered = true;
					col_span++;
				}

				// merge below
				int row_span = 1;
				for (int i = rowIndex + 1; i < sheet.Rows.Count; i++)
				{
					int k = 0;
					for (int j = colIndex; j < colIndex + col_span; j++)
					{
						if (cell.Hyperlink.Equals(sheet[i, j].Hyperlink) && !sheet[i, j]._linkCovered)
							k++;
					}
					// A row joins the rectangle only if every cell across the span matches and is
					// not yet covered.
					if (k != col_span)
						break;
					for (int j = colIndex; j < colIndex + col_span; j++)
						sheet[i, j]._linkCovered = true;
					row_span++;
				}

				XLHyperlink hyperlink = new XLHyperlink(rowIndex, colIndex, row_span, col_span, cell.Hyperlink);
				bw.Open(BiffCode.HLINK);
				hyperlink.Save(bw);
				bw.Close();
			}
			
			object value = cell.Value;

			// This check comes before the formula branch, so any cell with no displayable value
			// and no style writes no cell record; a link may already have been written.
			if ((value == null
				|| value == DBNull.Value
				|| value.Equals(String.Empty)
				|| value is WriteableBitmap
				|| value is XLShape)
				&& cell.Style == null)
			{
				return;
			}


			int xfe = cell._ixfe;
			if (xfe == 0) xfe = sheet.Rows[rowIndex]._ixfe;
			if (xfe == 0) xfe = sheet.Columns[colIndex]._ixfe;

			if (cell._formula != null)
			{
				// just in case Formula is set after content is set, or after style is set
				if (cell._formula.Sheet == null)
				{
					cell._formula.Sheet = sheet; 
					try
					{
						cell._formula.Text = (string)cell._formula.Value;
					}
					catch (Exception)
					{
						cell._formula = null;
						throw;
					}
				}

				byte[] formulaBuff = cell._formula.Data;
				// Without token data, nothing at all is written for this cell.
				if (formulaBuff == null)
					return;

				bw.Open(BiffCode.FORMULA);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);

				// Each branch writes exactly 8 bytes, matching the reader: type, 0, value byte,
				// three zero bytes and the 0xFFFF marker.
				if (value is string)
				{
					bw.Write((byte)0);	//number1
					bw.Write((byte)0);	//number2
					bw.Write(0);
					bw.Write((ushort)0xffff);
				}
				else if (value is bool)
				{
					bw.Write((byte)1);	//number1
					bw.Write((byte)0);	//number2
					bw.Write((byte)((bool)value ? 1 : 0));
					bw.Write((short)0);
					bw.Write((byte)0);
					bw.Write((ushort)0xffff);
				}
				else if (value is Exception)
				{
					value = GetErrorCode((Exception)value);
					bw.Write((byte)2);	//number1
					bw.Write((byte)0);	//number2
					bw.Write((byte)value);     // hide error code;
					bw.Write((short)0);
					bw.Write((byte)0);
					bw.Write((ushort)0xffff);
				}
				else if (value == null)
				{
					bw.Write((byte)3);
					bw.Write((byte)0);
					bw.Write((int)0);   //flags + reserved 
					bw.Write((ushort)0xffff);
				}
				else if (value is DateTime)
				{
					// DateTime and numeric results are written as a plain 8-byte double.
					bw.Write(ToExcelDate((DateTime)value));
				}
				else
				{
					bw.Write(Convert.ToDouble(value));
				}

				// Any non-zero CalculationMode adds RecalcAlways. Only the low byte of Options
				// goes into the 16-bit flags, followed by 4 reserved bytes and then the tokens.
				var flags = cell._formula.Options;
				if (sheet.Book != null && sheet.Book.CalculationMode != 0)
				{
					flags |= FormulaFlags.RecalcAlways;
				}
				ushort dblflags = (ushort)((int)flags & 0xFF);
				bw.Write(dblflags);  // flags (continue + recalc)
				bw.Write((int)0);

				bw.Write(formulaBuff);
				bw.Close();

				// Shared or array data follows as SHRFMLA or ARRAY. A main table instead writes
				// TABLE with its area bounds (a single reference is used for both corners), the
				// high 16 bits of Options added to the flags, the input cell and the owning cell.
				var shareddata = cell._formula.SharedData;
				if ((shareddata != null))
				{
					bw.Open(cell._formula.IsArray ? BiffCode.ARRAY : BiffCode.SHRFMLA);
					bw.Write(shareddata);
					bw.Close();
				}
				else if (cell._formula.IsMainTable) // only main formula body need to write table record
				{
					bw.Open(BiffCode.TABLE);
					var refs = cell._formula.SharedArea.CellReferences;
					bw.Write((ushort)refs[0].Row);
					bw.Write(refs.Length > 1 ? (ushort)refs[1].Row : (ushort)refs[0].Row);
					bw.Write((byte)refs[0].Column);
					bw.Write(refs.Length > 1 ? (byte)refs[1].Column : (byte)refs[0].Column);

					dblflags |= (ushort)((uint)cell._formula.Options >> 16);
					bw.Write(dblflags); // roW, col relatives
					
					bw.Write((ushort)cell._formula.InputRow);
					bw.Write((ushort)cell._formula.InputColumn);
					bw.Write((ushort)cell._formula.SharedRow);
					bw.Write((ushort)cell._formula.SharedColumn);
					bw.Close();

				}

				// A string result goes in its own STRING record after the formula records.
				if (value is string)
				{
					bw.Open(BiffCode.STRINGRESULT);
					bw.Write((string)value);
					bw.Close();
				}
				return;
			}

			// Empty values reach this point only when the cell has a style, and BLANK keeps that
			// format.
			if (value == null
				|| value == DBNull.Value
				|| value.Equals(String.Empty)
				|| value is WriteableBitmap
				|| value is XLShape)
			{
				bw.Open(BiffCode.BLANK);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);
				bw.Close();
				return;
			}

			if (value is string)
			{
				// Strings already in the book's shared string table are written by index; any
				// other string is written inline as LABEL.
				int isst = sheet.Book._sst.IndexOf((string)value);
				if (isst > -1)
				{
					bw.Open(BiffCode.LABELSST);
					bw.Write((ushort)rowIndex);
					bw.Write((ushort)colIndex);
					bw.Write((ushort)xfe);
					bw.Write(isst);
					bw.Close();
					return;
				}
				bw.Open(BiffCode.LABEL);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);
				bw.Write((string)value);
				bw.Close();
				return;
			}

			if (value is Byte
				|| value is SByte
				|| value is Int16
				|| value is UInt16
				|| value is Int32
				|| value is UInt32
				|| value is Int64
				|| value is UInt64
				|| value is Single
				|| value is Double
				|| value is Decimal)
			{
				// Going through decimal keeps a float's short form, so 0.1f is written as 0.1 and
				// not 0.100000001490116.
				if (value is Single)
					value = Convert.ToDecimal(value);

				double number = Convert.ToDouble(value);

				if (Double.IsNaN(number) || Double.IsInfinity(number))
				{
					// NaN is written as error 0x24 and infinities as 0x07, both in a BOOLERR
					// record with the error flag set.
					byte err = double.IsNaN(number) ? (byte)0x24 : (byte)0x07;

					bw.Open(BiffCode.BOOLERR);
					bw.Write((ushort)rowIndex);
					bw.Write((ushort)colIndex);
					bw.Write((ushort)xfe);
					bw.Write((byte)err);
					bw.Write((byte)1);
					bw.Close();
					return;
				}

				// Integers in the RK range take the 4-byte RK record; all other numbers take the
				// 8-byte NUMBER record.
				if (IsValidRK(number))
				{
					int rk = ((int)number << 2) | 0x2;
					bw.Open(BiffCode.RK);
					bw.Write((ushort)rowIndex);
					bw.Write((ushort)colIndex);
					bw.Write((ushort)xfe);
					bw.Write(rk);
					bw.Close();
					return;
				}

				bw.Open(BiffCode.NUMBER);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);
				bw.Write(number);
				bw.Close();
				return;
			}
			if (value is bool)
			{
				// A bool is written as BOOLERR with flag 0; an Exception below is written with
				// flag 1.
				value = (byte)((bool)value ? 1 : 0);
				bw.Open(BiffCode.BOOLERR);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);
				bw.Write((byte)value);
				bw.Write((byte)0);
				bw.Close();
				return;
			}
			if (value is DateTime)
			{
				// Dates are written as serial numbers through ToExcelDate.
				value = ToExcelDate((DateTime)value);
				bw.Open(BiffCode.NUMBER);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);
				bw.Write((double)value);
				bw.Close();
				return;

			}
			if (value is Exception)
			{
				value = GetErrorCode((Exception)value);
				bw.Open(BiffCode.BOOLERR);
				bw.Write((ushort)rowIndex);
				bw.Write((ushort)colIndex);
				bw.Write((ushort)xfe);
				bw.Write((byte)value);
				bw.Write((byte)1);
				bw.Close();
				return;
			}
			// Any other type becomes LABEL text. An IFormattable value uses the style's format
			// string in the invariant culture; anything else uses ToString.
			XLStyle style = cell.Style;
			value = ((value is IFormattable)&& style != null && style.Format!=null && style.Format.Length>0) 
				? ((IFormattable)value).ToString(style.Format, CultureInfo.InvariantCulture) 
				: value.ToString();
			bw.Open(BiffCode.LABEL);
			bw.Write((ushort)rowIndex);
			bw.Write((ushort)colIndex);
			bw.Write((ushort)xfe);
			bw.Write((string)value);
			bw.Close();
		}


		#endregion ** write

		#region ** common tools

		/// <summary>
		/// Boundary date used by both conversions below.
		/// </summary>
		private static DateTime _checkDate = new DateTime(1900, 3, 1);

		/// <summary>
		/// Values before 1 March 1900 are moved one day later. For example, serial 1 is 1899-12-31
		/// as an OLE date and becomes 1900-01-01, while serial 61 is 1900-03-01 and stays
		/// unchanged.
		/// </summary>
		internal static DateTime FromExcelDate(double value, bool use1904DateSystem)
		{
			DateTime date = DateTime.FromOADate(value);
			if (use1904DateSystem)
			{
				date = date.AddYears(4);
				date = date.AddDays(1); // Seems like this is necessary.
			}
			if (date < _checkDate) date = date.AddDays(1);
			return date;
		}
		internal static double ToExcelDate(DateTime date)
		{
			double x = date.ToOADate();
			// Inverse of the shift above: 1900-01-01 is OLE date 2 and is written as 1.
			if (date < _checkDate && x > 1) x--;
			return x;
		}
		#endregion ** common tools

		#endregion ** internal
			}
}
