/*
 * A picture shape on a worksheet: a WriteableBitmap plus an outer Rectangle in twips, clipping,
 * brightness, contrast, a transparent colour and a view mode. The constructors size the Rectangle
 * from the image at 15 twips per pixel, or fit the image into a cell by stretching, scaling,
 * aligning and clipping. ParseProperties reads numbered drawing properties into the fields and
 * passes on any ids it does not use. CreateProperties writes the non-default fields back in the
 * same encoding, and the image is stored as a 1-based index into Workbook._images. Clip values are
 * kept as fractions of the image size, and the public clip properties convert them to twips.
 */
namespace C1.WPF.Excel
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	public class XLPictureShape : XLShape
	{
		private XLPictureViewType _view;
		private string _fileName;
		private Color _transparent;
		private float _brightness;
		private float _contrast;
		internal WriteableBitmap _img;
		/// <summary>
		/// Each clip is a fraction of the image's twip size, capped at 1 by its setter and by the
		/// parser.
		/// </summary>
		internal double _leftClip;
		internal double _topClip;
		internal double _rightClip;
		internal double _bottomClip;

		/// <summary>
		/// A width or height of -1 means "use the image's natural size"; the sheet-aware
		/// constructor resolves it.
		/// </summary>
		public XLPictureShape(WriteableBitmap img, int x, int y)
			: this(null, img, (double)x, (double)y, -1, -1)
		{
		}

		public XLPictureShape(WriteableBitmap img, int x, int y, int width, int height)
			: this(null, img, (double)x, (double)y, (double)width, (double)height)
		{
		}

		public XLPictureShape(WriteableBitmap img, Rect rc)
			: this(null, img, rc.X, rc.Y, rc.Width, rc.Height)
		{
		}

		public XLPictureShape(WriteableBitmap img)
			: this(null, img, 0, 0, -1, -1)
		{
		}

		/// <summary>
		/// Fits the image inside a cell of size cellSize, with the result relative to the cell's
		/// top-left corner. img must not be null, because its pixel size is read straight away.
		/// </summary>
		public XLPictureShape(WriteableBitmap img, Size cellSize, HorizontalAlignment align, VerticalAlignment valign, ImageScaling scale)
			: this(null, img, 0, 0, -1, -1)
		{
			var imageSize = GetImageSizeInTwips(img);
			switch (scale)
			{
				case ImageScaling.Stretch:
					imageSize = cellSize;
					break;
				case ImageScaling.Scale:
					// Uniform scaling by the smaller ratio. Example: a 1500×750 image in a
					// 3000×1000 cell gives min(2, 1.33) = 1.33, so the size becomes 2000×1000.
					var minSize = Math.Min(cellSize.Width / imageSize.Width, cellSize.Height / imageSize.Height);
					imageSize.Width = (int)(Math.Round(imageSize.Width * minSize));
					imageSize.Height = (int)(Math.Round(imageSize.Height * minSize));
					break;
			}
			var rect = new Rect(new System.Windows.Point(0, 0), imageSize);
			// Alignment offsets from the top-left corner. Top, Left, Stretch and any other value
			// leave the offset at 0. Example: a 2000-wide image centred in a 3000-wide cell gets X
			// = 500.
			switch (valign)
			{
				case VerticalAlignment.Bottom:
					rect.Y += (cellSize.Height - imageSize.Height);
					break;
				case VerticalAlignment.Center:
					rect.Y += (cellSize.Height - imageSize.Height) / 2;
					break;
			}
			switch (align)
			{
				case System.Windows.HorizontalAlignment.Right:
					rect.X += (cellSize.Width - imageSize.Width);
					break;
				case System.Windows.HorizontalAlignment.Center:
					rect.X += (cellSize.Width - imageSize.Width) / 2;
					break;
			}

			// Only Clip mode trims overflow. Example: a 1500×750 image centred in a 1000×500 cell
			// starts at (-250, -125). It gets TopClip 125 and LeftClip 250, then RightClip 250 and
			// BottomClip 125, and ends as (0, 0, 1000, 500). The clip setters rely on _img already
			// being set.
			if (scale == ImageScaling.Clip)
			{
				if (rect.Y < 0)
				{
					this.TopClip = -rect.Y;
					rect.Height += rect.Y;
					rect.Y = 0;
				}
				if (rect.X < 0)
				{
					this.LeftClip = -rect.X;
					rect.Width += rect.X;
					rect.X = 0;
				}
				if (rect.Right > cellSize.Width)
				{
					this.RightClip = rect.Right - cellSize.Width;
					rect.Width = cellSize.Width - rect.X;
				}
				if (rect.Bottom > cellSize.Height)
				{
					this.BottomClip = rect.Bottom - cellSize.Height;
					rect.Height = cellSize.Height - rect.Y;
				}
			}

			// Overwrites the natural-size Rectangle set by the chained constructor.
			this.Rectangle = rect;
		}

		/// <summary>
		/// Negative sizes are replaced by the image's twip size only when img is present. With no
		/// image, they stay as given.
		/// </summary>
		public XLPictureShape(XLSheet sheet, WriteableBitmap img, double x, double y, double width, double height)
			: this(sheet, img)
		{
			if (img != null)
			{
				if ((width < 0) || (height < 0))
				{
					Size imageSize = GetImageSizeInTwips(img);
					if (width < 0)
					{
						width = imageSize.Width;
					}
					if (height < 0)
					{
						height = imageSize.Height;
					}
				}
			}
			this.Rectangle = new Rect(x, y, width, height);
		}

		internal XLPictureShape(XLSheet sheet, WriteableBitmap img) : base(sheet)
		{
			// A colour with all ARGB components 0 means "no transparent colour", and 0.5 is the
			// neutral brightness and contrast. CreateProperties skips writing a field that still
			// holds its default.
			this._transparent = Color.FromArgb(0, 0, 0, 0);
			this._brightness = 0.5f;
			this._contrast = 0.5f;
			this._img = img;
		}

		public override bool IsEmpty
		{
			get
			{
				return (this._img == null);
			}
		}

		public WriteableBitmap Image
		{
			get
			{
				return this._img;
			}
		}

		public XLPictureViewType ViewType
		{
			get
			{
				return this._view;
			}
			set
			{
				this._view = value;
			}
		}

		public float Brightness
		{
			get
			{
				return this._brightness;
			}
			set
			{
				// Values are clamped to 0..1, so out-of-range input is accepted silently.
				this._brightness = Math.Max((float)0, Math.Min((float)1, value));
			}
		}

		public float Contrast
		{
			get
			{
				return this._contrast;
			}
			set
			{
				this._contrast = Math.Max((float)0, Math.Min((float)1, value));
			}
		}

		public float BrightnessInPercents
		{
			get
			{
				// Maps 0..1 to -100..100 with 0.5 as 0. Setting 150 gives 1.25, which the
				// Brightness setter clamps to 1.
				return ((this._brightness - 0.5f) * 200);
			}
			set
			{
				this.Brightness = (value / 200) + 0.5f;
			}
		}

		public float ContrastInPercents
		{
			get
			{
				return ((this._contrast - 0.5f) * 200);
			}
			set
			{
				this.Contrast = (value / 200) + 0.5f;
			}
		}

		public System.Windows.Media.Color Transparent
		{
			get
			{
				return this._transparent;
			}
			set
			{
				this._transparent = value;
			}
		}

		public double LeftClip
		{
			get
			{
				// The getter turns the stored fraction back into twips. Example: with an image
				// 1500 twips wide, setting 300 stores 0.2 and reading returns 300.
				return Math.Round(this._leftClip * this.ImageSize.Width);
			}
			set
			{
				this._leftClip = Math.Min(1, (value / this.ImageSize.Width));
			}
		}

		public double RightClip
		{
			get
			{
				return Math.Round(this._rightClip * this.ImageSize.Width);
			}
			set
			{
				this._rightClip = Math.Min(1, (value / this.ImageSize.Width));
			}
		}

		public double TopClip
		{
			get
			{
				return Math.Round(this._topClip * this.ImageSize.Height);
			}
			set
			{
				this._topClip = Math.Min(1, (value / this.ImageSize.Height));
			}
		}

		public double BottomClip
		{
			get
			{
				return Math.Round(this._bottomClip * this.ImageSize.Height);
			}
			set
			{
				this._bottomClip = Math.Min(1, (value / this.ImageSize.Height));
			}
		}

		public Size ImageSize
		{
			get
			{
				// With no bitmap, the shape's own Rectangle size stands in, so the clip properties
				// still have a base to work from.
				if (this._img == null)
				{
					var rc = this.Rectangle;
					return new Size(rc.Width, this.Rectangle.Height);
				}
				return GetImageSizeInTwips(this._img);
			}
		}

		public string FileName
		{
			get
			{
				// An unset name reads as an empty string, never null.
				if (this._fileName == null)
				{
					return string.Empty;
				}
				return this._fileName;
			}
			set
			{
				this._fileName = value;
			}
		}

		internal override ShapeType ShapeType
		{
			get
			{
				return ShapeType.PictureFrame;
			}
		}

		internal override AnchorType AnchorType
		{
			get
			{
				return AnchorType.Picture;
			}
		}

		internal override bool IsClientTextbox
		{
			get
			{
				return false;
			}
		}

		protected internal override IDictionary ParseProperties(IDictionary properties)
		{
			var dict = new Dictionary<ushort, int>();
			// The base class consumes its own ids first. Only what it returns is examined here.
			properties = base.ParseProperties(properties);
			foreach (ushort key in properties.Keys)
			{
				var value = (int)properties[key];
				// The top two bits of each id are masked off for matching, but unmatched ids are
				// passed on unmasked.
				switch (key & 0x3fff)
				{
					case 0x0100:
						this._topClip = (float)Math.Min((float)1, (float)(((float)value) / 65535));
						break;
					case 0x0101:
						this._bottomClip = (float)Math.Min((float)1, (float)(((float)value) / 65535));
						break;
					case 0x0102:
						this._leftClip = (float)Math.Min((float)1, (float)(((float)value) / 65535));
						break;
					case 0x0103:
						this._rightClip = (float)Math.Min((float)1, (float)(((float)value) / 65535));
						break;
					case 0x0104:
						// A 1-based index into Workbook._images; an index above Count is ignored
						// and leaves _img unchanged.
						if (value <= Workbook._images.Count)
						{
							this._img = Workbook._images[value - 1];
						}
						break;
					case 0x0107:
						// The value is unpacked as A, R, G, B from the high byte down, the reverse
						// of the packing in CreateProperties.
						this._transparent = Color.FromArgb((byte)(value >> 0x18), (byte)((value & 0xff0000) >> 0x10), (byte)((value & 0xff00) >> 8), (byte)(value & 0xff));
						break;
					case 0x0108:
						this._contrast = GetContrast(value);
						break;
					case 0x0109:
						// Fixed-point offset from neutral. Example: 16384 gives 0.5 + 0.25 = 0.75.
						this._brightness = 0.5f + (((float)value) / 65536);
						break;
					case 0x013f:
						// Only the low byte picks the mode; any value other than 4 or 6 means
						// Auto.
						value = value & 0xff;
						switch (value)
						{
							case 4:
								this._view = XLPictureViewType.GrayScale;
								break;
							case 6:
								this._view = XLPictureViewType.BlackAndWhite;
								break;
							default:
								this._view = XLPictureViewType.Auto;
								break;
						}
						break;
					default:
						// Ids not handled above are collected and returned to the caller.
						dict.Add(key, value);
						break;
				}
			}
			return dict;
		}

		protected internal override void CreateProperties(IDictionary properties)
		{
			// The image index is always written. An image missing from Workbook._images gives
			// IndexOf of -1, which is written as 0.
			properties.Add((ushort)0x0104, 1 + Workbook._images.IndexOf(this._img));
			if (this._topClip > 0)
			{
				// Clips are scaled by 65535, the inverse of the division in ParseProperties.
				properties.Add((ushort)0x0100, (int)Math.Round(this._topClip * 65535));
			}
			if (this._bottomClip > 0)
			{
				properties.Add((ushort)0x0101, (int)Math.Round(this._bottomClip * 65535));
			}
			if (this._leftClip > 0)
			{
				properties.Add((ushort)0x0102, (int)Math.Round(this._leftClip * 65535));
			}
			if (this._rightClip > 0)
			{
				properties.Add((ushort)0x0103, (int)Math.Round(this._rightClip * 65535));
			}
			if (this._transparent != Color.FromArgb(0, 0, 0, 0))
			{
				properties.Add((ushort)0x0107, (this._transparent.A << 24) + (this._transparent.R << 16) + (this._transparent.G << 8) + this._transparent.B);
			}
			if (this._contrast != 0.5f)
			{
				properties.Add((ushort)0x0108, GetContrast(this._contrast));
			}
			if (this._brightness != 0.5f)
			{
				// The inverse of parsing. Example: 0.75 is written as 16384.
				properties.Add((ushort)0x0109, (int)Math.Round((double)((this._brightness - 0.5f) * 0x10000), 0));
			}
			if (this._view != XLPictureViewType.Auto)
			{
				// The view mode is written only when it is not Auto, with 4 or 6 in the low byte
				// to match what the parser reads.
				var viewFlags = 0x60000;
				if (this._view == XLPictureViewType.GrayScale)
				{
					viewFlags |= 4;
				}
				else if (this._view == XLPictureViewType.BlackAndWhite)
				{
					viewFlags |= 6;
				}
				properties.Add((ushort)0x013f, viewFlags);
			}
			// The base class adds its properties after this shape's.
			base.CreateProperties(properties);
		}

		internal static Size GetImageSizeInTwips(WriteableBitmap img)
		{
			var horizontalResolution = 96f;
			var verticalResolution = 96f;
			// Assumes 96 dpi and 1440 twips per inch, so each pixel is 15 twips. Example: 100 px
			// gives 1500 twips.
			var width = (int)Math.Round((img.PixelWidth * 0x5a0) / ((double)horizontalResolution));
			var height = (int)Math.Round((img.PixelHeight * 0x5a0) / ((double)verticalResolution));
			return new Size(width, height);
		}

		/// <summary>
		/// Converts a 16.16 fixed-point factor to the 0..1 scale. 0x7fffffff maps to 1, 65536
		/// (factor 1) maps to 0.5, 131072 (factor 2) maps to 1 - 1/4 = 0.75, and 32768 (factor 0.5)
		/// maps to 0.25.
		/// </summary>
		internal static float GetContrast(int value)
		{
			if (value == 0x7fffffff)
			{
				return 1f;
			}
			var contrast = ((float)value) / 65536;
			if (contrast == 1)
			{
				contrast = 0.5f;
			}
			else if (contrast > 1)
			{
				contrast = 1 - (1 / (contrast * 2));
			}
			else if (contrast < 1)
			{
				contrast = contrast / 2;
			}
			return contrast;
		}

		/// <summary>
		/// The inverse of the integer overload. After clamping, 1 gives 0x7fffffff, 0.75 gives 1/(2
		/// - 1.5) = 2, which becomes 131072, and 0.25 gives 0.5, which becomes 32768.
		/// </summary>
		internal static int GetContrast(float value)
		{
			var contrast = (double)Math.Max(0f, Math.Min(value, 1f));
			if (contrast == 1)
			{
				return 0x7fffffff;
			}
			if (contrast == 0.5)
			{
				contrast = 1;
			}
			else if (contrast > 0.5)
			{
				contrast = 1 / (2 - (contrast * 2));
			}
			else if (contrast < 0.5)
			{
				contrast *= 2;
			}
			return (int)Math.Round(contrast * 65536);
		}
	}

}
