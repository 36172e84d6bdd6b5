/*
 * Extension methods that walk a C1TreeView depth-first, parent before children, and match nodes by
 * their DataContext. Only entries that are C1TreeViewItem containers are visited, so other entries
 * and their children are skipped. Each public method hands the tree's top-level Items to a private
 * recursive overload of the same name.
 */
namespace QuabeNix.Foundation.Windows
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using C1.WPF;

    public static class C1TreeViewExtensions
    {
        public static void SelectValue(this C1TreeView tree, object item)
        {
            SelectValue(tree.Items, item);
        }


        /// <summary>
        /// Uses == on object, which compares references, so a value that is equal but a different
        /// instance (for example, a separately boxed number) is not selected.
        /// </summary>
        private static void SelectValue(IEnumerable items, object item)
        {
            foreach (var node in items.OfType<C1TreeViewItem>())
            {
                // Assigns to every visited node, so nodes that don't match are deselected rather
                // than left as they were.
                node.IsSelected = node.DataContext == item;
                SelectValue(node.Items, item);
            }
        }

        public static object FindValue(this C1TreeView tree, Predicate<object> predicate)
        {
            return FindValue(tree.Items, predicate);
        }


        /// <summary>
        /// Returns the first match in pre-order. A match whose DataContext is null also returns
        /// null, which callers cannot tell apart from no match.
        /// </summary>
        private static object FindValue(IEnumerable items, Predicate<object> predicate)
        {
            foreach (var node in items.OfType<C1TreeViewItem>())
            {
                if (predicate(node.DataContext))
                    return node.DataContext;

                var res = FindValue(node.Items, predicate);
                // A null result from a subtree means keep searching the remaining siblings.
                if (res != null)
                    return res;
            }

            return null;
        }


        public static void SelectValues(this C1TreeView tree, Predicate<object> predicate)
        {
            SelectValues(tree.Items, predicate);
        }


        private static void SelectValues(IEnumerable items, Predicate<object> predicate)
        {
            foreach (var node in items.OfType<C1TreeViewItem>())
            {
                // Like SelectValue, this sets the flag to true or false on every visited node, so
                // the predicate fully replaces the previous selection.
                node.IsSelected = predicate(node.DataContext);
                SelectValues(node.Items, predicate);
            }
        }


        public static void ExpandValues(this C1TreeView tree, Predicate<object> predicate)
        {
            ExpandValues(tree.Items, predicate);
        }


        private static void ExpandValues(IEnumerable items, Predicate<object> predicate)
        {
            foreach (var node in items.OfType<C1TreeViewItem>())
            {
                // A collapsed parent does not stop the walk, so descendants are still expanded or
                // collapsed by the predicate.
                node.IsExpanded = predicate(node.DataContext);
                ExpandValues(node.Items, predicate);
            }
        }

        public static IEnumerable<object> GetExpandedValues(this C1TreeView tree)
        {
            return GetExpandedValues(tree.Items);
        }


        private static IEnumerable<object> GetExpandedValues(IEnumerable items)
        {
            var res = new List<object>();
            foreach (var node in items.OfType<C1TreeViewItem>())
            {
                if (node.IsExpanded)
                {
                    res.Add(node.DataContext);
                }

                // Children are searched even when their parent is collapsed, so expanded nodes
                // under a collapsed ancestor are still returned.
                res.AddRange(GetExpandedValues(node.Items));
            }
            return res;
        }


        public static object GetSelectedValue(this C1TreeView tree)
        {
            // The cast throws if SelectedItem is not a C1TreeViewItem.
            return tree.SelectedItem == null ? null : ((C1TreeViewItem)tree.SelectedItem).DataContext;
        }
    }
}
