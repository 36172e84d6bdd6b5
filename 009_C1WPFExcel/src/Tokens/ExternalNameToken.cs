/*
 * Refers to an external defined name through an external sheet index and a 1-based index into the
 * book's external name list. Sheets expands the external sheet entry into the inclusive range of
 * book sheets it covers. ToString returns the name text, or an empty string when the index is out
 * of range. After the base part, the body holds two 16-bit indexes and two reserved bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class ExternalNameToken : Operand3dToken
	{
		public ExternalNameToken(C1XLBook book) : base(book)
		{
			ParamClass = ParamClassType.Ref;
			SheetIndex = -1; // isheet
			NameIndex = -1; // iname
        }

		public ExternalNameToken(C1XLBook book, int isheet, int iname) : this(book)
		{
			SheetIndex = isheet;
			// Callers pass a 0-based name index, so 0 is stored as 1 and ToString later reads
			// _extNames[0].
			NameIndex = iname + 1; // value is 1 based.
		}
		#region ** object model
		public int SheetIndex // external sheet used to lookup file name and sheet name (lastSheet and firstSheet)
		{
			get;
			set;
		}

		public int NameIndex // external defined name
		{
			get;
			set;
		}

		public XLSheet[] Sheets
		{
			get
			{
				List<XLSheet> sheets = new List<XLSheet>();
				// The unset value -1, or an index past the list, yields an empty array. Otherwise
				// FirstIndex 1 and LastIndex 3 give three sheets.
				if (SheetIndex >= 0 && SheetIndex < Book._extSheets.Count)
				{
					// get the first/last sheet based on the extern counter
					BiffExtSheet biffSheet = Book._extSheets[SheetIndex];
					for (int iref = biffSheet.FirstIndex; iref <= biffSheet.LastIndex; iref++)
					{
						sheets.Add(Book.Sheets[iref]);
					}
				}
				return sheets.ToArray();
			}
		}

		public override int Length
		{
			get { return 7; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.NameX; }
		}
		#endregion

		#region ** reading/writing private methods
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			SheetIndex = br.ReadUInt16();
			NameIndex = br.ReadUInt16();
			br.BaseStream.Position += 2; // Reserved
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			bw.Write((ushort)SheetIndex);
			bw.Write((ushort)NameIndex);
			bw.Write((ushort)0);
		}

		public override string ToString()
		{
			if (NameIndex > 0 && NameIndex <= Book._extNames.Count)
			{
				return Book._extNames[NameIndex - 1].Name;
			}
			return string.Empty;
		}
		#endregion
	}
}
