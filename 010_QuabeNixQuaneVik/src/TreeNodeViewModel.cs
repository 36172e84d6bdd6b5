using System;
using System.Collections;
using System.ComponentModel;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// An installer folder or installer in the main window's tree.
	/// </summary>
	public abstract class TreeNodeViewModel : ViewModelBase
	{
		protected TreeNodeViewModel()
		{
			PropertyChanged += (sender, e) =>
			{
				var handler = NodePropertyChanged;
				if (handler != null) handler(sender, e);
			};
		}

		/// <summary>
		/// Raised for a property change of any node (the main window re-sorts a renamed node).
		/// </summary>
		internal static event PropertyChangedEventHandler NodePropertyChanged;

		public abstract Guid Id { get; }

		public abstract string Name { get; set; }

		/// <summary>
		/// The order of a folder's children: folders before installers, each by name.
		/// </summary>
		internal sealed class Comparer : IComparer
		{
			public int Compare(object x, object y)
			{
				var order = (x is InstallerViewModel).CompareTo(y is InstallerViewModel);
				return order != 0 ? order : string.Compare(((TreeNodeViewModel)x).Name, ((TreeNodeViewModel)y).Name, StringComparison.CurrentCultureIgnoreCase);
			}
		}
	}
}
