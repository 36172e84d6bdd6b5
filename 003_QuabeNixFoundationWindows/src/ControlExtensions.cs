using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// Extension methods for WPF elements, windows, lists, menus, command bindings and drag-and-drop data.
	/// </summary>
	public static class ControlExtensions
	{
		private static readonly DependencyProperty AttachedCommandBindingsProperty = DependencyProperty.RegisterAttached("AttachedCommandBindings", typeof(CommandBinding[]), typeof(ControlExtensions), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Makes ApplicationCommands.SelectAll select every item of the list (when it allows several selected items).
		/// </summary>
		public static void AddSelectAll(this ListBox list)
		{
			list.CommandBindings.RemoveWhere(item => item.Command == ApplicationCommands.SelectAll);
			list.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll,
				(sender, e) => list.SelectAll(),
				(sender, e) => e.CanExecute = list.IsLoaded && list.SelectionMode != SelectionMode.Single && list.Items.Count > 0));
		}

		/// <summary>
		/// Adds the command bindings of the element (e.g. the page shown in the window) to the window, so that the window's menus and
		/// tool bars reach them wherever the focus is. The bindings attached before from another element are removed.
		/// </summary>
		public static void AttachCommandBindingsFrom(this Window window, UIElement element)
		{
			var previous = (CommandBinding[])window.GetValue(AttachedCommandBindingsProperty);
			if (previous != null)
			{
				previous.ForEach(item => window.CommandBindings.Remove(item));
			}
			var bindings = element.CommandBindings.Cast<CommandBinding>().ToArray();
			window.CommandBindings.AddRange(bindings);
			window.SetValue(AttachedCommandBindingsProperty, bindings);
		}

		/// <summary>
		/// Closes a window shown with ShowDialog, giving the dialog result.
		/// </summary>
		public static void Close(this Window window, bool dialogResult)
		{
			window.DialogResult = dialogResult;
		}

		/// <summary>
		/// Moves the window so that it lies on the (virtual) screen.
		/// </summary>
		public static void EnsureOnScreen(this Window window)
		{
			var right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
			var bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
			window.Left = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(window.Left, right - window.ActualWidth));
			window.Top = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(window.Top, bottom - window.ActualHeight));
		}

		/// <summary>
		/// Returns the nearest ancestor of the given type, not the element itself.
		/// </summary>
		public static T GetAncestor<T>(this DependencyObject element) where T : DependencyObject
		{
			return element == null ? null : FindAncestorOrSelf<T>(GetParent(element));
		}

		/// <summary>
		/// Returns the element itself or its nearest ancestor of the given type (visual tree, else logical tree).
		/// </summary>
		public static T GetAncestorOrSelf<T>(this IInputElement element) where T : DependencyObject
		{
			return FindAncestorOrSelf<T>(element as DependencyObject);
		}

		public static bool GetIsDesignMode(this DependencyObject element)
		{
			return DesignerProperties.GetIsInDesignMode(element);
		}

		/// <summary>
		/// Returns the first object of the given type in the data (e.g. the item being dragged).
		/// </summary>
		public static T GetObject<T>(this IDataObject data) where T : class
		{
			return data.GetFormats().Select(data.GetData).OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Returns the settings of the user control or window holding the element.
		/// </summary>
		public static UISettings GetParentSettings(this FrameworkElement element)
		{
			return ((FrameworkElement)element.GetAncestor<UserControl>() ?? element.GetWindow() ?? element).Settings();
		}

		public static Window GetWindow(this DependencyObject element)
		{
			return Window.GetWindow(element);
		}

		public static bool HasObject<T>(this IDataObject data) where T : class
		{
			return data.GetObject<T>() != null;
		}

		public static bool HasObjects(this DataObject data)
		{
			return data.GetFormats().Length > 0;
		}

		/// <summary>
		/// Tells whether the mouse is over an item of the list (not over its header or blank space).
		/// </summary>
		public static bool IsCursorInItem(this ListBox list)
		{
			var element = list.InputHitTest(Mouse.GetPosition(list));
			var item = element == null ? null : element.GetAncestorOrSelf<ListBoxItem>();
			return item != null && ItemsControl.ItemsControlFromItemContainer(item) == list;
		}

		/// <summary>
		/// Gives every menu item with a fixed text header an access key (an underscore before a letter no sibling uses yet).
		/// </summary>
		public static void NormalizeAccelerators(this ItemsControl menu)
		{
			var items = menu.Items.OfType<MenuItem>().Where(item => item.Header is string && !BindingOperations.IsDataBound(item, HeaderedItemsControl.HeaderProperty)).ToList();
			var used = new HashSet<char>(items.Select(item => GetAccessKey((string)item.Header)));
			foreach (var item in items.Where(item => GetAccessKey((string)item.Header) == '\0'))
			{
				var header = (string)item.Header;
				for (var i = 0; i < header.Length; i++)
				{
					if (char.IsLetterOrDigit(header[i]) && used.Add(char.ToUpperInvariant(header[i])))
					{
						item.Header = header.Insert(i, "_");
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes the bindings matching the predicate.
		/// </summary>
		public static void RemoveWhere(this CommandBindingCollection bindings, Func<CommandBinding, bool> predicate)
		{
			bindings.Cast<CommandBinding>().Where(predicate).ToList().ForEach(bindings.Remove);
		}

		/// <summary>
		/// Returns the settings stored for the element's type (see <see cref="UISettings" />).
		/// </summary>
		public static UISettings Settings(this FrameworkElement element)
		{
			return new UISettings(element.GetType());
		}

		/// <summary>
		/// Shows or hides the element; hiding collapses it unless <see cref="VisibilityManager.CollapseOnHideProperty" /> is false.
		/// </summary>
		public static void Show(this UIElement element, bool visible = true)
		{
			element.Visibility = VisibilityManager.GetCollapseOnHide(element) ? visible.ToVisibilityCollapsed() : visible.ToVisibilityHidden();
		}

		public static CollectionViewSource ToSortedCollectionViewSource(this IEnumerable source, string property)
		{
			var result = new CollectionViewSource { Source = source };
			result.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));
			return result;
		}

		private static T FindAncestorOrSelf<T>(DependencyObject element) where T : DependencyObject
		{
			while (element != null && !(element is T))
			{
				element = GetParent(element);
			}
			return (T)element;
		}

		private static char GetAccessKey(string header)
		{
			for (var i = 0; i < header.Length - 1; i++)
			{
				if (header[i] == '_')
				{
					if (header[i + 1] != '_')
					{
						return char.ToUpperInvariant(header[i + 1]);
					}
					i++;
				}
			}
			return '\0';
		}

		private static DependencyObject GetParent(DependencyObject element)
		{
			return (element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
		}
	}
}
