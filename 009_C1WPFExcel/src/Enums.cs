using System;

namespace C1.WPF.Excel
{
   /// <summary>
   /// Vertical text alignment types.
   /// </summary>
   public enum XLVertTextAlign : short
   {
      /// <summary>
      /// Top alignment.
      /// </summary>
      Top = 1,
      /// <summary>
      /// Center 
      /// </summary>
      Center = 2,
      /// <summary>
      /// Right
      /// </summary>
      Right = 3,
      /// <summary>
      /// Justify
      /// </summary>
      Justify = 4,
   }

   /// <summary>
   /// Absolute or relative reference.
   /// </summary>
   public enum XLReferenceType : byte
   {
      /// <summary>
      /// Absolute reference (&quot;$B$5&quot; for example, in A1 notation).
      /// </summary>
      Absolute = 0,
      /// <summary>
      /// Relative reference (&quot;R[-3]C[2]&quot; for example, in R1C1 notation).
      /// </summary>
      Relative = 1,
   }

   /// <summary>
   /// Range reference types.
   /// </summary>
   public enum XLRangeType : byte
   {
      /// <summary>
      /// Default range.
      /// </summary>
      Default = 0,
      /// <summary>
      /// Indirect range.
      /// </summary>
      Indirect = 1,
      /// <summary>
      /// Offset range.
      /// </summary>
      Offset = 2,
   }

   /// <summary>
   /// Horizontal cell alignment.
   /// </summary>
   public enum XLAlignHorzEnum : int
   {
      /// <summary>
      /// Undefined alignment.
      /// </summary>
      Undefined = -1,
      /// <summary>
      /// General alignment.
      /// </summary>
      General = 0,
      /// <summary>
      /// Left alignment.
      /// </summary>
      Left = 1,
      /// <summary>
      /// Center alignment.
      /// </summary>
      Center = 2,
      /// <summary>
      /// Right alignment.
      /// </summary>
      Right = 3,
      /// <summary>
      /// Fill alignment.
      /// </summary>
      Fill = 4,
      /// <summary>
      /// Justify alignment.
      /// </summary>
      Justify = 5,
      /// <summary>
      /// Center across selection.
      /// </summary>
      Selection = 6,
   }

   /// <summary>
   /// Vertical cell alignment.
   /// </summary>
   public enum XLAlignVertEnum : int
   {
      /// <summary>
      /// Undefined alignment.
      /// </summary>
      Undefined = -1,
      /// <summary>
      /// Top alignment.
      /// </summary>
      Top = 0,
      /// <summary>
      /// Center alignment.
      /// </summary>
      Center = 1,
      /// <summary>
      /// Bottom alignment.
      /// </summary>
      Bottom = 2,
      /// <summary>
      /// Justify alignment.
      /// </summary>
      Justify = 3,
   }

   /// <summary>
   /// Horizontal text alignment types.
   /// </summary>
   public enum XLHorizTextAlign : short
   {
      /// <summary>
      /// Left-aligned.
      /// </summary>
      LeftAligned = 1,

      /// <summary>
      /// Centered.
      /// </summary>
      Centered = 2,

      /// <summary>
      /// Right-aligned.
      /// </summary>
      RightAligned = 3,

      /// <summary>
      /// Justified.
      /// </summary>
      Justified = 4,
   }

   /// <summary>
   /// Text Orientation
   /// </summary>
   public enum XLTextOrientation : short
   {
      /// <summary>
      /// None
      /// </summary>
      None = 0,
      /// <summary>
      /// The text is displayed in a vertical line.
      /// </summary>
      TopToBottom = 1,
      /// <summary>
      /// Rotate the text by 90 degree clockwise.
      /// </summary>
      ToRight = 2,
      /// <summary>
      /// Rotate the text by 90 degree counterclockwise.
      /// </summary>
      ToLeft = 3,
   }


   /// <summary>
   /// Reference style
   /// </summary>
   public enum XLReferenceMode : short
   {
      /// <summary>
      /// R1C1 style
      /// </summary>
      R1C1 = 0,
      /// <summary>
      /// A1 style
      /// </summary>
      A1 = 1,
   }


   /// <summary>
   /// Stream type
   /// </summary>
   internal enum StreamType : int
   {
      /// <summary>
      /// The Globals Substream
      /// </summary>
      GLOBALS = 0x0005,
      /// <summary>
      /// The VBA Module Substream
      /// </summary>
      VBMODULE = 0x0006,
      /// <summary>
      /// The Sheet Substream
      /// </summary>
      SHEET = 0x0010,
      /// <summary>
      /// The Chart Substream
      /// </summary>
      CHART = 0x0020,
      /// <summary>
      /// The Macro Sheet Substream
      /// </summary>
      MACRO = 0x0040,
      /// <summary>
      /// The Workspace File Substream
      /// </summary>
      WORKSPACE = 0x0100,
   }

   /// <summary>
   /// Specifies the picture view type
   /// </summary>
   public enum XLPictureViewType : int
   {
      /// <summary>
      /// Auto
      /// </summary>
      Auto = 0x00000000,
      /// <summary>
      /// Grayscale
      /// </summary>
      GrayScale = 0x00000001,
      /// <summary>
      /// Black and White
      /// </summary>
      BlackAndWhite = 0x00000002,
   }

