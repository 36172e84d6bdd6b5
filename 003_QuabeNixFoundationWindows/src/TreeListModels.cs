/*
 * Defines event-argument types and the node wrapper behind a tree list. The argument types carry
 * an item, an optional drag/drop data object and a flag for a handler to set. TreeListNode wraps
 * one data item and binds its parent id, id, name, tooltip, sort key and icon one-way from the
 * item, using paths taken from the owning TreeList. A node's children are rebuilt by filtering a
 * node list for entries whose ParentId equals this node's ItemId, and they are exposed through a
 * view sorted by ItemName. A change to a node's name or parent id, once it is initialized, makes
 * the tree re-sort or moves the node between parents and the root list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using JetBrains.Annotations;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// Base for all tree-list event arguments; Item is fixed at construction.
    /// </summary>
    public class TreeListItemArgs : EventArgs
    {
        public TreeListItemArgs(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }

    public class TreeListCanDropArgs : TreeListItemArgs
    {
        /// <summary>
        /// Defaults to false, so a drop is refused unless a handler sets CanDrop to true.
        /// </summary>
        bool canDrop;

        public TreeListCanDropArgs(object item, IDataObject data)
            : base(item)
        {
            Data = data;
        }

        public bool CanDrop
        {
            get { return canDrop; }
            [UsedImplicitly]
            set { canDrop = value; }
        }

        [UsedImplicitly]
        public IDataObject Data { get; private set; }
    }

    public class TreeListCanDragArgs : TreeListItemArgs
    {
        /// <summary>
        /// Defaults to false until a handler sets CanDrag.
        /// </summary>
        bool canDrag;

        public TreeListCanDragArgs(object item)
            : base(item) { }

        public bool CanDrag
        {
            get { return canDrag; }
            [UsedImplicitly]
            set { canDrag = value; }
        }
    }

    public class TreeListCanMoveItemArgs : TreeListItemArgs
    {
        /// <summary>
        /// Defaults to false until a handler sets CanMove.
        /// </summary>
        bool canMove;

        public TreeListCanMoveItemArgs(object item)
            : base(item) { }

        public bool CanMove
        {
            get { return canMove; }
            [UsedImplicitly]
            set { canMove = value; }
        }
    }

    /// <summary>
    /// Adds the proposed target to the move query; the verdict is still the inherited CanMove.
    /// </summary>
    public class TreeListCanMoveItemToArgs : TreeListCanMoveItemArgs
    {
        public TreeListCanMoveItemToArgs(object item, object targetItem)
            : base(item)
        {
            TargetItem = targetItem;
        }

        [UsedImplicitly]
        public object TargetItem { get; private set; }
    }

    /// <summary>
    /// Carries a move request and has no verdict flag.
    /// </summary>
    public class TreeListMoveItemToArgs : TreeListItemArgs
    {
        object targetItem;

        public TreeListMoveItemToArgs(object item, object targetItem)
            : base(item) { TargetItem = targetItem; }

        [UsedImplicitly]
        public object TargetItem
        {
            [UsedImplicitly]
            get { return targetItem; }
            private set { targetItem = value; }
        }
    }

    public class TreeListDropItemArgs : TreeListItemArgs
    {
        public TreeListDropItemArgs(object item, IDataObject data)
            : base(item)
        {
            Data = data;
        }

        [UsedImplicitly]
        public IDataObject Data { get; private set; }
    }

    public class TreeListDragItemArgs : TreeListItemArgs
    {
        public TreeListDragItemArgs(object item, IDataObject data)
            : base(item)
        {
            Data = data;
        }

        [UsedImplicitly]
        public IDataObject Data { get; private set; }
    }

    /// <summary>
    /// The id, parent id and name properties have no public setters, so their values come only from
    /// the one-way bindings to Item.
    /// </summary>
    class TreeListNode : DependencyObject
    {
        static readonly DependencyProperty ItemIconProperty = DependencyProperty.Register("ItemIcon", typeof(ImageSource), typeof(TreeListNode), new FrameworkPropertyMetadata(null));

        static readonly DependencyProperty ItemIdProperty = DependencyProperty.Register("ItemId", typeof(object), typeof(TreeListNode), new FrameworkPropertyMetadata(null));

        static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(object), typeof(TreeListNode), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ItemToolTipProperty = DependencyProperty.Register("ItemToolTip", typeof(string), typeof(TreeListNode), new FrameworkPropertyMetadata(null));

        static readonly DependencyProperty ParentIdProperty = DependencyProperty.Register("ParentId", typeof(object), typeof(TreeListNode), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty SortTypeProperty = DependencyProperty.Register("SortType", typeof(IComparable), typeof(TreeListNode), new FrameworkPropertyMetadata(null));

        public IComparable SortType
        {
            get { return (IComparable)GetValue(SortTypeProperty); }
            set { SetValue(SortTypeProperty, value); }
        }

        /// <summary>
        /// Tree and Item must be assigned before binding, because BindProperty reads Item and
        /// BindIcon reads Tree.
        /// </summary>
        internal TreeListNode(TreeList tree, object item)
        {
            Tree = tree;
            Item = item;
            BindingOperations.ClearAllBindings(this);
            BindProperty(ParentIdProperty, Tree.ParentIdPath);
            BindProperty(ItemIdProperty, Tree.ItemIdPath);
            BindProperty(ItemNameProperty, Tree.NamePath);
            BindProperty(ItemToolTipProperty, Tree.ToolTipPath);
            BindProperty(SortTypeProperty, Tree.SortTypePath);
            BindIcon();
            // Set after the bindings so that OnPropertyChanged ignores the values those bindings
            // push in, before ChildNodes exists.
            Initialized = true;
            ChildNodes = new System.Collections.ObjectModel.ObservableCollection<TreeListNode>();
            ChildrenView = new System.Windows.Data.CollectionViewSource();
            // The children are sorted by ItemName, so a rename must trigger a refresh (see
            // OnPropertyChanged).
            ChildrenView.SortDescriptions.Add(new System.ComponentModel.SortDescription("ItemName", System.ComponentModel.ListSortDirection.Ascending));
            ChildrenView.Source = ChildNodes;
            // Items whose type has the no-lazy-load attribute start as loaded, so ResetChildren
            // never adds a placeholder for them.
            if (Tree.IsLazyLoad && item.GetType().HasCustomAttribute(typeof(TreeListNoLazyLoadAttribute))) IsLazyLoaded = true;
        }

        public System.Collections.ObjectModel.ObservableCollection<TreeListNode> ChildNodes { get; private set; }

        /// <summary>
        /// The sorted view over ChildNodes, not the raw collection.
        /// </summary>
        public System.ComponentModel.ICollectionView Children
        {
            get { return ChildrenView.View; }
        }

        [UsedImplicitly]
        public System.Windows.Data.CollectionViewSource ChildrenView { get; private set; }

        bool Initialized { get; set; }

        public bool IsLazyLoaded { get; set; }

        public object Item { get; private set; }

        [UsedImplicitly]
        public ImageSource ItemIcon
        {
            get { return (ImageSource)GetValue(ItemIconProperty); }
            set { SetValue(ItemIconProperty, value); }
        }

        public object ItemId { get { return GetValue(ItemIdProperty); } }

        [UsedImplicitly]
        public string ItemName { get { return (string)GetValue(ItemNameProperty); } }

        public string ItemToolTip
        {
            get { return (string)GetValue(ItemToolTipProperty); }
            set { SetValue(ItemToolTipProperty, value); }
        }

        public object ParentId { get { return GetValue(ParentIdProperty); } }

        internal TreeListNode ParentNode { get; private set; }

        TreeList Tree { get; set; }

        /// <summary>
        /// Clearing first lets repeated calls replace the old binding. With icons hidden, the
        /// property stays unbound at its null default. A non-null tree-level icon is shared by
        /// every node; otherwise each node reads its own icon through IconPath.
        /// </summary>
        public void BindIcon()
        {
            BindingOperations.ClearBinding(this, ItemIconProperty);
            if (!Tree.IsIconVisible) return;
            if (Tree.ItemIcon != null)
            {
                var binding = new Binding("ItemIcon") { Source = Tree, Mode = BindingMode.OneWay };
                BindingOperations.SetBinding(this, ItemIconProperty, binding);
            }
            else
            {
                BindProperty(ItemIconProperty, Tree.IconPath);
            }
        }

        /// <summary>
        /// If the path does not resolve on Item, the property keeps its null default, so SortType
        /// stays null when SortTypePath does not resolve.
        /// </summary>
        void BindProperty(DependencyProperty property, string path)
        {
            if (Item.TestBindingPath(path))
            {
                var binding = new Binding(path) { Source = Item, Mode = BindingMode.OneWay };
                BindingOperations.SetBinding(this, property, binding);
            }
        }

        /// <summary>
        /// Depth-first search. The null check skips the lazy-load placeholder entry.
        /// </summary>
        public bool ContainsNode(TreeListNode node)
        {
            if (ChildNodes.Contains(node)) return true;
            return ChildNodes.Any(item => item != null && item.ContainsNode(node));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Skips changes raised by the constructor's initial bindings.
            if (!Initialized) return;
            if (e.Property == ItemNameProperty)
            {
                // Re-sorts the sibling list. ParentNode is null for a node that no parent's
                // ResetChildren has yet adopted.
                Tree.RefreshNodeChildren(ParentNode);
            }
            else if (e.Property == ParentIdProperty)
            {
                // No move when the value is unchanged. For example, boxed 5 replaced by boxed 5 is
                // equal by Equals and returns here.
                if (e.NewValue == null && e.OldValue == null) return;
                if (e.NewValue != null && e.OldValue != null && e.NewValue.Equals(e.OldValue)) return;
                // Moves are handled only once the tree has a root list.
                if (Tree.RootNodes != null)
                {
                    // With no old parent, the node was a root and is removed from RootNodes.
                    // Otherwise, refiltering the old parent drops it because its ParentId no
                    // longer matches.
                    var oldParent = Tree.GetNode(e.OldValue);
                    if (oldParent != null) oldParent.ResetChildren(Tree.AllNodes);
                    else Tree.RootNodes.Remove(this);
                    // Refiltering the new parent picks this node up, since its ParentId now equals
                    // that parent's ItemId. With no new parent, the node becomes a root.
                    var newParent = Tree.GetNode(e.NewValue);
                    if (newParent != null) newParent.ResetChildren(Tree.AllNodes);
                    else Tree.RootNodes.Add(this);
                }
            }
        }

        /// <summary>
        /// Replaces the children with every node in the given list whose ParentId equals this
        /// ItemId. Calling ItemId.Equals requires ItemId to be non-null.
        /// </summary>
        public void ResetChildren([NotNull] IEnumerable<TreeListNode> nodes)
        {
            ChildNodes.ResetWith(nodes.Where(item => ItemId.Equals(item.ParentId)));
            // Back-links each child so a later rename refreshes the right sibling list.
            ChildNodes.ForEach(item => item.ParentNode = this);
            // On a lazy tree that is not yet loaded, an empty result becomes a single null
            // placeholder. A non-empty result marks the node as loaded, so later resets never add
            // the placeholder again. For example, a first reset with 0 matches gives [null], and a
            // later reset with 3 matches gives those 3 and sets IsLazyLoaded.
            if (Tree.IsLazyLoad && !IsLazyLoaded)
            {
                if (ChildNodes.Count == 0) ChildNodes.Add(null);
                else IsLazyLoaded = true;
            }
        }

        public override string ToString()
        {
            return "TreeListNode: " + Item;
        }
    }
}
