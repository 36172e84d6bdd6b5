using QuabeNix.Foundation.Windows;
using System.Windows;
using System.Windows.Input;

namespace QuabeNix.QuaneVik
{
	partial class InstallerWindow
	{
		public InstallerWindow()
		{
			InitializeComponent();
			// Restores the saved window size before the window is shown.
			this.Settings().ReadWindowSize(this);
		}

		// Gets the installer
		private InstallerViewModel Installer
		{
			get { return DataContext as InstallerViewModel; }
		}

		// Closes the window
		private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		// Edits the specified installer in modal
		public static bool EditInstaller(Window owner, InstallerViewModel installer)
		{
			Prompt.ShowWaitPointer();
			var window = new InstallerWindow
			{
				Owner = owner,
				DataContext = installer,
			};
			// ShowDialog returns a nullable bool, so both null and false count as not saved.
			return window.ShowDialog() == true;
		}

		// Can execute the save command
		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Saving stays disabled until the window has loaded and the installer reports it can
			// save.
			e.CanExecute = IsLoaded && Installer.CanSave;
		}

		// Saves the installer
		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close(true);
		}

		// Done loading
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			NameBox.Focus();
		}
	}
}
