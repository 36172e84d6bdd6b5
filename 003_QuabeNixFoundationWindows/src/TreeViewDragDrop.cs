/*
 * Adds drag-and-drop of items inside a WPF TreeView and lets subscribers veto drags and drops and
 * handle the final drop. A left-button press records a start point. Moving past the system minimum
 * drag distance with the button held hit-tests that point, finds the enclosing TreeViewItem and,
 * if AllowItemDrag permits, starts a Move drag that carries the item's Header. During the drag,
 * DragEnter, DragOver and DragLeave each ask AllowItemDrop about the item under the cursor and
 * either highlight it or refuse the effect. Drop then passes the target item and the data to Drop
 * subscribers.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace QuabeNix.Foundation.Windows
{
    public class TreeViewDragDrop
    {
        /// <summary>
        /// Item whose Background is currently painted as the drop target; ClearHighlightedItem
        /// resets it before each new hit test.
        /// </summary>
        private TreeViewItem _highlightedDropTarget;

        /// <summary>
        /// True while DoDragDrop runs, so mouse moves seen during the drag cannot start a second
        /// drag.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// Null when no press is pending; set on left press and cleared on mouse up or when
        /// keyboard focus leaves the tree.
        /// </summary>
        private Point? _startPoint;

        private TreeView _tree;

        public TreeViewDragDrop()
        {
        }

        public TreeViewDragDrop(TreeView tree)
        {
            Tree = tree;
        }

        internal TreeView Tree
        {
            get => _tree;
            // Unhooks the previous tree first so it stops driving this object. The new value must
            // be non-null because it is used without a check.
            set
            {
                if (_tree != null)
                {
                    Tree.PreviewMouseMove -= Tree_PreviewMouseMove;
                    Tree.PreviewMouseLeftButtonDown -= Tree_PreviewMouseLeftButtonDown;
                    Tree.DragOver -= Tree_DragOver;
                    // DragEnter and DragLeave share the DragOver handler, so the highlight and
                    // effect are recomputed on every boundary crossing.
                    Tree.DragLeave -= Tree_DragOver;
                    Tree.DragEnter -= Tree_DragOver;
                    Tree.Drop -= Tree_Drop;
                    Tree.LostFocus -= Tree_LostFocus;
                    Tree.MouseUp -= Tree_MouseUp;
                }

                _tree = value;

                Tree.AllowDrop = true;
                Tree.PreviewMouseMove += Tree_PreviewMouseMove;
                Tree.PreviewMouseLeftButtonDown += Tree_PreviewMouseLeftButtonDown;
                Tree.DragOver += Tree_DragOver;
                Tree.DragLeave += Tree_DragOver;
                Tree.DragEnter += Tree_DragOver;
                Tree.Drop += Tree_Drop;
                Tree.LostFocus += Tree_LostFocus;
                Tree.MouseUp += Tree_MouseUp;
            }
        }

        private void Tree_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _startPoint = null;
        }

        private void Tree_LostFocus(object sender, RoutedEventArgs e)
        {
            var tree = (TreeView)sender;
            // LostFocus also fires when focus moves between children, so the press is kept while
            // focus is still inside the tree.
            if (!tree.IsKeyboardFocusWithin)
            {
                _startPoint = null;
            }
        }

        public event EventHandler<TreeViewDragEventArgs> AllowItemDrag;
        public event EventHandler<TreeViewDragEventArgs> AllowItemDrop;

        private void ClearHighlightedItem()
        {
            if (_highlightedDropTarget != null)
            {
                _highlightedDropTarget.Background = null;
                _highlightedDropTarget = null;
            }
        }

        public event EventHandler<TreeViewDropEventArgs> Drop;

        protected void OnAllowItemDrag(TreeViewDragEventArgs e)
        {
            if (AllowItemDrag != null)
            {
                AllowItemDrag(this, e);
            }
        }

        protected void OnAllowItemDrop(TreeViewDragEventArgs e)
        {
            if (AllowItemDrop != null)
            {
                AllowItemDrop(this, e);
            }
        }

        protected void OnDrop(TreeViewDropEventArgs e)
        {
            if (Drop != null)
            {
                Drop(this, e);
            }
        }

        private void StartDrag()
        {
            var point = _startPoint;
            if (point is null)
                return;
            // Hit-tests the recorded press position, not the current one, so the dragged item is
            // the one under the initial press.
            var element = Tree.InputHitTest(point.Value) as FrameworkElement;
            var item = ControlExtensions.GetAncestorOrSelf<TreeViewItem>(element);
            if (item is null)
                return;
            var data = new DataObject();
            data.SetData(item.Header);

            var e = new TreeViewDragEventArgs(item, DragDropEffects.Move, data);
            OnAllowItemDrag(e);

            // Allow starts false, so no drag begins unless an AllowItemDrag subscriber sets it to
            // true.
            if (!e.Allow)
            {
                return;
            }

            _isDragging = true;
            // DoDragDrop blocks until the drop completes or is cancelled, which is why the flag is
            // reset on the next line.
            DragDrop.DoDragDrop(Tree, e.DataObject, DragDropEffects.Move);
            _isDragging = false;
        }

        private void Tree_DragOver(object sender, DragEventArgs e)
        {
            ClearHighlightedItem();

            var element = Tree.InputHitTest(e.GetPosition(Tree)) as FrameworkElement;
            var item = ControlExtensions.GetAncestorOrSelf<TreeViewItem>(element);

            // Item is null over empty space; the subscriber still decides whether dropping there
            // is allowed.
            var args = new TreeViewDragEventArgs(item, e.Effects, e.Data);
            OnAllowItemDrop(args);

            if (!args.Allow)
            {
                e.Effects = DragDropEffects.None;
            }
            else if (item != null)
            {
                item.Background = Brushes.LightGreen;
                _highlightedDropTarget = item;
            }

            // Marks the event handled so the effect chosen here is the one reported to the drag
            // source.
            e.Handled = true;
        }

        private void Tree_Drop(object sender, DragEventArgs e)
        {
            ClearHighlightedItem();

            var element = Tree.InputHitTest(e.GetPosition(Tree)) as FrameworkElement;
            // Drop is raised even when the item is null or AllowItemDrop had refused, so
            // subscribers must check both themselves.
            var item = ControlExtensions.GetAncestorOrSelf<TreeViewItem>(element);

            var args = new TreeViewDropEventArgs(item, e.Data);
            OnDrop(args);
        }

        private void Tree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(Tree);
        }

        private void Tree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_startPoint == null || e.LeftButton != MouseButtonState.Pressed || _isDragging)
                return;

            var point = e.GetPosition(Tree);

            // Either axis alone can trigger the drag. For example, with a minimum of 4, a 5-pixel
            // horizontal move starts it, while a 3-pixel move on both axes does not.
            if (Math.Abs(point.X - _startPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(point.Y - _startPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                StartDrag();
            }
        }
    }

    public class TreeViewDragEventArgs : EventArgs
    {
        public TreeViewDragEventArgs(TreeViewItem item, DragDropEffects effects, IDataObject dataObject)
        {
            Item = item;
            Effects = effects;
            DataObject = dataObject;
        }

        /// <summary>
        /// Defaults to false; a handler must set it to true to permit the drag or drop.
        /// </summary>
        public bool Allow { get; set; }

        public IDataObject DataObject { get; private set; }

        public DragDropEffects Effects { get; private set; }

        public TreeViewItem Item { get; private set; }
    }

    public class TreeViewDropEventArgs : EventArgs
    {
        public TreeViewDropEventArgs(TreeViewItem item, IDataObject dataObject)
        {
            Item = item;
            DataObject = dataObject;
        }

        public IDataObject DataObject { get; private set; }

        public TreeViewItem Item { get; private set; }
    }
}
