using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// A GridView column header that sorts the list view by its column when clicked (again: the other direction).
	/// The sort property is the path of the column's DisplayMemberBinding. The list's one sort description is what
	/// <see cref="UIRegistrySettings.ReadListViewColumns" /> saves and restores.
	/// </summary>
	public class SortableGridViewColumnHeader : GridViewColumnHeader
	{
		protected override void OnClick()
		{
			base.OnClick();

			var binding = Column == null ? null : Column.DisplayMemberBinding as Binding;
			var listView = this.GetAncestor<ListView>();
			if (binding == null || binding.Path == null || listView == null)
			{
				return;
			}

			var view = listView.ItemsSource != null ? CollectionViewSource.GetDefaultView(listView.ItemsSource) : listView.Items;
			var property = binding.Path.Path;
			var direction = view.SortDescriptions.Count == 1 && view.SortDescriptions[0].PropertyName == property && view.SortDescriptions[0].Direction == ListSortDirection.Ascending
				? ListSortDirection.Descending
				: ListSortDirection.Ascending;

			Prompt.ShowWaitPointer();
			view.SortDescriptions.Clear();
			view.SortDescriptions.Add(new SortDescription(property, direction));
		}
	}
}
