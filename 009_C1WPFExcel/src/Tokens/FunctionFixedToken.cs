/*
 * Function call token with a fixed argument list, serialized as the inherited token data followed
 * by a 16-bit function table index.
 */
using System;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	// parameters are static and return type can change dynamically.
	internal class FunctionFixedToken : FunctionToken
	{
		public FunctionFixedToken(C1XLBook book) : base(book)
		{
		}

		public FunctionFixedToken(C1XLBook book, string name) : base(book)
		{
            // A name that is not found leaves Index as UNKNOWN and ParamClass at its default;
            // otherwise the table entry's return class becomes the token's class.
            Index = LookupIndex(name);
            if (Index != FuncItemType.UNKNOWN)
            {
                FuncItem item = FunctionToken.GetItem(Index);
                if (!item.IsEmpty)
                {
                    ParamClass = item.ReturnClass;
                }
            }
        }
		#region ** object model
        public override int Length
		{
			get { return 3; }
		}

		public override TokenType Identifier
		{
			get { return TokenType.Func; }
		}
		#endregion

		#region ** reading/writing
		public override void Read(BinaryReader br)
		{
			base.Read(br);
			Index = (FuncItemType)br.ReadInt16(); // iftab
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			bw.Write((Int16)Index); // iftab
		}
		#endregion
	}
}
