/*
 * Adds attached properties and extension methods to a WPF TreeView whose items are ITreeViewNode
 * objects linked upward through Parent. The three attached properties act in their change
 * callbacks. AutoOpenCommand hooks key and double-click handlers that run a routed command.
 * DeselectOnBlank hooks a mouse handler that clears the selection. DragDrop hands the tree to a
 * TreeViewDragDrop object. The extension methods reach containers through ItemContainerGenerator,
 * which only returns containers already generated, so several methods expand ancestors and call
 * UpdateLayout before looking up a child. TreeItemOf is the shared lookup that ExpandNode,
 * SelectNode, MoveBeforeDelete and ResortItem build on.
 */
namespace QuabeNix.Foundation.Windows
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using QuabeNix.Foundation;
    using QuabeNix.Foundation.Windows;

    public static class TreeViewExtensions
    {
        /// <summary>
        /// A non-null value subscribes the key and double-click handlers, and null unsubscribes
        /// them; the handlers read the current value on each event, so they always run the command
        /// that is set now.
        /// </summary>
        public static readonly DependencyProperty AutoOpenCommandProperty =
            DependencyProperty.RegisterAttached("AutoOpenCommand", typeof(RoutedUICommand), typeof(TreeViewExtensions),
                                                new FrameworkPropertyMetadata(null, AutoOpenCommandChanged));

        /// <summary>
        /// Defaults to false; true subscribes a MouseDown handler, and false removes it again.
        /// </summary>
        public static readonly DependencyProperty DeselectOnBlankProperty =
            DependencyProperty.RegisterAttached("DeselectOnBlank", typeof(bool), typeof(TreeViewExtensions),
                                                new FrameworkPropertyMetadata(false, DeselectOnBlankChanged));

        /// <summary>
        /// Holds a TreeViewDragDrop whose Tree property the change callback points at the owning
        /// TreeView.
        /// </summary>
        public static readonly DependencyProperty DragDropProperty =
             DependencyProperty.RegisterAttached("DragDrop", typeof(TreeViewDragDrop), typeof(TreeViewExtensions),
                                                 new FrameworkPropertyMetadata(null, DragDropChanged));

        #region AutoOpenCommand Property

        private static void AutoOpenCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting this on anything other than a TreeView throws, so a misplaced XAML attribute
            // fails when the value is applied.
            if (!(d is TreeView))
                throw new ArgumentOutOfRangeException("d", "AutoOpenCommand only applies to TreeView");

            var treeView = (TreeView)d;
            if (e.NewValue != null)
            {
                treeView.KeyDown += AutoOpenCommand_KeyDown;
                treeView.PreviewMouseDoubleClick += AutoOpenCommand_PreviewMouseDoubleClick;
            }
            else
            {
                treeView.KeyDown -= AutoOpenCommand_KeyDown;
                treeView.PreviewMouseDoubleClick -= AutoOpenCommand_PreviewMouseDoubleClick;
            }
        }
        /// <summary>
        /// Acts only on Return with both a command and a selected item; the command is executed
        /// with a null parameter and the tree as target, and marking the event handled stops later
        /// KeyDown handlers from seeing that Return.
        /// </summary>
        private static void AutoOpenCommand_KeyDown(object sender, KeyEventArgs e)
        {
            var tree = sender as TreeView;
            if (tree != null)
            {
                var command = GetAutoOpenCommand(tree);
                if (e.Key == Key.Return && command != null && tree.SelectedItem != null)
                {
                    command.Execute(null, tree);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// The preview event runs on the tree before its items. The command runs only when the
        /// point under the mouse lies inside a TreeViewItem, so double-clicks on empty tree area do
        /// nothing.
        /// </summary>
        private static void AutoOpenCommand_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tree = sender as TreeView;
            if (tree != null)
            {
                var command = GetAutoOpenCommand(tree);
                if (command != null)
                {
                    var source = tree.InputHitTest(Mouse.GetPosition(tree)) as FrameworkElement;
                    var item = source.GetAncestorOrSelf<TreeViewItem>();
                    if (item != null)
                    {
                        command.Execute(null, tree);
                        e.Handled = true;
                    }
                }
            }
        }

        #endregion

        #region CollapseAll Method

        /// <summary>
        /// Visits only containers the generator has produced, collapsing each and recursing through
        /// the TreeViewItem overload below.
        /// </summary>
        public static void CollapseAll(this TreeView tree)
        {
            for (var r = 0; r < tree.Items.Count; r++)
            {
                var item = tree.ItemContainerGenerator.ContainerFromIndex(r) as TreeViewItem;    // Get Container
                if (item != null)
                {
                    item.IsExpanded = false;
                    item.UpdateLayout();
                    item.CollapseAll();  // Recursive
                }
            }
        }
        /// <summary>
        /// Same walk one level down; items whose container was never generated are skipped together
        /// with their subtrees.
        /// </summary>
        public static void CollapseAll(this TreeViewItem treeViewItem)
        {
            for (var r = 0; r < treeViewItem.Items.Count; r++)
            {
                var item = treeViewItem.ItemContainerGenerator.ContainerFromIndex(r) as TreeViewItem; // Get Container
                if (item != null)
                {
                    item.IsExpanded = false;
                    item.UpdateLayout();
                    item.CollapseAll();   // Recursive
                }
            }
        }

        #endregion

        #region DeleteNode Method

        /// <summary>
        /// Moves the selection off the selected node and returns that node for the caller to
        /// remove, or returns null when nothing is selected. The next sibling is preferred, then
        /// the previous one. For example, with five siblings, index 2 moves to 3 and index 4 moves
        /// to 3; an only child leaves the selection unchanged.
        /// </summary>
        public static ITreeViewNode MoveBeforeDelete(this TreeView tree)
        {
            var node = tree.SelectedItem as ITreeViewNode;
            if (node == null)
            {
                return null;
            }
            var parent = tree.TreeItemOf(node.Parent);
            // A null parent container means the node is treated as a top-level item, so its index
            // and generator come from the tree itself.
            var index = parent == null ? tree.Items.IndexOf(node) : parent.Items.IndexOf(node);
            var generator = parent == null ? tree.ItemContainerGenerator : parent.ItemContainerGenerator;
            // Past the last sibling this yields no TreeViewItem, which sends the code to the
            // previous sibling.
            var next = generator.ContainerFromIndex(index + 1) as TreeViewItem;
            if (next == null && index > 0)
            {
                next = generator.ContainerFromIndex(index - 1) as TreeViewItem;
            }
            if (next != null && next.DataContext is ITreeViewNode)
            {
                tree.SelectNode(next.DataContext as ITreeViewNode);
            }
            return node;
        }

        /// <summary>
        /// The index is taken before delete runs, because IndexOf can no longer find the node
        /// afterwards. After removal, the same index holds the former next sibling. For example,
        /// deleting index 4 of 5 finds nothing at 4 and falls back to 3.
        /// </summary>
        [Obsolete("Use MoveBeforeDelete instead")]
        public static void DeleteNode(this TreeView tree, ITreeViewNode node, Action delete)
        {
            var parent = tree.TreeItemOf(node.Parent);
            var index = parent == null ? tree.Items.IndexOf(node) : parent.Items.IndexOf(node);
            delete();
            var generator = parent == null ? tree.ItemContainerGenerator : parent.ItemContainerGenerator;
            var item = (generator.ContainerFromIndex(index) ?? generator.ContainerFromIndex(index - 1)) as TreeViewItem;
            if (item != null)
            {
                item.IsSelected = true;
                item.Focus();
                item.BringIntoView();
            }
        }

        #endregion

        #region DeselectAll Method

        /// <summary>
        /// Clears IsSelected on every generated container at every depth, then moves focus to the
        /// tree itself.
        /// </summary>
        public static void DeselectAll(this TreeView tree)
        {
            for (var r = 0; r < tree.Items.Count; r++)
            {
                var item = tree.ItemContainerGenerator.ContainerFromIndex(r) as TreeViewItem;    // Get Container
                if (item != null)
                {
                    item.IsSelected = false;
                    item.DeselectAll();  // Recursive
                }
            }
            tree.Focus();
        }
        public static void DeselectAll(this TreeViewItem treeViewItem)
        {
            for (var r = 0; r < treeViewItem.Items.Count; r++)
            {
                var item = treeViewItem.ItemContainerGenerator.ContainerFromIndex(r) as TreeViewItem; // Get Container
                if (item != null)
                {
                    item.IsSelected = false;
                    item.DeselectAll();   // Recursive
                }
            }
        }

        #endregion

        #region DeselectOnBlank Property

        /// <summary>
        /// Requires a TreeView. The new value goes through MakeBool, and it decides whether
        /// DeselectOnBlank_MouseDown is attached or detached.
        /// </summary>
        private static void DeselectOnBlankChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TreeView))
                throw new ArgumentOutOfRangeException("d", "DeselectOnBlank only applies to TreeView");

            var tree = (TreeView)d;
            if (e.NewValue.MakeBool())
            {
                tree.MouseDown += DeselectOnBlank_MouseDown;
            }
            else
            {
                tree.MouseDown -= DeselectOnBlank_MouseDown;
            }
        }
        /// <summary>
        /// Rechecks the property on each event. It does nothing when nothing is selected or when
        /// the hit test finds no visual.
        /// </summary>
        private static void DeselectOnBlank_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var tree = sender as TreeView;
            if (tree != null && GetDeselectOnBlank(tree))
            {
                if (tree.SelectedItem == null)
                {
                    return;
                }
                var result = VisualTreeHelper.HitTest(tree, Mouse.GetPosition(tree));
                if (result == null || result.VisualHit == null)
                {
                    return;
                }

                // A hit with no TreeViewItem ancestor means the press landed on blank tree area,
                // so the whole tree is deselected.
                var item = result.VisualHit.GetAncestor<TreeViewItem>();
                if (item == null)
                {
                    tree.DeselectAll();
                }
            }
        }

        #endregion

        #region DragDrop Property

        /// <summary>
        /// The new value is bound to this tree first, then the replaced value's Tree is cleared, so
        /// a swapped-out object no longer refers to the tree.
        /// </summary>
        private static void DragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TreeView))
                throw new ArgumentOutOfRangeException("d", "DragDrop only applies to TreeView");

            if (e.NewValue is TreeViewDragDrop)
            {
                ((TreeViewDragDrop)e.NewValue).Tree = (TreeView)d;
            }
            if (e.OldValue is TreeViewDragDrop)
            {
                ((TreeViewDragDrop)e.OldValue).Tree = null;
            }
        }

        #endregion

        #region EnableDeselectOnBlank Method

        /// <summary>
        /// Same blank-area rule as DeselectOnBlank_MouseDown, but added as a lambda with no kept
        /// reference. It cannot be removed, and each call adds another handler.
        /// </summary>
        public static void EnableDeselectOnBlank(this TreeView tree)
        {
            tree.MouseDown += (sender, e) =>
            {
                if (tree.SelectedItem == null)
                {
                    return;
                }
                var result = VisualTreeHelper.HitTest(tree, Mouse.GetPosition(tree));
                if (result == null || result.VisualHit == null)
                {
                    return;
                }

                var item = result.VisualHit.GetAncestor<TreeViewItem>();
                if (item == null)
                {
                    tree.DeselectAll();
                }
            };
        }

        #endregion

        #region ExpandAll Method

        /// <summary>
        /// UpdateLayout after setting IsExpanded makes the item generate its child containers;
        /// without it, ContainerFromIndex in the recursive call would find none and expansion would
        /// stop after one level.
        /// </summary>
        public static void ExpandAll(this TreeView tree)
        {
            for (var r = 0; r < tree.Items.Count; r++)
            {
                var item = tree.ItemContainerGenerator.ContainerFromIndex(r) as TreeViewItem;    // Get Container
                if (item != null)
                {
                    item.IsExpanded = true;
                    item.UpdateLayout();
                    item.ExpandAll();  // Recursive
                }
            }
        }
        /// <summary>
        /// Same expand-then-layout step for each child of a TreeViewItem, recursing to every depth
        /// that generates containers.
        /// </summary>
        public static void ExpandAll(this TreeViewItem treeViewItem)
        {
            for (var r = 0; r < treeViewItem.Items.Count; r++)
            {
                var item = treeViewItem.ItemContainerGenerator.ContainerFromIndex(r) as TreeViewItem; // Get Container
                if (item != null)
                {
                    item.IsExpanded = true;
                    item.UpdateLayout();
                    item.ExpandAll();   // Recursive
                }
            }
        }

        #endregion

        #region ExpandNode Method

        /// <summary>
        /// Recurses up to the root first, so ancestors are expanded top-down before the node's own
        /// container is looked up. For A→B→C, calling ExpandNode(C) expands A, then B, then C, with
        /// a layout pass between levels so each next container exists.
        /// </summary>
        public static void ExpandNode(this TreeView tree, ITreeViewNode node)
        {
            if (node == null)
            {
                return;
            }

            tree.ExpandNode(node.Parent);
            tree.UpdateLayout();
            var item = tree.TreeItemOf(node);
            if (item != null)
            {
                item.IsExpanded = true;
                item.UpdateLayout();
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// The Get and Set pairs below are the static accessors that XAML uses to read and write
        /// the attached properties.
        /// </summary>
        public static RoutedUICommand GetAutoOpenCommand(TreeView element)
        {
            return (RoutedUICommand)element.GetValue(AutoOpenCommandProperty);
        }

        public static bool GetDeselectOnBlank(TreeView element)
        {
            return (bool)element.GetValue(DeselectOnBlankProperty);
        }

        public static TreeViewDragDrop GetDragDrop(TreeView element)
        {
            return (TreeViewDragDrop)element.GetValue(DragDropProperty);
        }

        /// <summary>
        /// Lazy depth-first pre-order walk that yields only expanded children of root and descends
        /// only into those, so an expanded node inside a collapsed one is skipped. root itself is
        /// not yielded, and Cast throws if a child item is not an ITreeViewNode.
        /// </summary>
        public static IEnumerable<ITreeViewNode> GetExpandedDescendents(this TreeView tree, ITreeViewNode root)
        {
            var item = tree.TreeItemOf(root);
            if (item != null)
            {
                foreach (var node in item.Items.Cast<ITreeViewNode>())
                {
                    var container = tree.TreeItemOf(node);
                    if (container != null && container.IsExpanded)
                    {
                        yield return node;

                        foreach (var n in tree.GetExpandedDescendents(node))
                        {
                            yield return n;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an eager list in the same pre-order, starting from the tree's top-level items,
        /// with each expanded root followed by its expanded descendants.
        /// </summary>
        public static IEnumerable<ITreeViewNode> GetExpandedNodes(this TreeView tree)
        {
            var result = new List<ITreeViewNode>();

            foreach (var item in tree.Items.Cast<ITreeViewNode>())
            {
                var container = tree.TreeItemOf(item);
                if (container != null && container.IsExpanded)
                {
                    result.Add(item);
                    result.AddRange(tree.GetExpandedDescendents(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for a top-level node, or when the parent's container has not been
        /// generated.
        /// </summary>
        public static TreeViewItem ParentTreeItemOf(this TreeView tree, ITreeViewNode node)
        {
            if (node.Parent == null)
            {
                return null;
            }
            else
            {
                return tree.TreeItemOf(node.Parent);
            }
        }

        /// <summary>
        /// Re-sorts one node in place by refreshing its parent's ICollectionView, then restores
        /// expansion and selection. It does nothing for a node without a generated container, for a
        /// top-level node, or when the parent's ItemsSource is not an ICollectionView.
        /// </summary>
        public static void ResortItem(this TreeView tree, ITreeViewNode node)
        {
            var item = tree.TreeItemOf(node);
            if (item == null)
            {
                return;
            }

            var selected = item.IsSelected;
            var expanded = item.IsExpanded;

            var parentItem = tree.ParentTreeItemOf(node);
            if (parentItem != null && parentItem.ItemsSource is ICollectionView)
            {
                // Taken from the parent, so it covers expanded siblings too. ToArray forces the
                // lazy walk now, because enumerating after Refresh would read container state as
                // it stands after the refresh.
                var descendents = tree.GetExpandedDescendents(node.Parent).ToArray();

                var view = (ICollectionView)parentItem.ItemsSource;
                view.Refresh();

                // Need to expand the item first
                if (expanded)
                {
                    tree.ExpandNode(node);
                }
                descendents.ForEach(tree.ExpandNode);

                if (selected)
                {
                    tree.SelectNode(node);
                }
            }
        }

        /// <summary>
        /// A null node clears the selection only if something is selected; otherwise a null node
        /// does nothing. A non-null node has its ancestors expanded so its container exists, then
        /// is selected, focused and scrolled into view.
        /// </summary>
        public static void SelectNode(this TreeView tree, ITreeViewNode node)
        {
            if (node == null && tree.SelectedItem != null)
            {
                tree.DeselectAll();
                return;
            }

            if (node != null)
            {
                tree.ExpandNode(node.Parent);
                var item = tree.TreeItemOf(node);
                if (item != null)
                {
                    item.IsSelected = true;
                    item.Focus();
                    item.BringIntoView();
                }
            }
        }

        public static void SetAutoOpenCommand(TreeView element, RoutedUICommand value)
        {
            element.SetValue(AutoOpenCommandProperty, value);
        }

        public static void SetDeselectOnBlank(TreeView element, bool value)
        {
            element.SetValue(DeselectOnBlankProperty, value);
        }

        public static void SetDragDrop(TreeView element, TreeViewDragDrop value)
        {
            element.SetValue(DragDropProperty, value);
        }

        /// <summary>
        /// Like the AutoOpenCommand key handler but with no selection check, so Return runs the
        /// captured command even with nothing selected. The lambda cannot be detached, and each
        /// call adds one more handler.
        /// </summary>
        public static void SetOpenCommand(this TreeView tree, RoutedUICommand command)
        {
            tree.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Return)
                {
                    command.Execute(null, tree);
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// The tree's generator only knows top-level items, so a nested node is found by first
        /// resolving its parent's container and asking that generator. For A→B→C, C fails at tree
        /// level, B resolves through A, and C comes from B; any ungenerated ancestor makes the
        /// result null.
        /// </summary>
        public static TreeViewItem TreeItemOf(this TreeView tree, ITreeViewNode node)
        {
            if (node == null)
            {
                return null;
            }

            var item = tree.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
            if (item == null && node.Parent != null)
            {
                var parent = tree.TreeItemOf(node.Parent);
                if (parent != null)
                {
                    item = parent.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                }
            }

            return item;
        }

        #endregion
    }
}
