/*
 * Models a cell's note: position, author, visibility flag, an object id and an XLCommentShape text
 * box, with the owning sheet kept on the text box rather than on the comment. It is built from
 * row, column, author and text, or read from a BIFF NOTE record by BiffReader, and Save writes the
 * same fields back in the same order. Clone copies the fields and clones the text box onto a
 * target sheet.
 */
using System;

namespace C1.WPF.Excel
{
  /// <summary>
  /// Represents a comment attached to a cell.
  /// </summary>
  public class XLComment : ICloneable
  {
    //--------------------------------------------------------------------------
    #region ** fields
    bool _show;
    string _author;
    XLCommentShape _textBox;
    internal int _row;
    internal int _col;

    #endregion

    //--------------------------------------------------------------------------
    #region ** ctor

    public XLComment(int row, int col, string author, string text)
      : this(null, row, col, author, text)
    {
    }

    internal XLComment(XLSheet sheet, int row, int col, string author, string text)
    {
      // The text box must exist before Sheet is assigned, because the Sheet setter writes into the
      // text box.
      _textBox = new XLCommentShape(sheet, text);
      Sheet = sheet;
      Author = author;
      RowIndex = row;
      ColumnIndex = col;
    }

    /// <summary>
    /// No text box is created here, so IsEmpty reports true until TextBox is assigned.
    /// </summary>
    internal XLComment(BiffReader br)
    {
      RowIndex = br.ReadUInt16();
      ColumnIndex = br.ReadUInt16();
      int grbit = br.ReadUInt16();
      // Only bit 0 of the option flags is used; for example 0x3 gives true and 0x2 gives false.
      IsShow = (grbit & 0x1) == 0 ? false : true;
      ObjectId = br.ReadUInt16();
      Author = br.ReadString();
    }

    #endregion

    //--------------------------------------------------------------------------
    #region ** object model

    #region ** ICloneable

    object ICloneable.Clone()
    {
      return Clone();
    }

    #endregion

    public XLComment Clone()
    {
      return Clone(null);
    }

    internal XLComment Clone(XLSheet sheet)
    {
      // MemberwiseClone copies the row, column, author, flag and ObjectId; the text box is cloned
      // separately so the copy does not share the original shape.
      var comment = (XLComment)MemberwiseClone();
      comment._textBox = (XLCommentShape)_textBox.Clone(sheet);
      comment.Sheet = sheet;
      return comment;
    }

    #endregion

    //--------------------------------------------------------------------------
    #region ** internal stuff

    internal bool IsEmpty
    {
      // An index of -1 marks the comment as having no position.
      get { return _textBox == null || RowIndex == -1 || ColumnIndex == -1; }
    }

    #endregion

    #region ** properties

    public bool IsShow
    {
      get { return _show; }
      set { _show = value; }
    }

    /// <summary>
    /// Gets or sets row index of the <see cref="XLComment" />.
    /// </summary>
    public int RowIndex
    {
      get { return _row; }
      set { _row = value; }
    }

    /// <summary>
    /// Gets or sets column index of the <see cref="XLComment" />.
    /// </summary>
    public int ColumnIndex
    {
      get { return _col; }
      set { _col = value; }
    }

    /// <summary>
    /// Gets the author of the <see cref="XLComment" />.
    /// </summary>
    public string Author
    {
      get { return _author; }
      internal set { _author = value; }
    }

    public XLSheet Sheet
    {
      get { return _textBox.Sheet; }
      internal set { _textBox._sheet = value; }
    }

    public XLCell Cell
    {
      get { return Sheet.GetCell(RowIndex, ColumnIndex); }
    }

    public XLCommentShape TextBox
    {
      get { return _textBox; }
      internal set { _textBox = value; }
    }

    internal int ObjectId
    {
      get;
      set;
    }

    #endregion

    #region ** implementation

    internal void Save(BiffWriter bw)
    {
      int grbit = IsShow ? 0x1 : 0x0;

      bw.Open(BiffCode.NOTE);
      // The casts keep only the low 16 bits, so a row of -1 is written as 65535.
      bw.Write((ushort)RowIndex);
      bw.Write((ushort)ColumnIndex);
      bw.Write((ushort)grbit);
      bw.Write((ushort)ObjectId);
      bw.Write(Author);
      bw.Close();
    }

    #endregion
  }
}
