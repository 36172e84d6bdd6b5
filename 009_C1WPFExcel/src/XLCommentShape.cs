using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents the default comment of an Excel cell.
	/// </summary>
	public class XLCommentShape : XLTextShape
	{
		/// <summary>
		/// Creates a new instance of the XLCommentShape class.
		/// </summary>
		/// <param name="text">Text of the shape.</param>
		/// <param name="x">X-coordinate of the upper left corner of the shape.</param>
		/// <param name="y">Y-coordinate of the upper left corner of the shape.</param>
		public XLCommentShape(string text, int x, int y)
			: this(text, x, y, -1, -1)
		{
		}

		/// <summary>
		/// Creates a new instance of the XLCommentShape class.
		/// </summary>
		/// <param name="text">Text of the shape.</param>
		/// <param name="x">X-coordinate of the upper left corner of the shape.</param>
		/// <param name="y">Y-coordinate of the upper left corner of the shape.</param>
		/// <param name="width">Width of the shape.</param>
		/// <param name="height">Height of the shape.</param>
		public XLCommentShape(string text, double x, double y, double width, double height)
		{
			// The shorter overloads pass -1 for width and height when no size is given.
			Rectangle = new Rect(x, y, width, height);
			Text = text;
			Init();
		}

		/// <summary>
		/// Creates a new instance of the XLCommentShape class.
		/// </summary>
		/// <param name="text">Text of the shape.</param>
		/// <param name="rc">Rectangle of the shape</param>
		public XLCommentShape(string text, Rect rc)
			: this(text, rc.X, rc.Y, rc.Width, rc.Height)
		{
		}

		/// <summary>
		/// Creates a new instance of the XLCommentShape class.
		/// </summary>
		/// <param name="text">Text of the shape.</param>
		public XLCommentShape(string text)
			: this(text, 0, 0, -1, -1)
		{
		}

		internal XLCommentShape(XLSheet sheet, string text)
			: base(sheet)
		{
			Text = text;
			Init();
		}

		/// <summary>
		/// Comments start hidden, with info-colour fill and text fitted to the box.
		/// </summary>
		private void Init()
		{
			ShadowColor = Color.FromArgb(0xff, 0x0, 0x0, 0x0);
			ForeColor = SystemColors.InfoColor;
			FillColor = SystemColors.InfoColor;

			TextToFit = true;
			Visible = false;
		}

		#region implementation

		/// <summary>
		/// Gets a value indicating whether shape is empty.
		/// </summary>
		public override bool IsEmpty
		{
			get { return string.IsNullOrEmpty(Text); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the shape is visible.
		/// </summary>
		public bool Visible { get; set; }

		internal override ShapeType ShapeType { get { return ShapeType.TextBox; } }

		internal override AnchorType AnchorType { get { return AnchorType.Comment; } }

		internal override bool IsClientTextbox { get { return true; } }

		#endregion implementation

		#region internal

		/// <exclude/>
		protected internal override IDictionary ParseProperties(IDictionary properties)
		{
			var unknownProperties = new Dictionary<ushort, int>();
			properties = base.ParseProperties(properties);
			foreach (ushort key in properties.Keys)
			{
				int value = (int)properties[key];
				// The top two bits of a property id are flags, so ids are compared without them.
				switch (key & 0x3fff)
				{
					case 513:
						ShadowColor = Color.FromArgb((byte)(value >> 24), (byte)((value & 0xff0000) >> 16), (byte)((value & 0xff00) >> 8), (byte)(value & 0xff));
						break;
					case 959:
						// Only 131074 means hidden, the value CreateProperties writes for an
						// invisible comment.
						Visible = value != 131074;
						break;
					// Ids 344 and 575 are read and dropped; CreateProperties always writes fixed
					// values for them.
					case 344:
						// ignore
						break;
					case 575:
						// ignore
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
			properties.Add((ushort)959, Visible ? 131072 : 131074);
			properties.Add((ushort)575, 196611);
			// Packed as ARGB. Opaque black gives 0xFF000000, a negative int; ParseProperties
			// unpacks it the same way.
			properties.Add((ushort)513, (ShadowColor.A << 24) + (ShadowColor.R << 16) + (ShadowColor.G << 8) + ShadowColor.B);
			properties.Add((ushort)344, 0);
			base.CreateProperties(properties);
		}

		#endregion internal
	}
}
