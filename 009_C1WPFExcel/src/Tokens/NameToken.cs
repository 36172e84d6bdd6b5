/*
 * Operand token referring to a defined name by index. It is serialized as the inherited data, an
 * unsigned 16-bit index and two zero reserved bytes, and its text is the matching named range's
 * name.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class NameToken : OperandToken
	{
		private int _index;

		public NameToken(C1XLBook book) : this(book, -1, ParamClassType.Ref)
		{
		}

		public NameToken(C1XLBook book, int index) : this(book, index, ParamClassType.Ref)
		{
		}

		public NameToken(C1XLBook book, int index, ParamClassType classType)
			: base(book)
		{
			Index = index;
			ParamClass = classType;
		}
		#region ** object model
		public int Index
		{
			get { return _index; }
			set { _index = value; }
		}
		
		public override TokenType Identifier
		{
			get { return TokenType.Name; }
		}

		public override int Length
		{
			get { return 5; }
		}
		#endregion

		#region ** reading/writing
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			Index = br.ReadUInt16(); // LblIndex
			br.BaseStream.Position += 2; // Reserved
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			bw.Write((ushort)Index); // LblIndex
			bw.Write((ushort)0); // Reserved
		}

		public override string ToString()
		{
			// Index is 1-based into Book.NamedRanges: index 1 gives the first range, while the
			// default -1, zero or anything past Count yields empty text.
			if (_index > 0 && _index <= Book.NamedRanges.Count)
			{
				return XLCellRange.GetName(Book.NamedRanges[_index - 1].Name);
			}
			return string.Empty;
		}
		#endregion
	}
}
