/*
 * Holds a constant array from a formula as a flat row-major list of values with a Rows by Columns
 * shape. Add parses formula text into a boolean, double, error-code byte, string or null entry.
 * ToString renders the list back inside braces, with commas between columns and semicolons between
 * rows. The token body itself is only an identifier plus seven padding bytes. The values travel
 * separately through ReadValues and WriteValues, each as a type byte followed by its payload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class ArrayToken : OperandToken
	{
		/// <summary>
		/// Matches plain decimals such as "-3.5", "12." or ".5". Exponents and a leading plus do
		/// not match, so such text is kept as a string.
		/// </summary>
		private static Regex _rxNumeric = new Regex(@"^-?([0-9]+\.?[0-9]*|\.[0-9]+)$", RegexOptions.Singleline);

		private List<object> _list;

		public ArrayToken(C1XLBook book) : base(book)
		{
			ParamClass = ParamClassType.Array;
			_list = new List<object>();
            Columns = 1;
            Rows = 1;
        }

		#region ** object model
		public int Rows { get; set; }

		public int Columns { get; set; }

		public override TokenType Identifier
		{
			get { return TokenType.Array; }
		}

		public override int Length
		{
			get { return 8; }
		}
		#endregion

		#region ** reading/writing
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			// 7 reserved bytes
			br.BaseStream.Position += 7;
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			// 7 reserved bytes
			bw.Write((byte)1);
			for (int i = 0; i < 6; i++)
			{
				bw.Write((byte)0);
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			for (int r = 0; r < Rows; r++)
			{
				if (r > 0)
				{
					sb.Append(';');
				}
				for (int c = 0; c < Columns; c++)
				{
					if (c > 0)
					{
						sb.Append(',');
					}
					// Row-major index: with 2 rows and 2 columns, the list [1,2,3,4] renders as
					// {1,2;3,4}. The list must therefore hold at least Rows*Columns values.
					int i = r * Columns + c;
					sb.Append(_list[i].ToString());
				}
			}
			sb.Append("}");
			return sb.ToString();
		}

		public void Add(string text)
		{
			// Booleans match in any letter case, while the error names below must match exactly.
			// An empty string is stored as null.
			if (text.ToLower().Equals("true"))
			{
				_list.Add(true);
				return;
			}
			if (text.ToLower().Equals("false"))
			{
				_list.Add(false);
				return;
			}
			if (_rxNumeric.IsMatch(text))
			{
				_list.Add(Convert.ToDouble(text, CultureInfo.InvariantCulture));
				return;
			}
			if (text.Equals("NULL"))
			{
				_list.Add((byte)0);
				return;
			}
			if (text.Equals("DIV"))
			{
				_list.Add((byte)7);
				return;
			}
			if (text.Equals("VALUE"))
			{
				_list.Add((byte)15);
				return;
			}
			if (text.Equals("REF"))
			{
				_list.Add((byte)23);
				return;
			}
			if (text.Equals("NAME"))
			{
				_list.Add((byte)29);
				return;
			}
			if (text.Equals("NUM"))
			{
				_list.Add((byte)36);
				return;
			}
			if (text.Equals("N/A"))
			{
				_list.Add((byte)42);
				return;
			}
			if (!string.IsNullOrEmpty(text))
			{
				_list.Add(text);
				return;
			}
			_list.Add(null);
		}

		/// <summary>
		/// Nine bytes is the type byte plus an 8-byte payload. A string costs the type byte plus
		/// its length-prefixed text.
		/// </summary>
		private int GetLength(object obj)
		{
			if (obj == null || obj is bool || obj is byte || obj is double)
			{
				return 9;
			}
			if (obj is string)
			{
				return 1 + WriteText(null, obj as string);
			}
			return 5;
		}

		private int ExtraLength
		{
			get
			{
				int len = 3;
				for (int i = 0; i < _list.Count; i++)
				{
					len += GetLength(_list[i]);
				}
				return len;
			}
		}

		// literal arrays are not serialized.
		// data is appended at the end of the file below the cell streams.
		internal void ReadValues(BinaryReader br)
		{
			// get the array dimensions
			Columns = br.ReadByte() + 1;
			// Both dimensions are stored minus one, so a column byte of 2 and a row word of 0 give
			// three values in one row.
			Rows = (int)br.ReadUInt16() + 1;

			int count = Columns * Rows;
			for (int i = 0; i < count; i++)
			{
				// read the values
				if (!ReadValue(i, br))
				{
					// An unknown type byte ends the loop, leaving the remaining values unread.
					return;
				}
			}
		}

		internal bool ReadValue(int index, BinaryReader br)
		{
			object value = null;
			// Fixed-size values take eight bytes after the type byte, so booleans and error codes
			// skip seven padding bytes after their single byte.
			ArrayValuesType dataType = (ArrayValuesType)br.ReadByte();
			switch (dataType)
			{
				case ArrayValuesType.Empty:
					br.BaseStream.Position += 8;
					break;
				case ArrayValuesType.Floating:
					value = br.ReadDouble();
					break; 
				case ArrayValuesType.String:
					value = ReadText(br);
					break;
				case ArrayValuesType.Boolean:
					value = br.ReadBoolean();
					br.BaseStream.Position += 7;
					break;
				case ArrayValuesType.Error:
					value = br.ReadByte();
					br.BaseStream.Position += 7;
					break;
				default:
					// For an unrecognised type only four bytes are skipped, and returning false
					// tells ReadValues to stop.
					br.BaseStream.Position += 4;
					return false;
			}
			_list.Add(value);
			return true;
		}

		internal void WriteValues(BinaryWriter bw)
		{
			bw.Write((byte)(Columns - 1));
			bw.Write((ushort)(Rows - 1));

			int count = Columns * Rows;
			for (int i = 0; i < count; i++)
			{
				// write the values
				WriteValue(i, bw);
			}
		}

		internal void WriteValue(int index, BinaryWriter bw)
		{
			// The type bytes written here are 0 for empty, 1 for number, 2 for string, 4 for
			// boolean and 16 for error. Every non-string value fills eight payload bytes.
			object value = _list[index];
			if (value == null)
			{
				bw.Write((byte)0);
				for (int j = 0; j < 8; j++)
				{
					bw.Write((byte)0);
				}
			}
			else if (value is double)
			{
				bw.Write((byte)1); // number
				bw.Write((double)value);
			}
			else if (value is string)
			{
				bw.Write((byte)2); // string
				WriteText(bw, (string)value);
			}
			else if (value is bool)
			{
				bw.Write((byte)4); // bool
				bw.Write((bool)value);
				for (int j = 0; j < 7; j++)
				{
					bw.Write((byte)0);
				}
			}
			else if (value is byte)
			{
				bw.Write((byte)16); // error
				bw.Write((byte)value);
				for (int j = 0; j < 7; j++)
				{
					bw.Write((byte)0);
				}
			}
		}

        private string ReadText(BinaryReader br)
        {
            // The first 16-bit word is discarded, and the second gives the byte count of the
            // UTF-16 text that follows.
            short len = br.ReadInt16();
            len = br.ReadInt16(); // actual
            byte[] buf = br.ReadBytes(len);
            return Encoding.Unicode.GetString(buf, 0, len);
        }

		private int WriteText(BinaryWriter bw, string text)
		{
			int length = 0;
            bw.Write((Int16)0x201);
            byte[] buf = Encoding.Unicode.GetBytes(text);
            bw.Write((Int16)(buf.Length));
			bw.Write(buf);
			// Returns the bytes written: two header words plus the text. For "ab", four UTF-16
			// bytes give 8.
			length += 4 + buf.Length;
			return length;
		}
        #endregion
    }
}
