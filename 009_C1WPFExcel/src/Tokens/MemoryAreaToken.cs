/*
 * Operand token holding a reserved 32-bit value and a 16-bit expression length; it prints as empty
 * text and defaults to the Value parameter class.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class MemoryAreaToken : OperandToken
	{
		private int _reserved;
		private int _lengthRef;

		public MemoryAreaToken(C1XLBook book) : base(book)
		{
			ParamClass = ParamClassType.Value;
		}
		#region ** object model
		public int ExpressionLength
		{
			get { return _lengthRef; }
			set { _lengthRef = value; }
		}

		public override int Length
		{
			get { return 7; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.MemArea; }
		}
		#endregion

		#region ** reading/writing private methods
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			_reserved = br.ReadInt32();
			_lengthRef = br.ReadInt16();
		}

		public override void Write(BinaryWriter bw)
		{
			// Writes the identifier directly instead of calling base.Write, then echoes the
			// reserved value exactly as it was read, so a read and write round trip keeps it.
			bw.Write(RealIdentifier);
			bw.Write(_reserved);
			bw.Write((Int16)_lengthRef);
		}

		public override string ToString()
		{
			return string.Empty;
		}
		#endregion
	}
}
