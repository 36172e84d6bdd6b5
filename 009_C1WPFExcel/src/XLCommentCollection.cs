/*
 * Keeps one worksheet's comments in an ordered list with list-style add, insert, remove and lookup
 * calls. The convenience Add overloads can wrap plain text in a small RTF body headed by the
 * author in bold, then hand a new comment to Insert. When the list is the sheet's own comment
 * list, Insert keeps one comment per cell by dropping earlier comments at the same row and column.
 * Insert also binds the added comment to this sheet.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace C1.WPF.Excel
{
  /// <summary>
  /// Represents a collection of <see cref="XLComment" /> objects.
  /// </summary>
  public class XLCommentCollection : IEnumerable
  {
    //--------------------------------------------------------------------------
    #region ** fields

    XLSheet _owner;
    List<XLComment> _list;

    #endregion

    //--------------------------------------------------------------------------
    #region ** ctor

    internal XLCommentCollection(XLSheet sheet)
    {
      _list = new List<XLComment>();
      _owner = sheet;
    }

    #endregion

    //--------------------------------------------------------------------------
    #region ** object model

    #region ** IEnumerable

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    #endregion

    #region ** object model

    public int Count
    {
      get { return _list.Count; }
    }

    /// <summary>
    /// Gets the <see cref="XLSheet" /> owner for the <see cref="XLComment" />.
    /// </summary>
    public XLSheet Sheet
    {
      get { return _owner; }
    }

    public void Clear()
    {
      _list.Clear();
    }

    public bool Contains(XLComment comment)
    {
      return _list.Contains(comment);
    }

    public int IndexOf(XLComment comment)
    {
      return _list.IndexOf(comment);
    }

    public void Remove(XLComment comment)
    {
      _list.Remove(comment);
    }

    public void RemoveAt(int index)
    {
      _list.RemoveAt(index);
    }

    public XLComment Add(XLComment comment)
    {
      return Insert(this.Count, comment);
    }

    public XLComment this[int index]
    {
      get { return _list[index]; }
    }
    #endregion

    public XLComment Add(int rowIndex, int colIndex, string author)
    {
      return Add(rowIndex, colIndex, author, null, false);
    }

    public XLComment Add(int rowIndex, int colIndex, string author, string text)
    {
      return Add(rowIndex, colIndex, author, text, false);
    }

    public XLComment Add(int rowIndex, int colIndex, string author, string text, bool toRtf)
    {
      // Negative row or column indices add nothing and return null.
      if (rowIndex < 0 || colIndex < 0)
        return null;

      // Null text and text already starting with an RTF header pass through unchanged; plain text
      // is wrapped only when toRtf is true.
      if (text != null && !text.StartsWith(@"{\rtf"))
      {
        if (toRtf)
        {
          var sb = new StringBuilder();
          sb.Append(@"{\rtf1{\fonttbl{\f0\fnil Calibri;}{\f1\fnil Tahoma;}}");
          sb.Append(@"{\colortbl \red0\green0\blue0;\red0\green0\blue0;}");
          // The author is written in bold and followed by a colon, then the text on a new line,
          // closing the paragraph and group.
          sb.Append(@"\pard\cf0\f0\fs22\b\cf1\fs18\f1 ").Append(author);
          sb.Append(@":\b0 ").Append("\n").Append(text).Append(@"\par}");
          text = sb.ToString();
        }
      }

      return Add(new XLComment(Sheet, rowIndex, colIndex, author, text));
    }

    public XLComment Insert(int index, XLComment comment)
    {
      // Empty comments are refused with null.
      if (comment.IsEmpty)
        return null;

      // The one-per-cell rule applies only when this instance is the sheet's own comment list.
      if (Sheet != null && Sheet.Comments == this)
      {
        var commentsToRemove = new List<XLComment>();

        for (int i = 0; i < Sheet.Comments.Count; i++)
        {
          XLComment com = Sheet.Comments[i];

          if (com.RowIndex == comment.RowIndex && com.ColumnIndex == comment.ColumnIndex)
            commentsToRemove.Add(com);
        }

        foreach (XLComment com in commentsToRemove)
        {
          // Removed entries before the target shift it left. Adding to [X,Y] at index 2 while
          // replacing X gives index 1, which is the end of the shortened list.
          if (_list.IndexOf(com) < index)
            index--;
          _list.Remove(com);
        }
      }

      _list.Insert(index, comment);
      // The comment is bound to this collection's sheet, replacing whatever sheet it carried.
      comment.Sheet = Sheet;
      return comment;
    }

    //--------------------------------------------------------------------------
    #region ** implementation

    internal XLCommentCollection Clone(XLSheet sheet)
    {
      var result = new XLCommentCollection(sheet);

      foreach (XLComment c in this)
      {
        // Each comment is cloned against the new sheet and added directly, skipping Insert's
        // checks.
        result._list.Add(c.Clone(sheet));
      }

      return result;
    }

    #endregion

    #endregion
  }
}
