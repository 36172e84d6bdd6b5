using System;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.WPF;
using C1.WPF.Excel;

namespace C1.WPF.Excel
{
	/// <summary>Specifies the script applied to the font.</summary>
	public enum XLFontScript : byte
	{
		/// <summary>No script.</summary>
		None = 0,
		/// <summary>Superscript.</summary>
		Superscript,
		/// <summary>Subscript.</summary>
		Subscript,
	}
	/// <summary>
	/// Specifies attributes of the font.
	/// </summary>
	[Flags]
	public enum XLFontFlags : byte
	{
		/// <summary>Bold.</summary>
		Bold = 1,
		/// <summary>Italic.</summary>
		Italic = 2,
		/// <summary>Strikeout.</summary>
		Strikeout = 4,
	}
	/// <summary>
	/// Describes a font.
	/// </summary>
	public class XLFont
	{
		#region ** fields
		string _name;
		float _size;
		Color _clr;
		XLFontScript _fs;
		XLUnderlineStyle _us;
		XLFontFlags _ff;
		#endregion

		#region ** ctor
		/// <summary>
		/// Initializes a new object (an object that is required by the Microsoft Excel) to represent a font.
		/// </summary>
		/// <param name="fontName">Name of the font.</param>
		/// <param name="fontSize">The font size.</param>
		public XLFont(string fontName, float fontSize)
			: this(fontName, fontSize, false, false, false, XLFontScript.None, XLUnderlineStyle.None, Color.FromArgb(255, 0, 0, 0))
		{}
		/// <summary>
		/// Initializes a new object (an object that is required by the Microsoft Excel) to represent a font wiith specified color.
		/// </summary>
		/// <param name="fontName">Name of the font.</param>
		/// <param name="fontSize">The font size.</param>
		/// <param name="color">Color to use to display the text.</param>
		public XLFont(string fontName, float fontSize, Color color)
			: this(fontName, fontSize, false, false, false, XLFontScript.None, XLUnderlineStyle.None, color)
		{}
		/// <summary>
		/// Initializes a new object (an object that is required by the Microsoft Excel) to represent a font wiith specified style.
		/// </summary>
		/// <param name="fontName">Name of the font.</param>
		/// <param name="fontSize">The font size.</param>
		/// <param name="bold">Bold text style.</param>
		/// <param name="italic">Italic text style.</param>
		public XLFont(string fontName, float fontSize, bool bold, bool italic)
			: this(fontName, fontSize, bold, italic, false, XLFontScript.None, XLUnderlineStyle.None, Color.FromArgb(255, 0, 0, 0))
		{}
		/// <summary>
		/// Initializes a new object (an object that is required by the Microsoft Excel) to represent a font wiith specified style and color.
		/// </summary>
		/// <param name="fontName">Name of the font.</param>
		/// <param name="fontSize">The font size.</param>
		/// <param name="bold">Bold text style.</param>
		/// <param name="italic">Italic text style.</param>
		/// <param name="color">Color to use to display the text.</param>
		public XLFont(string fontName, float fontSize, bool bold, bool italic, Color color)
			: this(fontName, fontSize, bold, italic, false, XLFontScript.None, XLUnderlineStyle.None, color)
		{}
		/// <summary>
		/// Initializes a new object (an object that is required by the Microsoft Excel) to represent a hardwrapped font object.
		/// </summary>
		/// <param name="fontName">The name of the font.</param>
		/// <param name="fontSize">The font size.</param>
		/// <param name="bold">Bold text style.</param>
		/// <param name="italic">Italic text style.</param>
		/// <param name="strikeout">Strikeout text style.</param>
		/// <param name="fs">Script style.</param>
		/// <param name="us">Underline style.</param>
		/// <param name="color">Color to use to display the text.</param>
		public XLFont(string fontName, float fontSize, bool bold, bool italic, bool strikeout, XLFontScript fs, XLUnderlineStyle us, Color color)
		{
			_name = fontName;
			_size = fontSize;
			if (bold)
				_ff |= XLFontFlags.Bold;
			if (italic)
				_ff |= XLFontFlags.Italic;
			if (strikeout)
				_ff |= XLFontFlags.Strikeout;

			_fs = fs;
			_us = us;
			_clr = color;
		}

		/// <summary>
		/// Reads a FONT record in the same field order that Save writes it. The third 16-bit field
		/// is read and discarded.
		/// </summary>
		internal XLFont(BiffReader br)
		{
			short fht = br.ReadInt16();
			short grbit = br.ReadInt16();
			br.ReadInt16();
			short bls = br.ReadInt16();
			_fs = (XLFontScript)br.ReadInt16();
			byte uls = br.ReadByte();
			br.ReadByte();
			br.ReadByte();
			br.ReadByte();
			string fnt = br.ReadString(true);
			if ((grbit & 1) != 0)
				_ff |= XLFontFlags.Bold;
			if ((grbit & 2) != 0)
				_ff |= XLFontFlags.Italic;
			// Bit 0x04 gives a single underline. A nonzero underline byte read below overrides it.
			if ((grbit & 4) != 0)
				_us = XLUnderlineStyle.Single;
			if ((grbit & 8) != 0)
				_ff |= XLFontFlags.Strikeout;
			// Bold comes from either the flag bit or the weight, so weight 700 or more alone makes
			// the font bold.
			if (bls >= 700)
				_ff |= XLFontFlags.Bold;
			if (uls != 0)
			{
				// Unlisted nonzero values, including 1, map to Single.
				switch (uls)
				{
					case 2:
					case 3: _us = XLUnderlineStyle.Double; break;
					case 4:
					case 0x21: _us = XLUnderlineStyle.SingleAccounting; break;
					case 8:
					case 0x22: _us = XLUnderlineStyle.DoubleAccounting; break;
					default: _us = XLUnderlineStyle.Single; break;
				}
			}
			// Height is stored in twentieths of a point, so 220 gives 11. Zero or negative heights
			// are clamped to 0.1.
			_size = Math.Max(0.1f, fht / 20.0f);
			_name = fnt;
		}
		#endregion

