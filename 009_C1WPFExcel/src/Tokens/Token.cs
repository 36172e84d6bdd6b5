/*
 * Base type for the formula tokens of a binary token stream. Each token holds a type, a parameter
 * class that shares the id byte with the type, a list of child tokens and the workbook it belongs
 * to. Create reads an id byte, splits it into class and type, builds the matching empty subclass,
 * steps back one byte and lets that subclass's Read consume the id and then its payload. Write
 * mirrors this by emitting the packed id byte before any payload. Length, NumTokens and the
 * correction hooks let callers size, count and adjust tokens, and ToText renders raw operator
 * bytes as symbols.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.xlformulamacro%28v=office.14%29.aspx
	/// http://msdn.microsoft.com/en-us/library/office/cc313195(v=office.12).aspx
	/// http://msdn.microsoft.com/en-us/library/office/cc313154(v=office.12).aspx
	/// http://msdn.microsoft.com/en-us/library/bb418926%28v=office.12%29.aspx
	/// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.xlformulamacro%28v=office.14%29.aspx
	/// </summary>
	internal abstract class Token
	{
		#region Private Fields
		/// <summary>
		/// The workbook this token belongs to. Clone replaces it, so a copied token refers to the
		/// target book.
		/// </summary>
		private C1XLBook _book;
		/// <summary>
		/// The parameter class, which is packed into the top three bits of the id byte. It stays
		/// None until Create or a caller sets it.
		/// </summary>
		private ParamClassType _paramClass;
		/// <summary>
		/// Sub-tokens of this token. Each instance creates its own empty list, but a Clone copy
		/// shares the list by reference.
		/// </summary>
		private List<Token> _children;
		#endregion

		#region Object Model
		/// <summary>
		/// The token type without class bits. RealIdentifier keeps only its low five bits when
		/// writing, and Create folds the class variants back into one type value.
		/// </summary>
		public abstract TokenType Identifier { get; }

		/// <summary>
		/// Starts with no parameter class and an empty child list. The book can change afterwards
		/// only on the copy that Clone returns.
		/// </summary>
		public Token(C1XLBook book)
		{
			_paramClass = ParamClassType.None;
			_children = new List<Token>();
			_book = book;
		}

		/// <summary>
		/// Serialized size in bytes. The base counts just the id byte, and tokens with a payload
		/// return 1 plus the payload size, such as 9 for a number token's double.
		/// </summary>
		public virtual int Length
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// False here; the constant, binary-operator and control token bases override it to return
		/// true.
		/// </summary>
		public virtual bool IsBaseToken
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy, so changes made through it alter this token's
		/// children, and NumTokens walks the same list.
		/// </summary>
		public List<Token> Children
		{
			get
			{
				return _children;
			}
		}

		/// <summary>
		/// Counts every descendant but not the token itself: each child adds one for itself plus
		/// its own NumTokens. For example, children A (with two leaf children) and B (a leaf) give
		/// (2+1)+(0+1) = 4.
		/// </summary>
		public int NumTokens
		{
			get
			{
				int result = 0;
				foreach (var child in this.Children)
				{
					result += child.NumTokens;
					result++;
				}
				return result;
			}
		}

		/// <summary>
		/// A new value changes the class bits that RealIdentifier packs into the id byte that Write
		/// emits.
		/// </summary>
		public ParamClassType ParamClass
		{
			get
			{
				return _paramClass;
			}
			set
			{
				if (_paramClass != value)
				{
					_paramClass = value;
				}
			}
		}

		public C1XLBook Book
		{
			get
			{
				return _book;
			}
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Puts the class in bits 5 to 7 and the low five bits of Identifier in bits 0 to 4; the
		/// shift binds tighter than &amp; and |. For example, class 2 with identifier 0x25 gives
		/// 0x40 | 0x05 = 0x45, which Create decodes back to class 2 and type 0x25.
		/// </summary>
		internal byte RealIdentifier
		{
			get
			{
				return (byte)((byte)this.ParamClass << 5 | (byte)this.Identifier & 0x1F);
			}
		}

		/// <summary>
		/// Biff8 for every token, whatever the book.
		/// </summary>
		internal FileFormat BiffVersion
		{
			get
			{
				return FileFormat.Biff8;
			}
		}

		/// <summary>
		/// Consumes and discards the id byte. Create rewinds one byte before calling Read so that
		/// this call lands on the id, and subclasses call base.Read first and then read their
		/// payload.
		/// </summary>
		public virtual void Read(BinaryReader br)
		{
			br.ReadByte();
		}

		/// <summary>
		/// Writes the packed id byte. Subclasses call base.Write first so their payload follows it,
		/// in the order Read expects.
		/// </summary>
		public virtual void Write(BinaryWriter bw)
		{
			bw.Write(RealIdentifier);
		}
		#endregion

		#region Object Conversions
		/// <summary>
		/// Makes a shallow copy with MemberwiseClone: value fields are copied, but the Children
		/// list and other referenced objects stay shared with the original, and only the book is
		/// swapped.
		/// </summary>
		public Token Clone(C1XLBook book)
		{
			Token result = this.MemberwiseClone() as Token;
			result._book = book;
			return result;
		}

        /// <summary>
        /// Reads one token from the stream, which must be seekable because it is rewound after the
        /// id byte. On success the reader is left just past the token's payload. For an unhandled
        /// type it returns null and leaves the stream just after the id byte.
        /// </summary>
        public static Token Create(BinaryReader br, C1XLBook book)
        {
            Token result = null;
            // The id byte is read here only to choose the type; the token's own Read reads it
            // again after the rewind.
            byte id = br.ReadByte();
            // The top three bits hold the parameter class, a value from 0 to 7.
            ParamClassType pc = (ParamClassType)((byte)(id >> 5));
            // The class variants of a type differ only in bits 5 and 6, and forcing bit 5 on when
            // bit 6 is set folds them together. For example, 0x25, 0x45 and 0x65 all become type
            // 0x25 after the six-bit mask, while 0x05 stays 0x05 with class 0.
            uint nId = ((id & 0x40) != 0) ? id | 0x20u : id;
            TokenType type = (TokenType)((byte)(nId & 0x3Fu));
            // Maps each decoded type to a new, empty token of the matching class; the payload is
            // read after the switch, not here.
            switch (type)
            {
                case TokenType.No:
                    result = new NoneToken(book);
                    break;
                case TokenType.Exp:
                    result = new ExpressionToken(book);
                    break;
                case TokenType.Tbl:
                    {
                        // Reads ahead up to 40 bytes and then restores the position, so the stream
                        // is back just after the id byte before the shared rewind below.
                        long pos = br.BaseStream.Position;
                        byte[] x = new byte[40];
                        br.Read(x, 0, x.Length);
                        br.BaseStream.Position = pos;
                        result = new TableToken(book);
                    }
                    break;
                case TokenType.Add:
                    result = new AdditionToken(book);
                    break;
                case TokenType.Sub:
                    result = new SubtractionToken(book);
                    break;
                case TokenType.Mul:
                    result = new MultiplicationToken(book);
                    break;
                case TokenType.Div:
                    result = new DivisionToken(book);
                    break;
                case TokenType.Power:
                    result = new ExponentiationToken(book);
                    break;
                case TokenType.Concat:
                    result = new ConcatenationToken(book);
                    break;
                case TokenType.LT:
                    result = new LessToken(book);
                    break;
                case TokenType.LE:
                    result = new LessEqualToken(book);
                    break;
                case TokenType.EQ:
                    result = new EqualToken(book);
                    break;
                case TokenType.GE:
                    result = new GreaterEqualToken(book);
                    break;
                case TokenType.GT:
                    result = new GreaterToken(book);
                    break;
                case TokenType.NE:
                    result = new NotEqualToken(book);
                    break;
                case TokenType.Isect:
                    result = new IntersectionToken(book);
                    break;
                case TokenType.Union:
                    result = new UnionToken(book);
                    break;
                case TokenType.Range:
                    result = new RangeToken(book);
                    break;
                case TokenType.Uplus:
                    result = new UnaryPlusToken(book);
                    break;
                case TokenType.Uminus:
                    result = new UnaryMinusToken(book);
                    break;
                case TokenType.Percent:
                    result = new PercentToken(book);
                    break;
                case TokenType.Paren:
                    result = new ParenthesesToken(book);
                    break;
                case TokenType.MissArg:
                    result = new MissingArgumentToken(book);
                    break;
                case TokenType.Str:
                    result = new StringToken(book);
                    break;
                case TokenType.NatFmla:
                    result = new NatFormulaToken(book);
                    break;
                case TokenType.Attr:
                    result = new AttributeToken(book);
                    break;
                case TokenType.Sheet:
                    result = new SheetToken(book);
                    break;
                case TokenType.EndSheet:
                    result = new EndSheetToken(book);
                    break;
                case TokenType.Err:
                    result = new ErrorToken(book);
                    break;
                case TokenType.Bool:
                    result = new BooleanToken(book);
                    break;
                case TokenType.Int:
                    result = new IntergerToken(book);
                    break;
                case TokenType.Num:
                    result = new NumberToken(book);
                    break;
                case TokenType.Array:
                    result = new ArrayToken(book);
                    break;
                case TokenType.Func:
                    result = new FunctionFixedToken(book);
                    break;
                case TokenType.FuncVar:
                    result = new FunctionVariableToken(book);
                    break;
                case TokenType.Name:
                    result = new NameToken(book);
                    break;
                case TokenType.Ref:
                    result = new ReferenceToken(book);
                    break;
                case TokenType.Area:
                    result = new AreaToken(book);
                    break;
                case TokenType.MemArea:
                    result = new MemoryAreaToken(book);
                    break;
                case TokenType.MemErr:
                    result = new MemoryErrorToken(book);
                    break;
                case TokenType.MemFunc:
                    result = new MemoryFunctionToken(book);
                    break;
                case TokenType.RefErr:
                    result = new ReferenceErrorToken(book);
                    break;
                case TokenType.AreaErr:
                    result = new AreaErrorToken(book);
                    break;
                case TokenType.RefN:
                    result = new ReferenceNToken(book);
                    break;
                case TokenType.AreaN:
                    result = new AreaNToken(book);
                    break;
                case TokenType.MemAreaN:
                    result = new MemoryAreaNToken(book);
                    break;
                case TokenType.NameX:
                    result = new ExternalNameToken(book);
                    break;
                case TokenType.Ref3d:
                    result = new Reference3DToken(book);
                    break;
                case TokenType.Area3d:
                    result = new Area3DToken(book);
                    break;
                case TokenType.RefErr3d:
                    result = new ReferenceError3DToken(book);
                    break;
                case TokenType.AreaErr3d:
                    result = new AreaError3DToken(book);
                    break;
                default:
                    break;
            }
            // Only a token that was created goes on to be rewound, classed and read.
            if (result != null)
            {
                // Steps back over the id byte so that the token's Read, through Token.Read,
                // consumes it before the payload.
                br.BaseStream.Position = br.BaseStream.Position - 1;
                // Set before Read because Token.Read discards the id byte without recovering the
                // class from it.
                result.ParamClass = pc;
                result.Read(br);
            }
            return result;
        }
		#endregion

		#region Virtual part of the life
		/// <summary>
		/// Empty in the base class, so a token that does not override this stays unchanged when a
		/// sheet shift by delta is passed to it.
		/// </summary>
		internal virtual void SheetCorrect(XLSheet sheet, int delta)
		{

		}

		/// <summary>
		/// The same no-op default applies to a row shift by delta at the given row.
		/// </summary>
		internal virtual void RowCorrect(XLSheet sheet, int row, int delta)
		{

		}

		/// <summary>
		/// The same no-op default applies to a column shift by delta at the given column.
		/// </summary>
		internal virtual void ColumnCorrect(XLSheet sheet, int col, int delta)
		{

		}
		#endregion

	    #region Internal functions
        /// <summary>
        /// Turns a raw token byte stream into a string of operator symbols. It reads one byte for
        /// each byte of stream length, so it expects to start at position zero. Each whole byte is
        /// cast to TokenType without stripping class bits as Create does, so only bytes exactly
        /// equal to a listed type take part.
        /// </summary>
        private static string ToText(BinaryReader br)
        {
            String result = String.Empty;
            for (int i = 0; i < br.BaseStream.Length; i++)
            {
                byte b = br.ReadByte();
                TokenType type = (TokenType)b;
                switch (type)
                {
                    #region Not supported functionality
                    // These types add nothing to the text. Nor do bytes that match no case,
                    // including Power and Concat, which appear in neither group.
                    case TokenType.No:
                    case TokenType.Exp:
                    case TokenType.Tbl:
                    case TokenType.Isect:
                    case TokenType.Union:
                    case TokenType.Range:
                    case TokenType.Uplus:
                    case TokenType.Uminus:
                    case TokenType.Percent:
                    case TokenType.Paren:
                    case TokenType.MissArg:
                    case TokenType.Str:
                    case TokenType.NatFmla:
                    case TokenType.Attr:
                    case TokenType.Sheet:
                    case TokenType.EndSheet:
                    case TokenType.Err:
                    case TokenType.Bool:
                    case TokenType.Int:
                    case TokenType.Num:
                    case TokenType.Array:
                    case TokenType.Func:
                    case TokenType.FuncVar:
                    case TokenType.Name:
                    case TokenType.Ref:
                    case TokenType.Area:
                    case TokenType.MemArea:
                    case TokenType.MemErr:
                    case TokenType.MemNoMem:
                    case TokenType.MemFunc:
                    case TokenType.RefErr:
                    case TokenType.AreaErr:
                    case TokenType.RefN:
                    case TokenType.AreaN:
                    case TokenType.MemAreaN:
                    case TokenType.MemNoMemN:
                    case TokenType.NameX:
                    case TokenType.Ref3d:
                    case TokenType.Area3d:
                    case TokenType.RefErr3d:
                    case TokenType.AreaErr3d:
                        break;
                    #endregion Not supported functioanlity
                    #region Supported functionality
                    // Arithmetical
                    case TokenType.Add:
                        // Symbols are appended with no operands or spacing, so the bytes for Add,
                        // Mul and Sub in turn yield "+*-".
                        result += "+";
                        break;
                    case TokenType.Sub:
                        result += "-";
                        break;
                    case TokenType.Mul:
                        result += "*";
                        break;
                    case TokenType.Div:
                        result += "/";
                        break;
                    // Comparison
                    case TokenType.LT:
                        result += "<";
                        break;
                    case TokenType.LE:
                        result += "<=";
                        break;
                    case TokenType.EQ:
                        result += "=";
                        break;
                    case TokenType.GE:
                        result += ">=";
                        break;
                    case TokenType.GT:
                        result += ">";
                        break;
                    case TokenType.NE:
                        result += "!=";
                        break;
                    #endregion Supported functionality
                }
            }
            
            // Empty when the stream is empty or no byte matched an operator case.
            return result;
        }
	    #endregion Internal functions
	}
}
