using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents the worksheet print settings.
	/// </summary>
	///<seealso cref="P:C1.WPF.Excel.C1XLSheet.PrintSettings"/>
	///<seealso cref="P:C1.WPF.Excel.C1XLBook.PrintSettings"/>
	public class XLPrintSettings : ICloneable
	{
		#region fields

		string _header = null;
		string _footer = null;
		bool _hCenter;
		bool _vCenter;
		/// <summary>
		/// A negative margin means unset. Write emits no record for it, and the header and footer
		/// margins fall back from it.
		/// </summary>
		double _marginLeft = -1;
		double _marginRight = -1;
		double _marginTop = -1;
		double _marginBottom = -1;

		bool _printHeaders;
		bool _printGridlines;

		/// <summary>
		/// The same defaults are restored by Reset when a read SETUP record is flagged
		/// uninitialized.
		/// </summary>
		short _paperSize = 9;
		short _scalingFactor = 100;

		short _startPage = 0;
		short _pagesAcross = 0;
		short _pagesDown = 0;

		uint _options;
		short _dpiX = 600;
		short _dpiY = 600;

		double _marginHeader = -1;
		double _marginFooter = -1;
		short _copies = 1;

		/// <summary>
		/// Backing bits of the WSBOOL record. AutoScale and the outline properties live here rather
		/// than in _options.
		/// </summary>
		short _wsBool;

		XLPictureShape _leftHeaderPicture;
		XLPictureShape _centerHeaderPicture;
		XLPictureShape _rightHeaderPicture;
		XLPictureShape _leftFooterPicture;
		XLPictureShape _centerFooterPicture;
		XLPictureShape _rightFooterPicture;
		#endregion

		#region ctor

		/// <summary>
		/// Creates an instance of the XLPrintSettings object. 
		/// </summary>
		public XLPrintSettings()
		{
			MarginLeft = MarginRight = -1;
			MarginTop = MarginBottom = -1;
			MarginHeader = MarginFooter = -1;
			_options = (uint)XLPrintFlags.Portrait;
			Reset();
			_wsBool = (short)WsBoolFlags.ShowPageBreaks
				| (short)WsBoolFlags.OutlineButtonsBelow
				| (short)WsBoolFlags.OutlineButtonsRight
				| (short)WsBoolFlags.RowOutlineSymbols
				| (short)WsBoolFlags.ColumnOutlineSymbols;
		}

		/// <summary>
		/// Restores only paper size, scaling, copies, resolution and portrait. Other flags, the
		/// start page, fit counts and margins keep their values.
		/// </summary>
		private void Reset()
		{
			SetFlag(XLPrintFlags.Portrait, true);
			_scalingFactor = 100;
			_paperSize = 9;
			_copies = 1;
			_dpiX = 600;
			_dpiY = 600;
		}
		#endregion

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Clone this instance of XLPrintSettings class.
		/// </summary>
		/// <returns>A copy of this instance of T:XLPrintSettings class</returns>
		public XLPrintSettings Clone()
		{
			// Shallow copy: the header and footer picture shapes are shared with the clone.
			return (XLPrintSettings)MemberwiseClone();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets or sets the text in the header section of the worksheet.
		/// </summary>
		public string Header
		{
			get { return (_header != null) ? _header : string.Empty; }
			set { _header = value; }
		}

		/// <summary>
		/// Provides or returns the footer section of the worksheet
		/// </summary>
		public string Footer
		{
			get { return (_footer != null) ? _footer : string.Empty; }
			set { _footer = value; }
		}

		/// <summary>
		/// Determines if the printout is horizontally centered or not
		/// </summary>
		public bool CenterHorizontal
		{
			get { return _hCenter; }
			set { _hCenter = value; }
		}

		/// <summary>
		/// Determines if the printout is vertically centered or not
		/// </summary>
		public bool CenterVertical
		{
			get { return _vCenter; }
			set { _vCenter = value; }
		}

		/// <summary>
		/// Determines the left margin on the printed page
		/// </summary>
		public double MarginLeft
		{
			get { return _marginLeft; }
			set { _marginLeft = value; }
		}

		/// <summary>
		/// Determines the right margin on the printed page
		/// </summary>
		public double MarginRight
		{
			get { return _marginRight; }
			set { _marginRight = value; }
		}

		/// <summary>
		/// Determines the top margin on the printed page
		/// </summary>
		public double MarginTop
		{
			get { return _marginTop; }
			set { _marginTop = value; }
		}

		/// <summary>
		/// Determines the bottom margin on the printed page
		/// </summary>
		public double MarginBottom
		{
			get { return _marginBottom; }
			set { _marginBottom = value; }
		}

		/// <summary>
		/// Determines the margin for header on the printed page
		/// </summary>
		public double MarginHeader
		{
			get { return _marginHeader; }
			set { _marginHeader = value; }
		}

		/// <summary>
		/// Determines the margin for footer on the printed page
		/// </summary>
		public double MarginFooter
		{
			get { return _marginFooter; }
			set { _marginFooter = value; }
		}

		/// <summary>
		/// Determines if the headers are printed on each page or not
		/// </summary>
		public bool PrintHeaders
		{
			get { return _printHeaders; }
			set { _printHeaders = value; }
		}

		/// <summary>
		/// Determines if the gridlines are to be printed
		/// </summary>
		public bool PrintGridlines
		{
			get { return _printGridlines; }
			set { _printGridlines = value; }
		}

		/// <summary>
		/// Determines the paper kind to be used when printing the sheet
		/// </summary>
		/// <remarks>
		/// <para>See also:</para>
		/// <list type="number">
		/// <item>System.Drawing.Printing.PaperKind constants</item>
		/// </list>
		/// </remarks>
		public short PaperKind
		{
			get { return _paperSize; }
			set { _paperSize = value; }
		}

		/// <summary>
		/// Determines the scaling factor for the print (in percentage)
		/// </summary>
		/// <remarks>
		/// <para>Eventhough this property can hold any valid integer value, the Excel will 
		/// change it to 10 if a value that is less than 10 is provided.</para>
		/// <para>Usually, Excel sheets don't keep the ScalingFactor and StartPage (along with the 'Do not scale with paper size'
		/// and 'Use first page number'/'Auto' flags) together. Hence, setting this property, means 'Do not Scale
		/// with paper size' flag would have been cleared.</para>
		/// </remarks>
		public int ScalingFactor
		{
			// Values below 10 are reported, and therefore written, as 10.
			get { return (_scalingFactor < 10) ? 10 : _scalingFactor; }
			set
			{
				// The cast keeps only the low 16 bits. Setting a scale turns AutoScale off and
				// setting a fit page count turns it on, so whichever is set last wins.
				_scalingFactor = (short)value;
				AutoScale = false;
			}
		}

		/// <summary>
		/// Determines whether or not to do scaling with paper size when printing
		/// </summary>
		public bool AutoScale
		{
			// Stored in the WSBOOL bits, not in the SETUP options.
			get { return (_wsBool & (short)WsBoolFlags.FitPrintoutToPageCounts) != 0; }
			set
			{
				if (value)
					_wsBool |= (short)WsBoolFlags.FitPrintoutToPageCounts;
				else
					_wsBool &= (short)~WsBoolFlags.FitPrintoutToPageCounts;
			}
		}

		/// <summary>
		/// Determines whether or not the outline summaries below the related details.
		/// </summary>
		internal bool OutlinesBelow
		{
			get { return (_wsBool & (short)WsBoolFlags.OutlineButtonsBelow) != 0; }
			set
			{
				if (value)
					_wsBool |= (short)WsBoolFlags.OutlineButtonsBelow;
				else
					_wsBool &= (short)~WsBoolFlags.OutlineButtonsBelow;
			}
		}

		/// <summary>
		/// Determines whether or not the outline summary columns right of the detail column.
		/// </summary>
		internal bool OutlinesRight
		{
			get { return (_wsBool & (short)WsBoolFlags.OutlineButtonsRight) != 0; }
			set
			{
				if (value)
					_wsBool |= (short)WsBoolFlags.OutlineButtonsRight;
				else
					_wsBool &= (short)~WsBoolFlags.OutlineButtonsRight;
			}
		}

		/// <summary>
		/// Determines the page number from which the print will start
		/// </summary>
		public int StartPage
		{
			// A stored value of zero or less reads as 1.
			get { return _startPage <= 0 ? 1 : _startPage; }
			set
			{
				if (value < 1)
				{
					value = 1;
					SetFlag(XLPrintFlags.CustomStartPage, false);
				}
				else
				{
					_startPage = (short)value;
					SetFlag(XLPrintFlags.CustomStartPage, true);
				}
			}
		}

		/// <summary>
		/// Determines the number of pages to fit horizontally during printing
		/// </summary>
		public int FitPagesAcross
		{
			get { return _pagesAcross < 0 ? 0 : _pagesAcross; }
			set
			{
				// Negative counts are stored as 0, and setting either fit count turns AutoScale
				// on.
				if (value < 0)
					value = 0;
				_pagesAcross = (short)value;
				AutoScale = true;
			}
		}

		/// <summary>
		/// Determines the number of pages to fit vertically when printing
		/// </summary>
		public int FitPagesDown
		{
			get { return _pagesDown < 0 ? 0 : _pagesDown; }
			set
			{
				if (value < 0)
					value = 0;
				_pagesDown = (short)value;
				AutoScale = true;
			}
		}

		/// <summary>
		/// Determines the no. of copies to print
		/// </summary>
		public int Copies
		{
			// The setter accepts 0, but the getter, and so Write, reports at least 1.
			get { return _copies < 1 ? 1 : _copies; }
			set
			{
				if (value < 0)
					value = 0;
				_copies = (short)value;
			}
		}

		/// <summary>
		/// Determines the printing order of pages when printing multiple pages, hence affecting the header and footer position on pages
		/// </summary>
		public bool PrintPagesInRows
		{
			get { return GetFlag(XLPrintFlags.PrintPagesInRows); }
			set { SetFlag(XLPrintFlags.PrintPagesInRows, value); }
		}

		/// <summary>
		/// Determines the print orientation (false for portrait, true for landscape)
		/// </summary>
		public bool Landscape
		{
			// Landscape holds only when neither the default-orientation flag nor the portrait flag
			// is set. The setter clears the default flag so the explicit choice takes effect.
			get { return !GetFlag(XLPrintFlags.DefaultOrientation) && !GetFlag(XLPrintFlags.Portrait); }
			set
			{
				SetFlag(XLPrintFlags.Portrait, !value);
				SetFlag(XLPrintFlags.DefaultOrientation, false);
			}
		}

		/// <summary>
		/// Determines whether or not the print should be in black and white
		/// </summary>
		public bool BlackAndWhite
		{
			get { return GetFlag(XLPrintFlags.BackAndWhite); }
			set { SetFlag(XLPrintFlags.BackAndWhite, value); }
		}

		/// <summary>
		/// Determines whether or not the draft quality print will be printed
		/// </summary>
		public bool DraftQuality
		{
			get { return GetFlag(XLPrintFlags.DraftQuality); }
			set { SetFlag(XLPrintFlags.DraftQuality, value); }
		}

		/// <summary>
		/// Get or Set left cell of header area picture, this member should be instance of C1.WPF.Excel.XLPictureShape or System.Windows.Media.Imaging.WriteableBitmap.
		/// </summary>
		public object HeaderPictureLeft
		{
			// Returns the stored shape, even when a bitmap was assigned.
			get { return _leftHeaderPicture; }
			set { SetHeaderFooterPicture(value, ref _leftHeaderPicture); }
		}

		/// <summary>
		/// Get or Set center cell of header area picture, this member should be instance of C1.WPF.Excel.XLPictureShape or System.Windows.Media.Imaging.WriteableBitmap.
		/// </summary>
		public object HeaderPictureCenter
		{
			get { return _centerHeaderPicture; }
			set { SetHeaderFooterPicture(value, ref _centerHeaderPicture); }
		}

		/// <summary>
		/// Get or Set right cell of header area picture, this member should be instance of C1.WPF.Excel.XLPictureShape or System.Windows.Media.Imaging.WriteableBitmap.
		/// </summary>
		public object HeaderPictureRight
		{
			get { return _rightHeaderPicture; }
			set { SetHeaderFooterPicture(value, ref _rightHeaderPicture); }
		}

		/// <summary>
		/// Get or Set left cell of footer area picture, this member should be instance of C1.WPF.Excel.XLPictureShape or System.Windows.Media.Imaging.WriteableBitmap.
		/// </summary>
		public object FooterPictureLeft
		{
			get { return _leftFooterPicture; }
			set { SetHeaderFooterPicture(value, ref _leftFooterPicture); }
		}

		/// <summary>
		/// Get or Set center cell of footer area picture, this member should be instance of C1.WPF.Excel.XLPictureShape or System.Windows.Media.Imaging.WriteableBitmap.
		/// </summary>
		public object FooterPictureCenter
		{
			get { return _centerFooterPicture; }
			set { SetHeaderFooterPicture(value, ref _centerFooterPicture); }
		}

		/// <summary>
		/// Get or Set right cell of footer area picture, this member should be instance of C1.WPF.Excel.XLPictureShape or System.Windows.Media.Imaging.WriteableBitmap.
		/// </summary>
		public object FooterPictureRight
		{
			get { return _rightFooterPicture; }
			set { SetHeaderFooterPicture(value, ref _rightFooterPicture); }
		}

		/// <summary>
		/// Accepts null, an XLPictureShape, or a WriteableBitmap wrapped in a new shape. Anything
		/// else throws ArgumentException and leaves the field unchanged. Each change calls
		/// Correction, which only adds "&amp;G" codes, so clearing a picture leaves any existing
		/// "&amp;G" in the text.
		/// </summary>
		private void SetHeaderFooterPicture(object value, ref XLPictureShape pictureField)
		{
			if (value == null)
			{
				pictureField = null;
				Correction();
				return;
			}
			XLPictureShape pictureValue = value as XLPictureShape;
			if (pictureValue != null)
			{
				pictureField = pictureValue;
				Correction();
				return;
			}
			WriteableBitmap bitmapValue = value as WriteableBitmap;
			if (bitmapValue != null)
			{
				pictureField = new XLPictureShape(bitmapValue);
				Correction();
				return;
			}

			throw new ArgumentException("Header/FooterPicture value must be Image or XLPictureShape.");
		}
		#endregion

		#region Loading and Saving

		/// <summary>
		/// Handles one record per call, chosen by br.Code. GRIDSET and unknown codes are ignored.
		/// </summary>
		internal void Read(BiffReader br)
		{
			BiffCode code = br.Code;
			switch (code)
			{
				case BiffCode.HEADER:
					_header = br.ReadString();
					break;
				case BiffCode.FOOTER:
					_footer = br.ReadString();
					break;
				case BiffCode.HCENTER:
					_hCenter = !(br.ReadInt16() == 0);
					break;
				case BiffCode.VCENTER:
					_vCenter = !(br.ReadInt16() == 0);
					break;
				case BiffCode.LEFTMARGIN:
					_marginLeft = br.ReadDouble();
					break;
				case BiffCode.RIGHTMARGIN:
					_marginRight = br.ReadDouble();
					break;
				case BiffCode.TOPMARGIN:
					_marginTop = br.ReadDouble();
					break;
				case BiffCode.BOTTOMMARGIN:
					_marginBottom = br.ReadDouble();
					break;
				case BiffCode.PRINTHEADERS:
					_printHeaders = !(br.ReadInt16() == 0);
					break;
				case BiffCode.PRINTGRIDLINES:
					_printGridlines = !(br.ReadInt16() == 0);
					break;
				case BiffCode.WSBOOL:
					_wsBool = br.ReadInt16();
					break;
				case BiffCode.SETUP:
					// Field order must match the SETUP record written in Write.
					_paperSize = br.ReadInt16();
					_scalingFactor = br.ReadInt16();
					_startPage = br.ReadInt16();
					_pagesAcross = br.ReadInt16();
					_pagesDown = br.ReadInt16();
					_options = br.ReadUInt16();
					_dpiX = br.ReadInt16();
					_dpiY = br.ReadInt16();
					_marginHeader = br.ReadDouble();
					_marginFooter = br.ReadDouble();
					_copies = br.ReadInt16();
					// When the record is flagged uninitialized, paper size, scaling, copies and
					// resolution revert to defaults while the other read values are kept.
					if (GetFlag(XLPrintFlags.UnInitialized))
						Reset();
					break;
				case BiffCode.GRIDSET:
					break;
				default:
					break;
			}
		}

		internal void Write(BiffWriter bw)
		{
			// Runs first so that header and footer text already holds an "&G" for each picture
			// before it is written.
			Correction();

			// WSBOOL is always written. The records below are written only when non-empty, true or
			// non-negative.
			bw.Open(BiffCode.WSBOOL);
			bw.Write(_wsBool);
			bw.Close();

			if (Header != null && Header.Length > 0)
			{
				bw.Open(BiffCode.HEADER);
				bw.Write(Header);
				bw.Close();
			}
			if (Footer != null && Footer.Length > 0)
			{
				bw.Open(BiffCode.FOOTER);
				bw.Write(Footer);
				bw.Close();
			}
			if (CenterHorizontal)
			{
				bw.Open(BiffCode.HCENTER);
				bw.Write((short)1);
				bw.Close();
			}
			if (CenterVertical)
			{
				bw.Open(BiffCode.VCENTER);
				bw.Write((short)1);
				bw.Close();
			}
			if (MarginLeft >= 0)
			{
				bw.Open(BiffCode.LEFTMARGIN);
				bw.Write(MarginLeft);
				bw.Close();
			}
			if (MarginRight >= 0)
			{
				bw.Open(BiffCode.RIGHTMARGIN);
				bw.Write(MarginRight);
				bw.Close();
			}
			if (MarginTop >= 0)
			{
				bw.Open(BiffCode.TOPMARGIN);
				bw.Write(MarginTop);
				bw.Close();
			}
			if (MarginBottom >= 0)
			{
				bw.Open(BiffCode.BOTTOMMARGIN);
				bw.Write(MarginBottom);
				bw.Close();
			}
			double marginHeader = MarginHeader;
			// An unset header margin falls back to half the top margin, and to 0.5 when the top
			// margin is also unset. A top of 1.0 gives 0.5; a top of -1 gives -0.5 and then 0.5.
			if (marginHeader < 0)
				marginHeader = MarginTop / 2;
			if (marginHeader < 0)
				marginHeader = 0.5;

			double marginFooter = MarginFooter;
			if (marginFooter < 0)
				marginFooter = MarginBottom / 2;
			if (marginFooter < 0)
				marginFooter = 0.5;

			// Cleared on this instance before writing, so the written SETUP record is never
			// flagged uninitialized.
			SetFlag(XLPrintFlags.UnInitialized, false);
			bw.Open(BiffCode.SETUP);
			bw.Write(PaperKind);
			// Written through the getters, so scaling is at least 10, start page and copies are at
			// least 1, and fit counts are never negative.
			bw.Write((short)ScalingFactor);
			bw.Write((short)StartPage);
			bw.Write((short)FitPagesAcross);
			bw.Write((short)FitPagesDown);
			// Only the low 16 bits of the options are written, matching the 16-bit read.
			bw.Write((short)_options);
			bw.Write(_dpiX);
			bw.Write(_dpiY);
			bw.Write(marginHeader);
			bw.Write(marginFooter);
			bw.Write((short)Copies);
			bw.Close();
		}

		private bool GetFlag(XLPrintFlags flag)
		{
			return (_options & (uint)flag) != 0;
		}

		private void SetFlag(XLPrintFlags flag, bool value)
		{
			if (value)
				_options |= (uint)flag;
			else
				_options &= ~(uint)flag;
		}

		#endregion

		#region print picture support

		/// <summary>
		/// Counts only slots whose shape has an image.
		/// </summary>
		internal int DrawingExCount
		{
			get
			{
				int count = 0;
				if (HeaderPictureLeft is XLPictureShape && ((XLPictureShape)HeaderPictureLeft).Image != null)
					count++;
				if (HeaderPictureCenter is XLPictureShape && ((XLPictureShape)HeaderPictureCenter).Image != null)
					count++;
				if (HeaderPictureRight is XLPictureShape && ((XLPictureShape)HeaderPictureRight).Image != null)
					count++;
				if (FooterPictureLeft is XLPictureShape && ((XLPictureShape)FooterPictureLeft).Image != null)
					count++;
				if (FooterPictureCenter is XLPictureShape && ((XLPictureShape)FooterPictureCenter).Image != null)
					count++;
				if (FooterPictureRight is XLPictureShape && ((XLPictureShape)FooterPictureRight).Image != null)
					count++;
				return count;
			}
		}

		/// <summary>
		/// Routes by shape name, e.g. "LH" to the left header and "RF" to the right footer. Returns
		/// false, changing nothing, for null or any other name.
		/// </summary>
		internal bool SetPicture(XLPictureShape picture)
		{
			if (picture == null)
				return false;
			bool settingFlag = false;
			switch (picture.Name)
			{
				case "LH":
					HeaderPictureLeft = picture;
					settingFlag = true;
					break;
				case "CH":
					HeaderPictureCenter = picture;
					settingFlag = true;
					break;
				case "RH":
					HeaderPictureRight = picture;
					settingFlag = true;
					break;
				case "LF":
					FooterPictureLeft = picture;
					settingFlag = true;
					break;
				case "CF":
					FooterPictureCenter = picture;
					settingFlag = true;
					break;
				case "RF":
					FooterPictureRight = picture;
					settingFlag = true;
					break;
			}
			return settingFlag;
		}

		/// <summary>
		/// Rewrites Header and Footer through Parse and Combine even when no picture is set, so
		/// sections come out in L, C, R order and empty ones are dropped.
		/// </summary>
		internal void Correction()
		{
			// fix header
			List<string> left, center, right;
			Parse(Header, out left, out center, out right);
			Correction(_leftHeaderPicture, left);
			Correction(_centerHeaderPicture, center);
			Correction(_rightHeaderPicture, right);
			Header = Combine(left, center, right);

			// fix footer
			Parse(Footer, out left, out center, out right);
			Correction(_leftFooterPicture, left);
			Correction(_centerFooterPicture, center);
			Correction(_rightFooterPicture, right);
			Footer = Combine(left, center, right);
		}

		private static void Correction(XLPictureShape picture, List<string> list)
		{
			if (picture != null && picture.Image != null)
			{
				// Skipped when a piece is already exactly "&G", so repeated passes add no
				// duplicates.
				if (!list.Contains("&G"))
					list.Add("&G");
			}
		}

		/// <summary>
		/// Splits on '&amp;' and puts the '&amp;' back on each piece, so codes other than &amp;L,
		/// &amp;C and &amp;R stay in the current section. Text before any section code, or text
		/// with no '&amp;' at all, goes to center. "&amp;LPage &amp;P&amp;RDate" gives left {"Page
		/// ", "&amp;P"} and right {"Date"}.
		/// </summary>
		private static void Parse(string text, out List<string> left, out List<string> center, out List<string> right)
		{
			left = new List<string>();
			center = new List<string>();
			right = new List<string>();
			if (text == null || text.Length == 0)
				return;
			
			List<string> current = null;
			string[] set = text.Split('&');
			if (set.Length == 1)
			{
				center.Add(set[0]);// default
			}
			else
			{
				for (int i = 0; i < set.Length; i++)
				{
					if (set[i].Length == 0)
					{
						// "&&" is a literal ampersand: carry it into the next piece
						if (i > 0 && i + 1 < set.Length)
							set[i + 1] = '&' + set[i + 1];
						continue;
					}
					string s = ((i > 0) ? '&' + set[i] : set[i]);
					if (s.StartsWith("&L"))
					{
						s = s.Substring(2);
						current = left;
					}
					else if (s.StartsWith("&C"))
					{
						s = s.Substring(2);
						current = center;
					}
					else if (s.StartsWith("&R"))
					{
						s = s.Substring(2);
						current = right;
					}
					else if (s.Length > 0 && current == null)
					{
						current = center;// default;
					}
					if (current != null && s.Length > 0)
					{
						current.Add(s);
					}
				}
			}
		}

		/// <summary>
		/// Null or empty sections get no section code at all.
		/// </summary>
		private static string Combine(List<string> left, List<string> center, List<string> right)
		{
			StringBuilder sb = new StringBuilder();
			if (left != null && left.Count > 0)
			{
				sb.Append("&L");
				foreach (string s in left)
					sb.Append(s);
			}
			if (center != null && center.Count > 0)
			{
				sb.Append("&C");
				foreach (string s in center)
					sb.Append(s);
			}
			if (right != null && right.Count > 0)
			{
				sb.Append("&R");
				foreach (string s in right)
					sb.Append(s);
			}
			return sb.ToString();
		}
		#endregion

		#region flags

		[Flags]
		private enum XLPrintFlags
		{
			PrintPagesInRows = 0x0001,
			Portrait = 0x0002,
			/// <summary>
			/// When set on a read SETUP record, Read calls Reset. Write always clears it.
			/// </summary>
			UnInitialized = 0x0004,
			BackAndWhite = 0x0008,

			DraftQuality = 0x0010,
			PrintCellNotes = 0x0010,

			DefaultOrientation = 0x0040,
			CustomStartPage = 0x0080,
		}
		[Flags]
		private enum WsBoolFlags
		{
			// WSBOOL
			ShowPageBreaks = 0x0001,
			DialogSheet = 0x0010,
			OutlineAutoStyles = 0x0020,
			OutlineButtonsBelow = 0x0040,
			OutlineButtonsRight = 0x0080,
			/// <summary>
			/// Backs AutoScale.
			/// </summary>
			FitPrintoutToPageCounts = 0x100,
			DontSaveExternalLinks = 0x0200,
			RowOutlineSymbols = 0x0400,
			ColumnOutlineSymbols = 0x0800,
			AlternateEvaluation = 0x4000,
			AlternateFormulas = 0x8000,
		}

		#endregion

	}
}
