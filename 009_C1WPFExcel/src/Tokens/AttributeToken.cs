/*
 * Models a formula attribute token whose option flags decide its shape: a flag byte and a 16-bit
 * value, plus a table of Value+1 16-bit offsets when Optimized is set. The same flags control how
 * many operands the token takes, how it prints and how it turns operand text into formula text,
 * and each of these tests the flags in a fixed order. A spaces variant packs a type into the low
 * byte of Value and a count into the high byte.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
namespace C1.WPF.Excel.Tokens
{
	internal class AttributeToken : ControlToken
	{
		private TokenAttributes _options;
		private int _value;
		private List<Token> _cases;
		private List<int> _offsets;
		public AttributeToken(C1XLBook book) : base(book)
		{
		}
		public AttributeToken(C1XLBook book, TokenAttributes opts, int value) : base(book)
		{
            this.Options = opts;
            this.Value = value;
		}
        public AttributeToken(C1XLBook book, SpacesType spacesType, int count) : base(book)
        {
            this.Options = TokenAttributes.Space;
            // The low byte holds the spaces type and the next byte holds the count, so a type of 1
            // with a count of 3 gives 0x0301. The 0xffff mask drops any count bits above 255.
            this.Value = ((byte) spacesType | count << 8) & 0xffff;
        }

		public TokenAttributes Options
		{
			get
			{
				return _options;
			}
			set
			{
				_options = value;
			}
		}

		public int Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		/// <summary>
		/// Returns null unless Optimized is set. Otherwise it creates the list on first use, so
		/// Read can add to it and Write can emit every entry.
		/// </summary>
		public List<int> Offsets
		{
			get
			{
				if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
				{
					if (_offsets == null)
					{
						_offsets = new List<int>();
					}
					return _offsets;
				}
				return null;
			}
		}

		/// <summary>
		/// Uses the same gate as Offsets: it is null without Optimized and otherwise a lazily
		/// created list.
		/// </summary>
		public List<Token> Cases
		{
			get
			{
				if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
				{
					if (_cases == null)
					{
						_cases = new List<Token>();
					}
					return _cases;
				}
				return null;
			}
		}

        /// <summary>
        /// Applies only when Options equals Space exactly, not when Space is one of several flags;
        /// in any other case it reads 0 and ignores writes. The setter keeps the low byte and puts
        /// the count above it.
        /// </summary>
        internal int Spaces
        {
            get
            {
                if (Options == TokenAttributes.Space)
                    return Value >> 8;
                return 0;
            }
            set
            {
                if (Options == TokenAttributes.Space)
                    Value = (value << 8) | (Value & 0xff);
            }
        }

        /// <summary>
        /// Unlike Spaces, this is not gated by Options. The setter replaces the low byte and keeps
        /// bits 8 to 15.
        /// </summary>
        internal SpacesType SpacesType
        {
            get
            {
                return (SpacesType)(Value & 0xff);
            }
            set
            {
                Value = (byte)value | (Value & 0xff00);
            }
        }

		/// <summary>
		/// With Optimized set, this adds two bytes per offset and assumes Offsets holds Value+1
		/// entries, as Read leaves it. For a Value of 2 that is 4 + 6 = 10.
		/// </summary>
		public override int Length
		{
			get
			{
				if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
				{
					return 4 + 2 * (Value + 1);
				}
				return 4;
			}
		}
		public override TokenType Identifier
		{
			get
			{
				return TokenType.Attr;
			}
		}

		public override void Read(BinaryReader br)
		{
			base.Read(br);
			Options = (TokenAttributes)br.ReadByte();
			// Value is read as a signed number. The offset loop runs Value+1 times, so a Value of
			// 2 reads three offsets.
			Value = br.ReadInt16();
			if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
			{
				for (int i = 0; i <= Value; i++)
				{
					Offsets.Add(br.ReadUInt16());
				}
			}
		}

		public override void Write(BinaryWriter bw)
		{
			base.Write(bw);
			bw.Write((byte)Options);
			bw.Write((short)Value);
			// Writes Offsets.Count entries, so Length matches the written bytes only while the
			// count equals Value+1.
			if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
			{
				for (int i = 0; i < Offsets.Count; i++)
				{
					bw.Write((ushort)Offsets[i]);
				}
			}
		}

		/// <summary>
		/// The flags are tested in this order and the first match wins, so with VolatileOptimized
		/// set the result is 0 even if ConditionalIf is also set.
		/// </summary>
		public override int OperandCount
		{
			get
			{
				if ((_options & TokenAttributes.VolatileOptimized) == TokenAttributes.VolatileOptimized)
				{
					return 0;
				}
				if ((_options & TokenAttributes.ConditionalIf) == TokenAttributes.ConditionalIf)
				{
					return 1;
				}
				if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
				{
					return 0;
				}
				if ((_options & TokenAttributes.ConditionalGoto) == TokenAttributes.ConditionalGoto)
				{
					return 1;
				}
				if ((_options & TokenAttributes.Sum) == TokenAttributes.Sum)
				{
					return 1;
				}
				if ((_options & TokenAttributes.Assignment) == TokenAttributes.Assignment)
				{
					return 0;
				}
				if ((_options & TokenAttributes.Space) == TokenAttributes.Space)
				{
					return 0;
				}
				return base.OperandCount;
			}
		}

		/// <summary>
		/// Unlike OperandCount, every set flag adds its text, so with both ConditionalIf and Sum
		/// set the result is "IFSUM".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if ((_options & TokenAttributes.VolatileOptimized) == TokenAttributes.VolatileOptimized)
			{
				sb.Append(string.Empty);
			}
			if ((_options & TokenAttributes.ConditionalIf) == TokenAttributes.ConditionalIf)
			{
				sb.Append("IF");
			}
			if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
			{
				sb.Append("CHOOSE");
			}
			if ((_options & TokenAttributes.ConditionalGoto) == TokenAttributes.ConditionalGoto)
			{
				sb.Append(string.Empty);
			}
			if ((_options & TokenAttributes.Sum) == TokenAttributes.Sum)
			{
				sb.Append("SUM");
			}
			if ((_options & TokenAttributes.Assignment) == TokenAttributes.Assignment)
			{
				sb.Append("ATTR(baxcel)");
			}
			if ((_options & TokenAttributes.Space) == TokenAttributes.Space)
			{
				sb.Append(" ");
			}
			return sb.ToString();
		}

		public override string ToFormula(string[] operands)
		{
			if ((_options & TokenAttributes.VolatileOptimized) == TokenAttributes.VolatileOptimized)
			{
				return string.Empty;
			}
			// A lone operand starting with SPECIAL is rewritten with every GOTO removed, so
			// "SPECIAL(x,GOTOy)" becomes "IF(x,y)".
			if ((_options & TokenAttributes.ConditionalIf) == TokenAttributes.ConditionalIf && operands.Length == 1 && operands[0].StartsWith("SPECIAL"))
			{
				return operands[0].Replace("SPECIAL", "IF").Replace("GOTO", string.Empty);
			}
			if ((_options & TokenAttributes.Optimized) == TokenAttributes.Optimized)
			{
				return string.Empty;
			}
			if ((_options & TokenAttributes.ConditionalGoto) == TokenAttributes.ConditionalGoto && operands.Length == 1)
			{
				return string.Format("GOTO{0}", operands[0]);
			}
			if ((_options & TokenAttributes.Sum) == TokenAttributes.Sum)
			{
				return base.ToFormula(operands);
			}
			// Puts one space before each operand, whatever count Value holds; no operands yields
			// an empty string.
			if ((_options & TokenAttributes.Space) == TokenAttributes.Space)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < operands.Length; i++)
				{
					sb.Append(" ");
					sb.Append(operands[i]);
				}
				return sb.ToString();
			}
			return base.ToFormula(operands);
		}
	}
}
