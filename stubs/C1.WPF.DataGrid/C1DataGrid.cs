// Stand-in for ComponentOne's C1.WPF.DataGrid.C1DataGrid (C1.WPF.DataGrid.dll, third-party): a read-only data grid hosting WPF's DataGrid,
// with C1's columns, rows, selection, sorting, filtering and frozen columns, and the events raised when the user changes them.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Wpf = System.Windows.Controls;

namespace C1.WPF.DataGrid
{
    public class C1DataGrid : Wpf.Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(C1DataGrid),
            new FrameworkPropertyMetadata(null, (d, e) => ((C1DataGrid)d).Inner.ItemsSource = (IEnumerable)e.NewValue));

        private readonly ConditionalWeakTable<object, DataGridRow> _rows = new ConditionalWeakTable<object, DataGridRow>();

        public C1DataGrid()
        {
            Inner = new InnerGrid(this);
            Columns = new DataGridColumnCollection(this);
            Selection = new DataGridSelection(this);
            AddVisualChild(Inner);
        }

        public event EventHandler<DataGridColumnEventArgs> ColumnReordered;
        public event EventHandler<DataGridColumnEventArgs> ColumnResized;
        public event EventHandler<DataGridFilterChangedEventArgs> FilterChanged;
        public event EventHandler<DataGridSortChangedEventArgs> SortChanged;
        public event EventHandler<DataGridSortChangingEventArgs> SortChanging;
        public event EventHandler<PropertyChangedEventArgs<int>> FrozenColumnCountChanged;

        internal Wpf.DataGrid Inner { get; private set; }

        public DataGridColumnCollection Columns { get; private set; }

        public DataGridSelection Selection { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The rows in display order (sorted and filtered).</summary>
        public ReadOnlyCollection<DataGridRow> Rows
        {
            get { return Inner.Items.Cast<object>().Select(RowOf).ToList().AsReadOnly(); }
        }

        public object[] SelectedItems
        {
            get { return Inner.SelectedItems.Cast<object>().ToArray(); }
        }

        public object SelectedItem
        {
            get { return Inner.SelectedItem; }
            set { Inner.SelectedItem = value; }
        }

        public DataGridCell CurrentCell
        {
            get
            {
                var cell = Inner.CurrentCell;
                return cell.IsValid ? new DataGridCell(RowOf(cell.Item), ((HostColumn)cell.Column).Owner) : null;
            }
            set { Inner.CurrentCell = value == null ? new Wpf.DataGridCellInfo() : new Wpf.DataGridCellInfo(value.Row.DataItem, value.Column.Host); }
        }

        public DataGridSelectionMode SelectionMode
        {
            get { return Inner.SelectionMode == Wpf.DataGridSelectionMode.Single ? DataGridSelectionMode.SingleRow : DataGridSelectionMode.MultiRow; }
            set { Inner.SelectionMode = value == DataGridSelectionMode.SingleRow ? Wpf.DataGridSelectionMode.Single : Wpf.DataGridSelectionMode.Extended; }
        }

        public int FrozenColumnCount
        {
            get { return Inner.FrozenColumnCount; }
            set
            {
                if (Inner.FrozenColumnCount != value)
                {
                    Inner.FrozenColumnCount = value;
                    FrozenColumnCountChanged?.Invoke(this, new PropertyChangedEventArgs<int>(value));
                }
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>Shows only the items whose value in one of the given columns contains that column's filter text.</summary>
        public void FilterBy(DataGridColumnValue<DataGridFilterState>[] filters)
        {
            foreach (var column in Columns)
            {
                column.FilterState = null;
            }
            foreach (var filter in filters)
            {
                filter.Column.FilterState = filter.Value;
            }

            var active = filters.Where(item => item.Value != null).ToArray();
            Inner.Items.Filter = active.Length == 0 ? (Predicate<object>)null : item => active.Any(filter => filter.Value.Matches(filter.Column.GetFilterValue(item)));
        }

        public void SortBy(DataGridColumn column, DataGridSortDirection direction, bool preservePreviousSorting)
        {
            Sort(() =>
            {
                var sorts = Inner.Items.SortDescriptions;
                using (Inner.Items.DeferRefresh())
                {
                    if (!preservePreviousSorting)
                    {
                        sorts.Clear();
                        foreach (var item in Columns)
                        {
                            item.Host.SortDirection = null;
                        }
                    }
                    foreach (var sort in sorts.Where(item => item.PropertyName == column.SortMemberPath).ToList())
                    {
                        sorts.Remove(sort);
                    }

                    column.Host.SortDirection = null;
                    if (direction != DataGridSortDirection.None)
                    {
                        var listDirection = direction == DataGridSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                        sorts.Add(new SortDescription(column.SortMemberPath, listDirection));
                        column.Host.SortDirection = listDirection;
                    }
                }
            });
        }

        internal void ChangeFilter(DataGridColumnValue<DataGridFilterState>[] filters)
        {
            FilterBy(filters);
            FilterChanged?.Invoke(this, new DataGridFilterChangedEventArgs(filters));
        }

        internal DataGridSortState GetSortState(DataGridColumn column)
        {
            var sorts = Inner.Items.SortDescriptions;
            for (var i = 0; i < sorts.Count; i++)
            {
                if (!string.IsNullOrEmpty(column.SortMemberPath) && sorts[i].PropertyName == column.SortMemberPath)
                {
                    return new DataGridSortState(sorts[i].Direction == ListSortDirection.Ascending ? DataGridSortDirection.Ascending : DataGridSortDirection.Descending, i);
                }
            }
            return new DataGridSortState(DataGridSortDirection.None, -1);
        }

        internal DataGridRow RowOf(object item)
        {
            return item == null ? null : _rows.GetValue(item, key => new DataGridRow(this, key));
        }

        private bool Sort(Action sort)
        {
            var changing = new DataGridSortChangingEventArgs();
            SortChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                return false;
            }

            sort();
            SortChanged?.Invoke(this, new DataGridSortChangedEventArgs());
            return true;
        }

        protected override Visual GetVisualChild(int index)
        {
            return Inner;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Inner.Measure(constraint);
            return Inner.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Inner.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                Inner.Focus();
            }
        }

        /// <summary>The WPF grid that shows the rows; its row containers are <see cref="DataGridRowPresenter" />s.</summary>
        private sealed class InnerGrid : Wpf.DataGrid
        {
            private readonly C1DataGrid _owner;

            public InnerGrid(C1DataGrid owner)
            {
                _owner = owner;
                AutoGenerateColumns = false;
                CanUserAddRows = false;
                CanUserDeleteRows = false;
                IsReadOnly = true;
                SelectionUnit = Wpf.DataGridSelectionUnit.FullRow;
                ColumnReordered += (sender, e) => _owner.ColumnReordered?.Invoke(_owner, new DataGridColumnEventArgs(((HostColumn)e.Column).Owner));
            }

            protected override DependencyObject GetContainerForItemOverride()
            {
                return new DataGridRowPresenter(_owner);
            }

            protected override void OnSorting(Wpf.DataGridSortingEventArgs eventArgs)
            {
                if (!_owner.Sort(() => base.OnSorting(eventArgs)))
                {
                    eventArgs.Handled = true;
                }
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                // Return is left to the C1DataGrid's own KeyDown handlers (it opens the selected items) instead of moving to the next row.
                if (e.Key != Key.Return)
                {
                    base.OnKeyDown(e);
                }
            }
        }

        /// <summary>The WPF column that shows a C1 <see cref="DataGridColumn" />.</summary>
        internal sealed class HostColumn : Wpf.DataGridColumn
        {
            public HostColumn(DataGridColumn owner)
            {
                Owner = owner;
            }

            public DataGridColumn Owner { get; private set; }

            protected override FrameworkElement GenerateElement(Wpf.DataGridCell cell, object dataItem)
            {
                return Owner.CreateCellPresenter(dataItem);
            }

            protected override FrameworkElement GenerateEditingElement(Wpf.DataGridCell cell, object dataItem)
            {
                return Owner.CreateCellPresenter(dataItem);
            }

            protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
            {
                base.OnPropertyChanged(e);
                var grid = Owner.Grid;
                if (e.Property == WidthProperty && grid != null &&
                    new DataGridLength((Wpf.DataGridLength)e.OldValue) != new DataGridLength((Wpf.DataGridLength)e.NewValue))
                {
                    grid.ColumnResized?.Invoke(grid, new DataGridColumnEventArgs(Owner));
                }
            }
        }
    }
}
