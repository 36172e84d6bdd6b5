using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using System.Windows;
using System.Windows.Input;

namespace QuabeNix.QuaneVik
{
	// Asks for the name of an installer or folder
	partial class RenameItemWindow
	{
		public RenameItemWindow()
		{
			InitializeComponent();
		}

		// Closes the window
		private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		// Shows the dialog in modal; returns the new name, or null when cancelled
		public static string EditName(Window owner, string name)
		{
			return EditName(owner, "Rename", name);
		}

		internal static string EditName(Window owner, string title, string name)
		{
			Prompt.ShowWaitPointer();
			var window = new RenameItemWindow { Owner = owner, Title = title };
			window.NameBox.Text = name;
			return window.ShowDialog() == true ? window.NameBox.Text.Trim() : null;
		}

		// Can execute the save command
		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && NameBox.Text.Trim().IsNotEmpty();
		}

		// Accepts the name
		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close(true);
		}

		// Done loading
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			NameBox.SelectAll();
			NameBox.Focus();
		}
	}
}
