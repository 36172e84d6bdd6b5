// Stand-in for ComponentOne's C1.WPF.DataGrid.Filters.C1FullTextSearchBehavior (C1.WPF.DataGrid.Filters.dll, third-party): attached to a grid,
// it filters the grid to the rows that contain the Filter text in a filterable column, and colours the matching cells.
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.DataGrid.Filters
{
    public class C1FullTextSearchBehavior : DependencyObject
    {
        public static readonly DependencyProperty FullTextSearchBehaviorProperty = DependencyProperty.RegisterAttached("FullTextSearchBehavior",
            typeof(C1FullTextSearchBehavior), typeof(C1FullTextSearchBehavior), new PropertyMetadata(null, OnFullTextSearchBehaviorChanged));

        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(C1FullTextSearchBehavior),
            new PropertyMetadata(null, (d, e) => ((C1FullTextSearchBehavior)d).Apply()));

        private C1DataGrid _grid;

        public Brush HighlightedBackground { get; set; }

        public Brush HighlightedForeground { get; set; }

        internal static C1FullTextSearchBehavior GetFullTextSearchBehavior(C1DataGrid grid)
        {
            return grid == null ? null : (C1FullTextSearchBehavior)grid.GetValue(FullTextSearchBehaviorProperty);
        }

        public static void SetFullTextSearchBehavior(C1DataGrid grid, C1FullTextSearchBehavior value)
        {
            grid.SetValue(FullTextSearchBehaviorProperty, value);
        }

        private static void OnFullTextSearchBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (C1DataGrid)d;
            var old = (C1FullTextSearchBehavior)e.OldValue;
            if (old != null)
            {
                old._grid = null;
                grid.ChangeFilter(new DataGridColumnValue<DataGridFilterState>[0]);
            }

            var behavior = (C1FullTextSearchBehavior)e.NewValue;
            if (behavior != null)
            {
                behavior._grid = grid;
                behavior.Apply();
            }
        }

        private void Apply()
        {
            if (_grid == null)
            {
                return;
            }

            var text = (string)GetValue(FilterProperty);
            var state = string.IsNullOrEmpty(text) ? null : new DataGridFilterState(text);
            _grid.ChangeFilter(_grid.Columns.Where(item => item.CanUserFilter).Select(item => new DataGridColumnValue<DataGridFilterState>(item, state)).ToArray());
        }
    }
}
