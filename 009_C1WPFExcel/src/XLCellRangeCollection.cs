/*
 * Holds an ordered list of cell ranges owned either by a worksheet or by a workbook, with
 * list-style add, insert, remove and lookup calls. Every add goes through Insert. When the list is
 * its sheet's merged-cell list, Insert rejects a range that partly overlaps an existing one and
 * drops existing ranges the new one fully covers. The active index is stored as set and clamped
 * only when read.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace C1.WPF.Excel
{
  /// <summary>
  /// Represents a collection of <see cref="XLCellRange" /> objects.
  /// </summary>
  public class XLCellRangeCollection : IEnumerable
  {
    //--------------------------------------------------------------------------
    #region ** fields

    object _owner;
    List<XLCellRange> _list;
    /// <summary>
    /// Raw value as last set; it may lie outside the list bounds.
    /// </summary>
    int _activeIndex;

    #endregion

    //--------------------------------------------------------------------------
    #region ** ctor

    internal XLCellRangeCollection(XLSheet sheet)
    {
      _list = new List<XLCellRange>();
      _owner = sheet;
    }

    internal XLCellRangeCollection(C1XLBook book)
    {
      _list = new List<XLCellRange>();
      _owner = book;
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

    /// <summary>
    /// Gets the number of <see cref="XLCellRange" /> in the collection.
    /// </summary>
    public int Count
    {
      get { return _list.Count; }
    }

    /// <summary>
    /// Gets the <see cref="XLSheet" /> owner for the <see cref="XLCellRange" />, 
    /// or null if the object is owned by the <see cref="C1XLBook" />.
    /// </summary>
    public XLSheet Sheet
    {
      get
      {
        return _owner is XLSheet ? (XLSheet)_owner : null;
      }
    }

    /// <summary>
    /// Gets the <see cref="C1XLBook" /> owner for the <see cref="XLCellRange" />.
    /// </summary>
    public C1XLBook Book
    {
      get
      {
        // A sheet-owned collection reaches the workbook through its sheet; any other owner yields
        // null.
        return 
          _owner is C1XLBook
          ? (C1XLBook)_owner
          : _owner is XLSheet
          ? ((XLSheet)_owner).Book
          : null;
      }
    }

    /// <summary>
    /// Gets or sets an index to the active <see cref="XLCellRange" />.
    /// </summary>
    public int ActiveIndex
    {
      // Clamps into 0..Count-1 on read. A stored 7 with 3 ranges reads as 2. An empty list reads
      // as 0 because Min gives -1 and Max raises it to 0.
      get { return Math.Max(0, Math.Min(_activeIndex, Count - 1)); }
      set
      {
        if (_activeIndex != value)
        {
          _activeIndex = value;
        }
      }
    }

    public void Clear()
    {
      _list.Clear();
    }

    public bool Contains(XLCellRange cr)
    {
      return _list.Contains(cr);
    }

    public int IndexOf(XLCellRange cr)
    {
      return _list.IndexOf(cr);
    }

    public void Remove(XLCellRange cr)
    {
      _list.Remove(cr);
    }

    public void RemoveAt(int index)
    {
      _list.RemoveAt(index);
    }

    public XLCellRange Add(XLCellRange cr)
    {
      return Insert(this.Count, cr);
    }

    public XLCellRange this[int index]
    {
      get { return _list[index]; }
    }
    #endregion

    public XLCellRange Add(int rowIndex, int colIndex, int rowCount, int colCount)
    {
      // Counts become inclusive end indices: row 2 with 3 rows spans rows 2 through 4. A zero or
      // negative count adds nothing and returns null.
      if (rowCount <= 0 || colCount <= 0)
        return null;
      else
        return Add(new XLCellRange(rowIndex,
                                   rowIndex + rowCount - 1,
                                   colIndex,
                                   colIndex + colCount - 1));
    }

    public XLCellRange Insert(int index, XLCellRange cr)
    {
      // Empty ranges are refused with null, and the list is left unchanged.
      if (cr.IsEmpty)
        return null;

      // The overlap rules apply only when this instance is the owning sheet's merged-cell list.
      if (Sheet != null && Sheet.MergedCells == this)
      {
        var rangesToRemove = new List<XLCellRange>();

        for (int i = 0; i < Sheet.MergedCells.Count; i ++)
        {
          XLCellRange mergedRange = Sheet.MergedCells[i];

          if (mergedRange.Intersects(cr))
          {
            // A partial overlap rejects the whole insert before anything is removed, so the list
            // stays as it was.
            if (!cr.Contains(mergedRange))
              return null;
            else
              rangesToRemove.Add(mergedRange);
          }
        }

        foreach (XLCellRange rng in rangesToRemove)
        {
          // Each removed range before the target shifts the target left by one. Inserting at 3
          // into [A,B,C] while covering A gives index 2, so the new range still ends up last.
          if (_list.IndexOf(rng) < index)
            index --;
          _list.Remove(rng);
        }
      }

      _list.Insert(index, cr);
      return cr;
    }

    //--------------------------------------------------------------------------
    #region ** implementation

    internal XLCellRangeCollection Clone(XLSheet sheet)
    {
      var result = new XLCellRangeCollection(sheet);

      foreach (XLCellRange cr in this)
      {
        // Ranges are copied straight into the list, so Insert's empty and overlap checks are not
        // rerun.
        result._list.Add(cr.Clone());
      }

      return result;
    }

    #endregion

    #endregion
  }
}
