using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using C1.WPF.Excel.Tokens;
using System.Diagnostics;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents a text object embedded in a worksheet.
	/// </summary>
	public abstract class XLTextShape : XLShape
	{
		// format run encoded in biff has size of 8
		private const int FORMAT_RUN_ENCODED_SIZE = 8;

		/// <summary>
		/// Holds RTF once loaded through TxoLoad.
		/// </summary>
		string _text;
		// unknown data
		int _unknownPreFormulaInt = 0;
		Stack<Token> _tokens;
		byte? _unknownPostFormulaByte;

		internal XLTextShape()
			: base()
		{
			Init();
		}
		internal XLTextShape(XLSheet sheet)
			: base(sheet)
		{
			Init();
		}

		private void Init()
		{
			Bidirectional = 2;
			TextScale = 1;
			Locked = true;
			HorizAlign = XLHorizTextAlign.LeftAligned;
			VertAlign = XLVertTextAlign.Top;
		}

		internal override XLShape Clone(XLSheet sheet)
		{
			XLTextShape shape = (XLTextShape)base.Clone(sheet);

			// Tokens and the unknown values around them are copied only when the target sheet has
			// a book to clone tokens against.
			if (_tokens != null
				&& _tokens.Count > 0
				&& sheet != null
				&& sheet.Book != null)
			{
				shape._unknownPreFormulaInt = _unknownPreFormulaInt;

				shape._tokens = new Stack<Token>();
				Token[] tokens = _tokens.ToArray();
				Array.Reverse(tokens); // ToArray lists the top first; push the bottom first
				foreach (var token in tokens)
				{
					shape._tokens.Push(token.Clone(sheet.Book));
				}
				shape._unknownPostFormulaByte = _unknownPostFormulaByte;
			}
			return shape;
		}

		/// <summary>
		/// Gets or sets rich text of text object.
		/// </summary>
		public string Text
		{
			get { return _text == null ? string.Empty : _text; }
			set { _text = value; }
		}

		/// <summary>
		/// Gets or sets text orientation.
		/// </summary>
		public XLTextOrientation Orientation { get; set; }

		/// <summary>
		/// Gets or sets horizontal alignment of text.
		/// </summary>
		public XLHorizTextAlign HorizAlign { get; set; }

		/// <summary>
		/// Gets or sets vertical alignment of text.
		/// </summary>
		public XLVertTextAlign VertAlign { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether text is locked.
		/// </summary>
		public bool Locked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether text is wrapped.
		/// </summary>
		public bool Wrapped { get; set; }

		/// <summary>
		/// Gets or sets scale percent.
		/// </summary>
		public float TextScale { get; set; }

		/// <summary>
		/// Gets or sets text id.
		/// </summary>
		public int TextId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating bidirectional.
		/// 2 - LEFT-TO-RIGHT.
		/// </summary>
		public int Bidirectional { get; set; }

		public bool TextToFit { get; set; }

		/// <summary>
		/// Gets or sets left margin of text object.
		/// </summary>
		public int LeftMargin { get; set; }

		/// <summary>
		/// Gets or sets right margin of text object.
		/// </summary>
		public int RightMargin { get; set; }

		/// <summary>
		/// Gets or sets top margin of text object.
		/// </summary>
		public int TopMargin { get; set; }

		/// <summary>
		/// Gets or sets bottom margin of text object.
		/// </summary>
		public int BottomMargin { get; set; }

		/// <exclude/>
		protected internal override IDictionary ParseProperties(IDictionary properties)
		{
			var unknownProperties = new Dictionary<ushort, int>();
			properties = base.ParseProperties(properties);
			foreach (ushort key in properties.Keys)
			{
				int value = (int)properties[key];
				// The top two flag bits of the id are ignored.
				switch (key & 0x3fff)
				{
					case 128:
						TextId = value;
						break;
					case 130:
						TopMargin = value;
						break;
					case 132:
						BottomMargin = value;
						break;
					case 129:
						LeftMargin = value;
						break;
					case 131:
						RightMargin = value;
						break;
					case 133:
						Wrapped = value != 0;
						break;
					case 134:
						// 16.16 fixed point: 65536 is 1.0 and 32768 is 0.5.
						TextScale = (float)value / 65536; // uses a 16.16 fixed point number
						break;
					case 139:
						Bidirectional = value;
						break;
					case 191:
						// Only the exact value 524296 means fit; CreateProperties writes 524288
						// for off.
						TextToFit = value == 524296;
						break;
					default:
						unknownProperties.Add(key, value);
						break;
				}
			}
			return unknownProperties;
		}

		/// <exclude/>
		protected internal override void CreateProperties(IDictionary properties)
		{
			properties.Add((ushort)191, TextToFit ? 524296 : 524288);

			// Zero or negative values are left out and read back as the defaults.
			if (TextId > 0)
				properties.Add((ushort)128, TextId);
			if (TopMargin > 0)
				properties.Add((ushort)130, TopMargin);
			if (BottomMargin > 0)
				properties.Add((ushort)132, BottomMargin);
			if (LeftMargin > 0)
				properties.Add((ushort)129, LeftMargin);
			if (RightMargin > 0)
				properties.Add((ushort)131, RightMargin);
			if (Wrapped)
				properties.Add((ushort)133, 1);
			if (TextScale != 1)
				properties.Add((ushort)134, (int) (TextScale*65536));
			if (Bidirectional > 0)
				properties.Add((ushort)139, Bidirectional);

			base.CreateProperties(properties);
		}

		#region internal

		internal void TxoLoad(BiffReader br)
		{
			ushort alignFlag = br.ReadUInt16();
			// Bits 1-3 give horizontal alignment, bits 4-6 vertical, bit 9 locked. 0x0212 gives 1,
			// 1 and locked.
			HorizAlign = (XLHorizTextAlign)((alignFlag & 0xE) >> 1);
			VertAlign = (XLVertTextAlign)((alignFlag & 0x70) >> 4);
			Locked = (alignFlag & 0x200) != 0;
			Orientation = (XLTextOrientation)br.ReadUInt16();
			br.ReadUInt16();
			br.ReadUInt16();
			br.ReadUInt16();
			// Text length is in characters, run length in bytes.
			int cTextLength = br.ReadUInt16();
			int cbRuns = br.ReadUInt16();
			br.ReadInt32();
			// text
			string text = cTextLength > 0 ? br.ReadString(cTextLength) : string.Empty;
			// format runs
			XLRichText rt = new XLRichText(Workbook);
			if (cbRuns > 0)
			{
				// Each run takes 8 bytes, so 24 bytes hold 3 runs; any other length throws
				// FormatException.
				if (cbRuns % FORMAT_RUN_ENCODED_SIZE != 0)
					throw new FormatException("Bad format run data length " + cbRuns + ")");

				int runCount = cbRuns / FORMAT_RUN_ENCODED_SIZE;
				for (int i = 0; i < runCount; i++)
				{
					int idx = br.ReadUInt16();
					int font = br.ReadUInt16();
					br.ReadInt32();
					// add to rich text
					rt.Runs.Add(idx, font);
				}
			}
			// Runs must be added before the text is assigned; the shape stores the result as RTF.
			rt.Text = text;
			// set rich text manually
			_text = rt.Rtf;
		}

		private byte[] GetFormulaBuffer()
		{
			// Only valid once formula tokens have been loaded.
			Debug.Assert(_tokens != null);
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				BiffFormula.Write(writer, _tokens);
				stream.Flush();
				return stream.ToArray();
			}
		}

		private static void WriteFormatData(BiffWriter bw, XLRichText rt)
		{
			// Every run is written as 8 bytes, then a terminating run at the text's end with font
			// 0.
			int lastRunStart = rt.Text.Length; // the terminating run starts at the text's end
			foreach (var ich in rt.Runs.Keys)
			{
				bw.Write((short)ich);
				bw.Write((short)rt.Runs[ich]);
				bw.Write(0); // reserved
				// ignore rest
			}
			bw.Write((short)lastRunStart);
			bw.Write((short)0);
			bw.Write(0);
		}

		#endregion internal
	}
}
