/*
 * Holds an external name read from or written to an EXTERNNAME record: option flags, a name, and a
 * formula kept as a parsed token stack. The Formula property turns that stack back into text, and
 * Save writes it out as RPN bytes.
 */
using System.Collections.Generic;

using C1.WPF.Excel.Tokens;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Internal external name
	/// </summary>
	internal class BiffExtName
	{
		private Stack<Token> _tokens;

		public BiffExtName(C1XLBook book, BiffReader br, bool addInFunction)
		{
			Options = br.ReadInt16();
			// Four bytes are skipped here; Save writes an int zero in the same place, so the
			// record layout round-trips.
			br.ReadInt32();
			Name = br.ReadString(true);
			int len = br.ReadUInt16();
			_tokens = BiffFormula.Parse(br.ReadBytes(len), book, len);
			AddInFunction = addInFunction;
			Book = book;
		}

		public BiffExtName(C1XLBook book, string name, string formula)
		{
			_tokens = BiffFormula.ToStack(book, formula, FormulaType.DataValidation);
			AddInFunction = true;
			Name = name;
			Book = book;
		}

		public short Options { get; set; }

		public string Name { get; private set; }

		public bool AddInFunction { get; private set; }

		public C1XLBook Book { get; private set; }

		public string Formula
		{
			get
			{
				if (_tokens != null && _tokens.Count > 0)
					return BiffFormula.ToString(_tokens);
				return string.Empty;
			}
		}

		public void Save(BiffWriter bw)
		{
			bw.Open(BiffCode.EXTERNNAME);
			bw.Write(Options);
			bw.Write(0);
			bw.WriteShortString(Name);
			byte[] rpn = BiffFormula.ToArray(_tokens);
			bw.Write(rpn);
			bw.Close();
		}
	}
}
