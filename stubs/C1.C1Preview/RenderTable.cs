// Stand-in for ComponentOne's C1.C1Preview table types (C1.WPF.C1Report.dll, third-party): RenderTable with its cells, columns, rows,
// row groups, Style and Unit, laid out as one grid per table row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.C1Preview
{
    public class RenderTable : RenderObject
    {
        private int _rowCount;
        private int _colCount;

        public RenderTable(C1PrintDocument document) : base(document)
        {
            Cells = new TableCellCollection(this);
            Cols = new TableColCollection(this);
            Rows = new TableRowCollection(this);
            RowGroups = new TableVectorGroupCollection();
        }

        public RenderTable(int rowCount, int colCount) : this(null)
        {
            _rowCount = rowCount;
            _colCount = colCount;
        }

        public TableCellCollection Cells { get; private set; }

        public TableColCollection Cols { get; private set; }

        public TableRowCollection Rows { get; private set; }

        public TableVectorGroupCollection RowGroups { get; private set; }

        internal void Grow(int rowCount, int colCount)
        {
            _rowCount = Math.Max(_rowCount, rowCount);
            _colCount = Math.Max(_colCount, colCount);
        }

        internal override IEnumerable<PrintLine> GetOwnLines()
        {
            var headerRows = Enumerable.Range(0, _rowCount).Where(RowGroups.IsPageHeader).ToList();
            Func<IEnumerable<FrameworkElement>> header = () => headerRows.Select(MakeRow).ToList();
            return Enumerable.Range(0, _rowCount).Select(row => new PrintLine(MakeRow(row), RowGroups.IsPageHeader(row) ? null : header));
        }

        private FrameworkElement MakeRow(int row)
        {
            var grid = new Grid { Background = new SolidColorBrush(Rows[row].Style.BackColor) };
            for (var col = 0; col < _colCount; col++)
            {
                var width = Cols[col].Width.Value;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width > 0 ? width : 1, GridUnitType.Star) });
                var cell = Cells[row, col];
                var text = new TextBlock
                {
                    Text = cell.Text ?? "",
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(2),
                    FontWeight = cell.Style.FontBold ? FontWeights.Bold : FontWeights.Normal
                };
                Grid.SetColumn(text, col);
                grid.Children.Add(text);
            }
            return grid;
        }
    }

    public class Style
    {
        public Style()
        {
            BackColor = Colors.Transparent;
        }

        public Color BackColor { get; set; }

        public bool FontBold { get; set; }
    }

    public class TableCell
    {
        internal TableCell()
        {
            Style = new Style();
        }

        public string Text { get; set; }

        public Style Style { get; private set; }
    }

    public class TableCol
    {
        public Unit Width { get; set; }
    }

    public class TableRow
    {
        internal TableRow()
        {
            Style = new Style();
        }

        public Style Style { get; private set; }
    }

    public class TableCellCollection
    {
        private readonly RenderTable _table;
        private readonly Dictionary<Tuple<int, int>, TableCell> _cells = new Dictionary<Tuple<int, int>, TableCell>();

        internal TableCellCollection(RenderTable table)
        {
            _table = table;
        }

        public TableCell this[int row, int col]
        {
            get
            {
                TableCell cell;
                var key = Tuple.Create(row, col);
                if (!_cells.TryGetValue(key, out cell))
                {
                    _cells[key] = cell = new TableCell();
                    _table.Grow(row + 1, col + 1);
                }
                return cell;
            }
        }
    }

    public class TableColCollection
    {
        private readonly RenderTable _table;
        private readonly Dictionary<int, TableCol> _cols = new Dictionary<int, TableCol>();

        internal TableColCollection(RenderTable table)
        {
            _table = table;
        }

        public TableCol this[int index]
        {
            get
            {
                TableCol col;
                if (!_cols.TryGetValue(index, out col))
                {
                    _cols[index] = col = new TableCol();
                    _table.Grow(0, index + 1);
                }
                return col;
            }
        }
    }

    public class TableRowCollection
    {
        private readonly RenderTable _table;
        private readonly Dictionary<int, TableRow> _rows = new Dictionary<int, TableRow>();

        internal TableRowCollection(RenderTable table)
        {
            _table = table;
        }

        public TableRow this[int index]
        {
            get
            {
                TableRow row;
                if (!_rows.TryGetValue(index, out row))
                {
                    _rows[index] = row = new TableRow();
                    _table.Grow(index + 1, 0);
                }
                return row;
            }
        }
    }

    /// <summary>A run of consecutive rows; PageHeader rows are repeated at the top of each page the table continues on.</summary>
    public class TableVectorGroup
    {
        internal TableVectorGroup(int start, int count)
        {
            Start = start;
            Count = count;
        }

        internal int Start { get; private set; }

        internal int Count { get; private set; }

        public bool PageHeader { get; set; }
    }

    public class TableVectorGroupCollection
    {
        private readonly List<TableVectorGroup> _groups = new List<TableVectorGroup>();

        internal TableVectorGroupCollection()
        {
        }

        public TableVectorGroup this[int start, int count]
        {
            get
            {
                var group = _groups.FirstOrDefault(item => item.Start == start && item.Count == count);
                if (group == null)
                {
                    _groups.Add(group = new TableVectorGroup(start, count));
                }
                return group;
            }
        }

        internal bool IsPageHeader(int row)
        {
            return _groups.Any(item => item.PageHeader && row >= item.Start && row < item.Start + item.Count);
        }
    }

    public enum DimensionEnum
    {
        Width
    }

    /// <summary>A size; along DimensionEnum.Width it is a share of the table width, relative to the other columns' shares.</summary>
    public struct Unit
    {
        public Unit(double value, DimensionEnum dimension)
        {
            Value = value;
            Dimension = dimension;
        }

        public double Value { get; private set; }

        public DimensionEnum Dimension { get; private set; }
    }
}
