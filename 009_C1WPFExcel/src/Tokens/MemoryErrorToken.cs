/*
 * Error operand token that prints as ERR# and stores a 16-bit length after four reserved bytes.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal class MemoryErrorToken : OperandToken
	{
		private int _length;

		public MemoryErrorToken(C1XLBook book) : base(book)
		{
			// -1 marks a length that was never read; written unchanged, it becomes the 16-bit
			// value -1.
			_length = -1;
		}
		#region ** object model
		public override int Length
		{
			get { return 7; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.MemErr; }
		}
		#endregion

		#region ** reading/writiong private methods
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			br.BaseStream.Position += 4; // reserved
			_length = br.ReadInt16();
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			// Zero goes into the four reserved bytes that Read skipped, so their original contents
			// are not kept.
			bw.Write((int)0);
			bw.Write((Int16)_length);
		}

		public override string ToString()
		{
			return "ERR#";
		}
        #endregion
    }
}
