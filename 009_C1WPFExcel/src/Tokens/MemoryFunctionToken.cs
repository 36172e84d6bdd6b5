/*
 * Operand token carrying only a 16-bit expression length, zero by default; it prints as empty text
 * and uses the Value parameter class.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class MemoryFunctionToken : OperandToken
	{
		private int _lengthRef;

		public MemoryFunctionToken(C1XLBook book) : this(book, 0)
		{
		}

		public MemoryFunctionToken(C1XLBook book, int length) : base(book)
		{
			ParamClass = ParamClassType.Value;
			_lengthRef = length;
		}
		#region ** object model
		public int ExpressionLength
		{
			get { return _lengthRef; }
			set { _lengthRef = value; }
		}

		public override int Length
		{
			get { return 3; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.MemFunc; }
		}
		#endregion

		#region ** reading/writing private methods
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			_lengthRef = br.ReadInt16();
		}

		public override void Write(BinaryWriter bw)
		{
			// Writes the identifier directly rather than through base.Write, followed by the
			// length as a 16-bit value.
			bw.Write(RealIdentifier);
			bw.Write((Int16)_lengthRef);
		}

		public override string ToString()
		{
			return string.Empty;
		}
		#endregion
	}
}
