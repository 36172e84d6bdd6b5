/*
 * Adds row drag and drop to a C1DataGrid attached with Register. A left-button press records the
 * start point. Moving past the system drag distance calls StartDrag, which takes its payload from
 * StartDragItems handlers. While dragging, DragOver asks CanDrop handlers whether the row under
 * the pointer accepts the data and highlights it if so. Drop raises Drop with that row's data
 * item. Button-up collapses a multi-selection to the pressed row when no drag started. Unregister
 * detaches the handlers.
 */
namespace QuabeNix.Foundation.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using C1.WPF.DataGrid;
    using JetBrains.Annotations;

    /// <summary>
    ///     Обеспечивает поддержу для перетаскивания строк грида в пределах
    ///     одного и между разными гридами.
    ///     Для работы необходимо зарегистрировать грид используя метод <see cref="Register" />.
    /// </summary>
    public class C1DataGridDragDrop : DependencyObject
    {
        /// <summary>
        /// Defaults to the system highlight brush; painted as the Background of the row a drop is
        /// allowed on.
        /// </summary>
        public static readonly DependencyProperty DropHighlightBrushProperty = DependencyProperty.Register("DropHighlightBrush", typeof(Brush),
            typeof(C1DataGridDragDrop), new FrameworkPropertyMetadata(SystemColors.HighlightBrush));

        /// <summary>
        /// Selected row pressed without Shift or Ctrl; button-up compares against it before
        /// collapsing the selection.
        /// </summary>
        private DataGridRow _mouseDownItem;
        /// <summary>
        /// Row whose Background currently holds the highlight brush, or null.
        /// </summary>
        private DataGridRowPresenter _highlightedDropItem;
        /// <summary>
        /// True only while DoDragDrop runs, so mouse moves during the drag cannot start another
        /// drag.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Grid coordinates of the last left-button press; used both for the drag threshold and to
        /// find the dragged row.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// All handlers hit-test and read selection on this grid rather than on the event sender.
        /// </summary>
        private C1DataGrid _grid;


        /// <summary>
        /// Turns on AllowDrop and hooks seven preview-mouse and drag events; Unregister removes the
        /// same set.
        /// </summary>
        internal void Register(C1DataGrid grid)
        {
            _grid = grid;
            grid.AllowDrop = true;
            grid.PreviewMouseLeftButtonDown += grid_PreviewMouseLeftButtonDown;
            grid.PreviewMouseLeftButtonUp += grid_PreviewMouseLeftButtonUp;
            grid.PreviewMouseMove += grid_PreviewMouseMove;
            grid.DragEnter += grid_DragEnter;
            grid.DragLeave += grid_DragLeave;
            grid.DragOver += grid_DragOver;
            grid.Drop += grid_Drop;
        }


        /// <summary>
        /// The highlight is cleared first so it never outlives the drop; a drop outside any row is
        /// marked handled without raising Drop.
        /// </summary>
        private void grid_Drop(object sender, DragEventArgs e)
        {
            var row =
                _grid.InputHitTest(e.GetPosition(_grid)).GetAncestorOrSelf<DataGridRowPresenter>();
            ClearHighlightedItem();

            if (row == null)
            {
                e.Handled = true;
                return;
            }

            var item = row.Row.DataItem;
            var args = new C1DataGridDropItemsArgs(item, e.Data);
            OnDrop(args);

            e.Handled = true;
        }


        /// <summary>
        /// Sets the row Background back to null and forgets the row; does nothing when no row is
        /// highlighted.
        /// </summary>
        private void ClearHighlightedItem()
        {
            if (_highlightedDropItem != null)
            {
                _highlightedDropItem.Background = null;
                _highlightedDropItem = null;
            }
        }


        /// <summary>
        /// Raised on each DragOver above a row; a handler setting args.CanDrop to true allows a
        /// Move there.
        /// </summary>
        public event EventHandler<C1DataGridCanDropArgs> CanDrop;
        protected void OnCanDrop(C1DataGridCanDropArgs e)
        {
            if (CanDrop != null)
            {
                CanDrop(this, e);
            }
        }


        public event EventHandler<C1DataGridDropItemsArgs> Drop;
        protected void OnDrop(C1DataGridDropItemsArgs e)
        {
            if (Drop != null)
            {
                Drop(this, e);
            }
        }


        private void HighlightDropItem(DataGridRowPresenter item)
        {
            _highlightedDropItem = item;
            if (item != null)
            {
                item.Background = DropHighlightBrush;
            }
        }


        public Brush DropHighlightBrush
        {
            get { return (Brush)GetValue(DropHighlightBrushProperty); }
            set { SetValue(DropHighlightBrushProperty, value); }
        }


        /// <summary>
        /// Recomputed on every move: the old highlight is cleared and Effects starts at None, so
        /// areas outside rows and rows no handler accepts refuse the drop. Move is the only effect
        /// ever offered, and a row is highlighted only when it is allowed.
        /// </summary>
        private void grid_DragOver(object sender, DragEventArgs e)
        {
            if (e != null)
            {
                ClearHighlightedItem();
                var row = _grid.InputHitTest(e.GetPosition(_grid)).GetAncestorOrSelf<DataGridRowPresenter>();
                e.Effects = DragDropEffects.None;

                if (row == null)
                {
                    e.Handled = true;
                    return;
                }

                var item = row.Row.DataItem;
                var args = new C1DataGridCanDropArgs(item, e.Data);
                OnCanDrop(args);
                if (args.CanDrop)
                {
                    e.Effects |= DragDropEffects.Move;
                }

                if (e.Effects != DragDropEffects.None)
                {
                    HighlightDropItem(row);
                }

                e.Handled = true;
            }
        }


        /// <summary>
        /// Refuses the drop as the pointer leaves.
        /// </summary>
        private void grid_DragLeave(object sender, DragEventArgs e)
        {
            if (e != null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }


        /// <summary>
        /// Starts at no effect; DragOver then decides per row.
        /// </summary>
        private void grid_DragEnter(object sender, DragEventArgs e)
        {
            if (e != null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }


        /// <summary>
        /// A drag starts when either axis exceeds its system minimum, e.g. with a minimum of 4,
        /// moving 5 pixels sideways starts it and 3 pixels does not.
        /// </summary>
        private void grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e != null && e.LeftButton == MouseButtonState.Pressed && !_isDragging)
            {
                var position = e.GetPosition(_grid);
                if (Math.Abs(position.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag();
                }
            }
        }


        /// <summary>
        /// Uses the row under the press point, not the current pointer, and gives up when that row
        /// is missing or has no data item.
        /// </summary>
        private void StartDrag()
        {
            var row = _grid.InputHitTest(_dragStartPoint).GetAncestorOrSelf<DataGridRowPresenter>();
            if (row == null)
                return;

            var value = row.Row.DataItem;
            if (value == null)
                return;

            var dragEffects = DragDropEffects.None;

            // The payload offered to handlers is every selected item, not only the pressed row.
            var args = new C1DataGridStartDragRowsEventArgs((object[])_grid.SelectedItems);
            OnStartDragRows(args);

            // No drag starts unless a StartDragItems handler put objects into args.Data.
            if (args.Data.HasObjects())
            {
                dragEffects |= DragDropEffects.Move;

                _isDragging = true;
                // DoDragDrop blocks until the drag ends, which keeps _isDragging true for the
                // whole drag.
                DragDrop.DoDragDrop(_grid, args.Data, dragEffects);
                _isDragging = false;
            }
        }


        [PublicAPI]
        public event EventHandler<C1DataGridStartDragRowsEventArgs> StartDragItems;
        private void OnStartDragRows(C1DataGridStartDragRowsEventArgs e)
        {
            if (StartDragItems != null)
            {
                StartDragItems(this, e);
            }
        }


        /// <summary>
        /// The button-down handler swallowed the press on a selected row, so the grid kept its
        /// selection. Example: rows 1 to 3 are selected and row 2 is pressed and released without
        /// dragging, so the selection becomes row 2 alone.
        /// </summary>
        private void grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Если нажали на одной из ранее выбранных строк, но не начали перетаскивание, то сбрасывает текущее выделение
            if (((object[])_grid.SelectedItems).Length > 1)
            {
                var row = _grid.InputHitTest(_dragStartPoint).GetAncestorOrSelf<DataGridRowPresenter>();
                if (row != null && row.Row == _mouseDownItem && row.Row.IsSelected)
                {
                    _grid.Selection.Clear();
                    _grid.Selection.Add(row.Row, row.Row);
                }
            }
            _mouseDownItem = null;
        }


        /// <summary>
        /// Reset first so an old row cannot affect the next button-up.
        /// </summary>
        private void grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownItem = null;
            if (e != null)
            {
                _dragStartPoint = e.GetPosition(_grid);
            }

            // With Shift or Ctrl held the press is left to the grid so its own extend and toggle
            // selection works.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
                Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
                return;

            var row = _grid.InputHitTest(_dragStartPoint).GetAncestorOrSelf<DataGridRowPresenter>();
            // Pressing an unselected row is not handled, so the grid selects it normally; pressing
            // a selected row is handled so a multi-row drag keeps all rows selected.
            if (row != null && row.Row.IsSelected)
            {
                _mouseDownItem = row.Row;
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }


        /// <summary>
        /// Detaches the handlers Register attached.
        /// </summary>
        internal void Unregister(C1DataGrid grid)
        {
            grid.PreviewMouseLeftButtonDown -= grid_PreviewMouseLeftButtonDown;
            grid.PreviewMouseLeftButtonUp -= grid_PreviewMouseLeftButtonUp;
            grid.PreviewMouseMove -= grid_PreviewMouseMove;
            grid.DragEnter -= grid_DragEnter;
            grid.DragLeave -= grid_DragLeave;
            grid.DragOver -= grid_DragOver;
            grid.Drop -= grid_Drop;
        }
    }
}
