// Stand-in for ComponentOne's C1.WPF.DataGrid row and selection types (C1.WPF.DataGrid.dll, third-party): DataGridRow, DataGridRowPresenter,
// DataGridCell, DataGridCellPresenter, DataGridSelection and DataGridSelectionMode, over the selection of the hosted WPF grid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Wpf = System.Windows.Controls;

namespace C1.WPF.DataGrid
{
    /// <summary>A row of the grid: one data item.</summary>
    public class DataGridRow
    {
        private readonly C1DataGrid _grid;

        internal DataGridRow(C1DataGrid grid, object dataItem)
        {
            _grid = grid;
            DataItem = dataItem;
        }

        public object DataItem { get; private set; }

        public bool IsSelected
        {
            get { return _grid.Inner.SelectedItems.Contains(DataItem); }
        }
    }

    /// <summary>The element that shows a row.</summary>
    public class DataGridRowPresenter : Wpf.DataGridRow
    {
        private readonly C1DataGrid _grid;

        internal DataGridRowPresenter(C1DataGrid grid)
        {
            _grid = grid;
        }

        public DataGridRow Row
        {
            get { return _grid.RowOf(Item); }
        }
    }

    /// <summary>A cell: the meeting of a row and a column.</summary>
    public class DataGridCell
    {
        internal DataGridCell(DataGridRow row, DataGridColumn column)
        {
            Row = row;
            Column = column;
        }

        public DataGridRow Row { get; private set; }

        public DataGridColumn Column { get; private set; }
    }

    /// <summary>The element that shows a cell.</summary>
    public class DataGridCellPresenter : Wpf.ContentControl
    {
        public DataGridCell Cell { get; internal set; }
    }

    public enum DataGridSelectionMode
    {
        SingleRow,
        MultiRow
    }

    public class DataGridSelection
    {
        private readonly C1DataGrid _grid;

        internal DataGridSelection(C1DataGrid grid)
        {
            _grid = grid;
        }

        public IEnumerable<DataGridRow> SelectedRows
        {
            get { return _grid.Inner.SelectedItems.Cast<object>().Select(_grid.RowOf).ToList(); }
        }

        public void Clear()
        {
            _grid.Inner.UnselectAll();
        }

        /// <summary>Selects the rows from <paramref name="from" /> to <paramref name="to" />, both included, in display order.</summary>
        public void Add(DataGridRow from, DataGridRow to)
        {
            var rows = _grid.Rows.ToList();
            var first = rows.IndexOf(from);
            var last = rows.IndexOf(to);
            if (first < 0 || last < 0)
            {
                return;
            }

            if (_grid.SelectionMode == DataGridSelectionMode.SingleRow)
            {
                _grid.Inner.SelectedItem = to.DataItem;
                return;
            }
            for (var i = Math.Min(first, last); i <= Math.Max(first, last); i++)
            {
                if (!rows[i].IsSelected)
                {
                    _grid.Inner.SelectedItems.Add(rows[i].DataItem);
                }
            }
        }
    }
}
