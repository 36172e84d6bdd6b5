// Stand-in for ComponentOne's C1.WPF.DataGrid column types (C1.WPF.DataGrid.dll, third-party): DataGridColumn, DataGridBoundColumn,
// their collection, DataGridLength and DataGridSortState. Each column is shown by a WPF column that it keeps in step.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using C1.WPF.DataGrid.Filters;
using Wpf = System.Windows.Controls;

namespace C1.WPF.DataGrid
{
    public abstract class DataGridColumn : DependencyObject
    {
        private static readonly DependencyProperty FilterValueProperty = DependencyProperty.Register("FilterValue", typeof(object), typeof(DataGridColumn));

        protected DataGridColumn()
        {
            Host = new C1DataGrid.HostColumn(this);
            CanUserFilter = true;
        }

        public event EventHandler<PropertyChangedEventArgs<Visibility>> VisibilityChanged;

        internal C1DataGrid.HostColumn Host { get; private set; }

        internal C1DataGrid Grid { get; set; }

        public string Name { get; set; }

        public object Header
        {
            get { return Host.Header; }
            set { Host.Header = value; }
        }

        public int DisplayIndex
        {
            get { return Host.DisplayIndex; }
            set { Host.DisplayIndex = value; }
        }

        public Visibility Visibility
        {
            get { return Host.Visibility; }
            set
            {
                if (Host.Visibility != value)
                {
                    Host.Visibility = value;
                    VisibilityChanged?.Invoke(this, new PropertyChangedEventArgs<Visibility>(value));
                }
            }
        }

        public DataGridLength Width
        {
            get { return new DataGridLength(Host.Width); }
            set { Host.Width = value.ToWpf(); }
        }

        public double ActualWidth
        {
            get { return Host.ActualWidth; }
        }

        public string SortMemberPath
        {
            get { return Host.SortMemberPath; }
            set { Host.SortMemberPath = value; }
        }

        /// <summary>The property path of the value that the grid's filter searches.</summary>
        public string FilterMemberPath { get; set; }

        public bool CanUserFilter { get; set; }

        public DataGridFilterState FilterState { get; internal set; }

        public DataGridSortState SortState
        {
            get { return Grid == null ? new DataGridSortState(DataGridSortDirection.None, -1) : Grid.GetSortState(this); }
        }

        internal string GetFilterValue(object item)
        {
            if (string.IsNullOrEmpty(FilterMemberPath))
            {
                return null;
            }

            BindingOperations.SetBinding(this, FilterValueProperty, new Binding(FilterMemberPath) { Source = item });
            var value = GetValue(FilterValueProperty);
            BindingOperations.ClearBinding(this, FilterValueProperty);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal FrameworkElement CreateCellPresenter(object dataItem)
        {
            var text = new TextBlock();
            var bound = this as DataGridBoundColumn;
            if (bound != null && bound.Binding != null)
            {
                text.SetBinding(TextBlock.TextProperty, bound.Binding);
            }

            var presenter = new DataGridCellPresenter { Cell = new DataGridCell(Grid.RowOf(dataItem), this), Content = text };
            var search = C1FullTextSearchBehavior.GetFullTextSearchBehavior(Grid);
            if (search != null && FilterState != null && FilterState.Matches(GetFilterValue(dataItem)))
            {
                text.Background = search.HighlightedBackground;
                presenter.Foreground = search.HighlightedForeground;
            }
            return presenter;
        }
    }

    public class DataGridBoundColumn : DataGridColumn
    {
        private Binding _binding;

        /// <summary>The binding of the cell text to the row's data item; its path is also the default sort path.</summary>
        public Binding Binding
        {
            get { return _binding; }
            set
            {
                _binding = value;
                if (string.IsNullOrEmpty(SortMemberPath) && value != null && value.Path != null)
                {
                    SortMemberPath = value.Path.Path;
                }
            }
        }
    }

    public class DataGridColumnCollection : Collection<DataGridColumn>
    {
        private readonly C1DataGrid _grid;

        internal DataGridColumnCollection(C1DataGrid grid)
        {
            _grid = grid;
        }

        protected override void InsertItem(int index, DataGridColumn item)
        {
            base.InsertItem(index, item);
            item.Grid = _grid;
            _grid.Inner.Columns.Insert(index, item.Host);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Grid = null;
            _grid.Inner.Columns.Remove(item.Host);
        }

        protected override void SetItem(int index, DataGridColumn item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Grid = null;
            }
            base.ClearItems();
            _grid.Inner.Columns.Clear();
        }
    }

    /// <summary>A column width: a number of pixels, or automatic (the default), star or size-to-content as the WPF grid knows them.</summary>
    public struct DataGridLength : IEquatable<DataGridLength>
    {
        private readonly double _value;
        private readonly DataGridLengthUnitType _unit;

        public DataGridLength(double pixels)
        {
            _value = pixels;
            _unit = DataGridLengthUnitType.Pixel;
        }

        internal DataGridLength(Wpf.DataGridLength length)
        {
            _value = length.Value;
            _unit = length.UnitType;
        }

        internal Wpf.DataGridLength ToWpf()
        {
            return _unit == DataGridLengthUnitType.Auto ? Wpf.DataGridLength.Auto : new Wpf.DataGridLength(_value, _unit);
        }

        public bool Equals(DataGridLength other)
        {
            return _unit == other._unit && _value.Equals(other._value);
        }

        public override bool Equals(object obj)
        {
            return obj is DataGridLength && Equals((DataGridLength)obj);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode() ^ (int)_unit;
        }

        public static bool operator ==(DataGridLength a, DataGridLength b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(DataGridLength a, DataGridLength b)
        {
            return !a.Equals(b);
        }
    }

    public enum DataGridSortDirection
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>How a column takes part in the grid's sorting: its direction and its place among the sorted columns.</summary>
    public class DataGridSortState
    {
        internal DataGridSortState(DataGridSortDirection direction, int index)
        {
            Direction = direction;
            Index = index;
        }

        public DataGridSortDirection Direction { get; private set; }

        public int Index { get; private set; }
    }
}
