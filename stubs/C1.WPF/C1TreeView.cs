// Stand-in for ComponentOne's C1.WPF.C1TreeView and C1TreeViewItem (C1.WPF.dll, third-party): a tree view whose items are
// C1TreeViewItem containers, over WPF's TreeView (Items, SelectedItem, IsSelected, IsExpanded).
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF
{
    public class C1TreeView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is C1TreeViewItem;
        }
    }

    public class C1TreeViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is C1TreeViewItem;
        }
    }
}
