/*
 * Edits the columns of the C1DataGrid set as the window's DataContext: visibility, display order
 * and printability. ShowColumns wraps each grid column, in display order, in a ColumnItem and
 * binds the result to the list. Edits made through a ColumnItem reach the grid at once. MoveColumn
 * reorders the list, then renumbers DisplayIndex to match list positions, and UpdateUI enables the
 * move buttons from the selection.
 */
namespace QuabeNix.Foundation.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using C1.WPF.DataGrid;
    using JetBrains.Annotations;
    using DataGridColumn = C1.WPF.DataGrid.DataGridColumn;

    partial class C1DataGridColumnsWindow
    {
        /// <summary>
        /// IsVisible, DisplayIndex and IsPrintable keep no state of their own; they read and write
        /// the wrapped column directly, while Title is captured once when the item is built.
        /// </summary>
        public class ColumnItem
        {
            private readonly DataGridColumn _column;

            public ColumnItem(DataGridColumn column)
            {
                _column = column;
                Title = column.GetExportHeader();
            }

            public bool IsVisible
            {
                get { return _column.Visibility == Visibility.Visible; }
                set { _column.Visibility = value.ToVisibilityCollapsed(); }
            }

            public int DisplayIndex
            {
                get { return _column.DisplayIndex; }
                set { _column.DisplayIndex = value; }
            }

            public bool IsPrintable
            {
                get { return _column.GetIsPrintable(); }
                set { _column.SetIsPrintable(value); }
            }

            [UsedImplicitly]
            public string Title { get; private set; }
        }


        public C1DataGridColumnsWindow()
        {
            InitializeComponent();
            this.Settings().ReadWindowSize(this);
        }


        /// <summary>
        /// Must be a C1DataGrid before the window loads, since ShowColumns and ResetButton_Click
        /// dereference it.
        /// </summary>
        private C1DataGrid Grid
        {
            get { return DataContext as C1DataGrid; }
        }


        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            MoveColumn(1);
        }


        /// <summary>
        /// Example: list [A,B,C] with B selected and delta +1 gives newIndex 1+1=2; removing B
        /// leaves [A,C], inserting at 2 gives [A,C,B], then C gets DisplayIndex 1 and B gets 2.
        /// UpdateUI's button states keep newIndex inside the list.
        /// </summary>
        private void MoveColumn(int delta)
        {
            Prompt.ShowWaitPointer();

            var column = SeletedColumn;
            var newIndex = Columns.IndexOf(column) + delta;
            Columns.Remove(column);
            Columns.Insert(newIndex, column);

            // Only columns whose DisplayIndex no longer equals their list position are rewritten.
            Columns.Where(item => item.DisplayIndex != Columns.IndexOf(item))
                .ForEach(item => item.DisplayIndex = Columns.IndexOf(item));

            // Removing the item drops it from the selection, so it is selected again and scrolled
            // into view.
            List.SelectedItem = column;
            List.ScrollIntoView(column);

            UpdateUI();
        }


        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            MoveColumn(-1);
        }


        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt because its order and titles were read before the reset.
            Grid.ResetColumns();
            ShowColumns();
        }


        private NotifyCollection<ColumnItem> Columns
        {
            get { return List.ItemsSource as NotifyCollection<ColumnItem>; }
        }

        private ColumnItem SeletedColumn
        {
            get { return List.SelectedItem as ColumnItem; }
        }


        /// <summary>
        /// Sorting by DisplayIndex makes list position equal display order, which MoveColumn
        /// depends on.
        /// </summary>
        private void ShowColumns()
        {
            List.ItemsSource = Grid.Columns.OrderBy(item => item.DisplayIndex)
                .Select(item => new ColumnItem(item)).ToNotifyCollection();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowColumns();
            if (Columns.Count > 0)
            {
                // Selecting the first column lets Move Down work at once.
                List.SelectedIndex = 0;
            }
            UpdateUI();
        }


        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUI();
        }


        /// <summary>
        /// With three items: index 0 enables only Down, index 2 only Up, and no selection (-1)
        /// disables both.
        /// </summary>
        private void UpdateUI()
        {
            MoveUpButton.IsEnabled = List.SelectedIndex > 0;
            MoveDownButton.IsEnabled = List.SelectedIndex >= 0 && List.SelectedIndex < List.Items.Count - 1;
        }
    }
}
