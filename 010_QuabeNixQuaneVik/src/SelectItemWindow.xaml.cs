using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.QuaneVik
{
	// Lets the user pick one item of a list
	partial class SelectItemWindow
	{
		public SelectItemWindow()
		{
			InitializeComponent();
			this.Settings().ReadWindowSize(this);
		}

		private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (List.IsCursorInItem()) ApplicationCommands.Save.Execute(null, this);
		}

		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && List.SelectedIndex >= 0;
		}

		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close(true);
		}

		// Shows the items in modal; returns the index of the one picked, or null when cancelled
		public static int? Select(Window owner, string title, IEnumerable<string> items)
		{
			Prompt.ShowWaitPointer();
			var window = new SelectItemWindow { Owner = owner, Title = title };
			window.List.ItemsSource = items.ToArray();
			return window.ShowDialog() == true ? window.List.SelectedIndex : (int?)null;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			List.Focus();
		}
	}
}
