/*
 * Function call token that also carries its argument count; it serializes the inherited data, then
 * the count as one byte, then a 16-bit function table index, and reads them back in the same
 * order.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	// parameters are variable (setting argument count instead of parameter class) and return type can change dynamically.
	internal class FunctionVariableToken : FunctionToken
	{
		private int _numArguments;

		public FunctionVariableToken(C1XLBook book)
            : base(book)
        {
        }

        public FunctionVariableToken(C1XLBook book, string name, int args)
            : base(book)
		{
			_numArguments = args;
            Index = LookupIndex(name);
            if (Index != FuncItemType.UNKNOWN)
			{
				FuncItem item = FunctionToken.GetItem(Index);
				// ParamClass is taken from the entry's first parameter class, and left unchanged
				// when the name is unknown, the entry is empty or it lists no parameter classes.
				if (!item.IsEmpty && item.ParamClasses != null && item.ParamClasses.Length > 0)
				{
					ParamClass = item.ParamClasses[0];
				}
			}
        }
		#region ** object model
        public override int Length
		{
			get { return 4; }
        }

        public override int NumArguments
        {
            get { return _numArguments; }
        }

		public override TokenType Identifier
		{
			get { return TokenType.FuncVar; }
		}
		#endregion

		#region ** reading/writing
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			_numArguments = br.ReadByte(); // cparams
			Index = (FuncItemType)br.ReadInt16(); // iftab
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			// The byte cast keeps only the low eight bits of the count.
			bw.Write((byte)_numArguments); // cparams
			bw.Write((Int16)Index); // iftab
		}
		#endregion
	}
}