   /// <summary>
   /// Line styles.
   /// </summary>
   public enum XLLineStyleEnum : byte
   {
      /// <summary>
      /// None
      /// </summary>
      None = 0x0,
      /// <summary>
      /// Thin
      /// </summary>
      Thin = 0x1,
      /// <summary>
      /// Medium
      /// </summary>
      Medium = 0x2,
      /// <summary>
      /// Dashed
      /// </summary>
      Dashed = 0x3,
      /// <summary>
      /// Dotted
      /// </summary>
      Dotted = 0x4,
      /// <summary>
      /// Thick
      /// </summary>
      Thick = 0x5,
      /// <summary>
      /// Double
      /// </summary>
      Double = 0x6,
      /// <summary>
      /// Hair
      /// </summary>
      Hair = 0x7,
      /// <summary>
      /// Medium Dashed
      /// </summary>
      MediumDashed = 0x8,
      /// <summary>
      /// Name of line style for cell borders is <i>Dash Dot</i>. 
      /// Type in the interface is <c>LongDashDot</c>. 
      /// Type in the Stack is <c>xlDashDot</c>. 
      /// </summary>
      ThinDashDotted = 0x9,
      /// <summary>
      /// Name of line style for cell borders is <i>Dash Dot Dot</i>. 
      /// Type in the interface is <c>LongDashDotDot</c>. 
      /// Type in the Stack is <c>xlDashDotDot</c>. 
      /// </summary>
      MediumDashDotted = 0xA,
      /// <summary>
      /// ThinDashDotDotted
      /// </summary>
      ThinDashDotDotted = 0xB,
      /// <summary>
      /// MediumDashDotDotted
      /// </summary>
      MediumDashDotDotted = 0xC,
      /// <summary>
      /// Name of line style for cell borders is <i>Slanted Dash</i>. 
      /// Type in the interface is <c>MediumDashDot</c>. 
      /// Type in the Stack is <c>xlSlantDashDot</c>.  
      /// </summary>
      SlantedMediumDashDotted = 0xD,
   }

   /// <summary>
   /// Diagonal line flags.
   /// </summary>
   [Flags]
   public enum XLDiagonalFlags : byte
   {
      /// <summary>
      /// None
      /// </summary>
      None = 0x0,
      /// <summary>
      /// Forward: The cell border has a style assigned to the down diagonal line.
      /// </summary>
      Forward = 0x1,
      /// <summary>
      /// Backward: The cell border has a style assigned to the upward diagonal line.
      /// </summary>
      Backward = 0x2,
   }

   /// <summary>
   /// Font flags.
   /// </summary>
   [Flags]
   internal enum XLFontFlags : byte
   {
      /// <summary>
      /// Bold
      /// </summary>
      Bold = 0x01,
      /// <summary>
      /// Italic
      /// </summary>
      Italic = 0x02,
      /// <summary>
      /// Strikeout
      /// </summary>
      Strikeout = 0x04,
   }

   /// <summary>
   /// Underline style.
   /// </summary>
   public enum XLUnderlineStyle : byte
   {
      /// <summary>
      /// No underline.
      /// </summary>
      None = 0,
      /// <summary>
      /// Single underline.
      /// </summary>
      Single = 1,
      /// <summary>
      /// Double underline.
      /// </summary>
      Double = 3,
      /// <summary>
      /// Single-accounting underline.
      /// </summary>
      SingleAccounting = 4,
      /// <summary>
      /// Double-accounting underline.
      /// </summary>
      DoubleAccounting = 8,
   }

   /// <summary>
   /// Font script type.
   /// </summary>
   public enum XLFontScript : byte
   {
      /// <summary>
      /// No subscript or superscript.
      /// </summary>
      None = 0,
      /// <summary>
      /// Superscript
      /// </summary>
      Superscript = 1,
      /// <summary>
      /// Subscript
      /// </summary>
      Subscript = 2,
   }

   /// <summary>
   /// Dashed line style for shape line.
   /// </summary>
   public enum XLShapeDashedLineStyleEnum
   {
      Solid = 0,
      Dash = 1,
      Dot = 2,
      DashDot = 3,
      DashDotDot = 4,
      SquareDot = 5,
      ShortDash = 6,
      LongDash = 7,
      ShortDashDot = 8,
      LongDashDot = 9,
      LongDashDotDot = 10,
   };

   /// <summary>
   /// Line Style for shape line.
   /// </summary>
   public enum XLShapeLineStyleEnum
   {
      Simple = 0,
      Double = 1,
      ThickThin = 2,
      ThinThick = 3,
      Triple = 4,
   };

   /// <summary>
   /// Pattern styles.
   /// </summary>
   public enum XLPatternEnum : short
   {
      None = 0,
      Solid = 1,
      Gray50 = 2,
      Gray75 = 3,
      Gray25 = 4,
      HorizontalStripe = 5,
      VerticalStripe = 6,
      ReverseDiagonalStripe = 7,
      DiagonalStripe = 8,
      DiagonalCrosshatch = 9,
      ThickDiagonalCrosshatch = 10,
      ThinHorizontalStripe = 11,
      ThinVerticalStripe = 12,
      ThinReverseDiagonalStripe = 13,
      ThinDiagonalStripe = 14,
      ThinHorizontalCrosshatch = 15,
      ThinDiagonalCrosshatch = 16,
      Gray12 = 17,
      Gray06 = 18
   }
}
