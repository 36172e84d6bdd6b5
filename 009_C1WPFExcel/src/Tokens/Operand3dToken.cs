/*
 * Abstract operand base whose Write emits only RealIdentifier, without calling base.Write.
 */
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	internal abstract class Operand3dToken : OperandToken
	{
		public Operand3dToken(C1XLBook book) : base(book)
		{
		}

		public override void Write(BinaryWriter bw)
		{
			bw.Write(RealIdentifier);
		}
	}
}