		#region ** auxiliary functionality
		/// <summary>
		/// Gets the name of the font.
		/// </summary>
		public string FontName { get { return _name; } }
		/// <summary>
		/// Gets the font size.
		/// </summary>
		public float FontSize { get { return _size; } }
		/// <summary>
		/// Gets a value indicating whether the font is bold.
		/// </summary>
		public bool Bold { get { return ((_ff & XLFontFlags.Bold) != 0); } }
		/// <summary>
		/// Gets a value indicating whether the font is italic.
		/// </summary>
		public bool Italic { get { return ((_ff & XLFontFlags.Italic) != 0); } }
		/// <summary>
		/// Gets a value indicating whether the font is struck out.
		/// </summary>
		public bool Strikeout { get { return ((_ff & XLFontFlags.Strikeout) != 0); } }
		/// <summary>
		/// Gets the underline style.
		/// </summary>
		public XLUnderlineStyle Underline { get { return _us; } }
		/// <summary>
		/// Gets the script style.
		/// </summary>
		public XLFontScript Script { get { return _fs; } }
		/// <summary>
		/// Gets the color of the text.
		/// </summary>
		public Color Color { get { return _clr; } }
		/// <summary>
		/// Gets the font size in points.
		/// </summary>
		public float SizeInPoints { get { return _size; } }

		/// <summary>
		/// Gets a hash code for the <see cref="XLFont"/> object.
		/// </summary>
		/// <returns>Hash code for the <see cref="XLFont"/> object.</returns>
		public override int GetHashCode()
		{
			// The shifts place underline at bit 8 and script at bit 16, above the three flag bits.
			// A null name hashes like an empty one.
			return (FontName ?? string.Empty).GetHashCode() ^ FontSize.GetHashCode() ^ (int)_ff ^ ((int)_us << 8) ^ ((int)_fs << 16) ^ Color.GetHashCode();
		}
		/// <summary>
		/// Determines whether the specified <see cref="XLFont"/> is equivalent 
		/// to this <see cref="XLFont"/>.
		/// </summary>
		/// <param name="obj"><see cref="XLFont"/> to check for equivalence to this
		/// <see cref="XLFont"/>.</param>
		/// <returns>A boolean indication of equivalence.</returns>
		public override bool Equals(object obj)
		{
			if (!(obj is XLFont)) return false;
			// Every property compared here feeds GetHashCode, so equal fonts hash equally. Bold,
			// Italic and Strikeout all derive from _ff.
			if (!this.FontName.Equals(((XLFont)obj).FontName)) return false;
			if (this.FontSize != ((XLFont)obj).FontSize) return false;
			if (this.Bold != ((XLFont)obj).Bold) return false;
			if (this.Italic != ((XLFont)obj).Italic) return false;
			if (this.Strikeout != ((XLFont)obj).Strikeout) return false;
			if (this.Underline != ((XLFont)obj).Underline) return false;
			if (this.Script != ((XLFont)obj).Script) return false;
			if (this.Color != ((XLFont)obj).Color) return false;
			return true;
		}
		#endregion

		#region ** implementation
		internal void Save(BiffWriter bw)
		{
			// The cast truncates: 11pt gives 220, and 10.57pt gives 211.
			short dyHeight = (short)(_size * 20.0);
			int grbit = 0;
			if (this.Bold)
				grbit |= 0x0001;
			if (this.Italic)
				grbit |= 0x0002;
			if (this.Underline != XLUnderlineStyle.None)
				grbit |= 0x0004;
			if (this.Strikeout)
				grbit |= 0x0008;
			short flags = (short)grbit;
			// The color is written as a palette index, not as an RGB value.
			short paletteIndex = XLStyle.IndexFromColor(_clr);
			// 700 and 400 keep the weight consistent with the bold flag. The reader treats 700 or
			// more as bold.
			short boldStyle = (short)(this.Bold ? 700 : 400);
			short subsuper = (short)this.Script;
			// FONT record underline: 0x01 single, 0x02 double, 0x21 single accounting, 0x22 double accounting
			byte underline = (byte)(_us == XLUnderlineStyle.Double ? 0x02 : _us == XLUnderlineStyle.SingleAccounting ? 0x21 : _us == XLUnderlineStyle.DoubleAccounting ? 0x22 : (int)_us);
			byte nFamily = 0;
			byte nCharSet = 0;

			bw.Open(BiffCode.FONT);
			bw.Write(dyHeight);
			bw.Write(flags);
			bw.Write(paletteIndex);
			bw.Write(boldStyle);
			bw.Write(subsuper);
			bw.Write(underline);
			bw.Write(nFamily);
			bw.Write(nCharSet);
			bw.Write((byte)0); // Reserved, must be zeros.
			bw.WriteShortString(_name);
			bw.Close();
		}

		/// <summary>
		/// A shallow copy is enough because every field is a value type or a string.
		/// </summary>
		internal XLFont Clone()
		{
			return (XLFont)this.MemberwiseClone();
		}

		/// <summary>
		/// Returns a copy that differs only in color and leaves this font unchanged.
		/// </summary>
		internal XLFont Clone(Color clr)
		{
			XLFont result = this.Clone();
			result._clr = clr;
			return result;
		}
	}
	#endregion
}
