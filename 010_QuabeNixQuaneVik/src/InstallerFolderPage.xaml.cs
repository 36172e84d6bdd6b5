using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace QuabeNix.QuaneVik
{
	partial class InstallerFolderPage
	{
		// Constructs an instance of the class
		public InstallerFolderPage()
		{
			InitializeComponent();
			List.AddSelectAll();
		}

		// Gets the folder
		private InstallerFolderViewModel Folder
		{
			get { return (InstallerFolderViewModel)DataContext; }
		}

		// Gets the selected installers
		private IEnumerable<InstallerViewModel> SelectedInstallers
		{
			get { return List.SelectedItems.OfType<InstallerViewModel>(); }
		}

		// Can execute the delete command
		private void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Marked handled so the command does not route further up the tree.
			e.CanExecute = IsLoaded && SelectedInstallers.Any();
			e.Handled = true;
		}

		// Deletes the selected item
		private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			// Deleting is refused while any selected installer has a running deployment.
			if(SelectedInstallers.Any(item => item.HasRunningDeployments))
			{
				Prompt.Notify("All deployments need to be finished before deleting installers");
				return;
			}
			string installerText = Formatting.Plural("this installer", "these installers", SelectedInstallers.Count());
			if(Prompt.Ask("Delete {0}?".FormatWith(installerText), false))
			{
				try
				{
					// SelectedInstallers is a live query over the selection, so it is copied
					// before items are deleted.
					foreach(var item in SelectedInstallers.ToArray())
					{
						item.Delete();
					}
				}
				catch(Exception ex)
				{
					Prompt.Warning(ex);
				}
			}
		}

		// Can execute the deploy now command
		private void DeployNowCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The single-selection commands below rely on this rule, because their handlers call
			// First() on the selection.
			e.CanExecute = IsLoaded && SelectedInstallers.Count() == 1;
		}

		// Deploys the selected installer now
		private void DeployNowCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// The new deployment is saved and its installer reselected in the tree only if the
				// edit window returns true.
				DeploymentViewModel newDeployment = new DeploymentViewModel(SelectedInstallers.First(), new Deployment(SelectedInstallers.First().Installer), QuaneVik.Preferences.AuthenticationPreferences.Authentication);
				if(DeploymentEditWindow.EditDeployment(this.GetWindow(), newDeployment))
				{
					newDeployment.Save();
					App.MainWindow.Tree.SelectNode(SelectedInstallers.First());
				}
			}
			catch(Exception ex)
			{
				Prompt.Warning(ex);
			}
		}

		// Can execute the duplicate command.
		private void DuplicateCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedInstallers.Count() == 1;
		}

		// Duplicates the selected installer
		private void DuplicateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.MainWindow.DuplicateInstaller(SelectedInstallers.First());
		}

		// Can execute the edit installer command
		private void EditInstallerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedInstallers.Count() == 1;
		}

		// Opens the properties of the selected item in context for editing
		private void EditInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.MainWindow.EditInstaller(SelectedInstallers.First());
		}

		// Can execute the export command
		private void ExportInstallersCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedInstallers.Any();
			e.Handled = true;
		}

		// Exports the selected installers to an XML file
		private void ExportInstallersCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			try
			{
				string fileName = App.MainWindow.PromptForExportFileName(Folder.Name);
				// A null file name skips the export.
				if(fileName != null)
				{
					// The root element records the application version and product code alongside
					// each installer's XML.
					XElement xml = new XElement("Installers", new XAttribute("Version", AppInfo.Executing.Version), new XAttribute("ProductCode", AppInfo.Executing.ProductCode)
						, SelectedInstallers.Select(item => item.Installer.ToXml())
					);
					xml.Save(fileName);
				}
			}
			catch(Exception ex)
			{
				Prompt.Warning(ex);
			}
		}

		// Opens the selected installer
		private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The Open command is raised with List as its target, so the page's Open handler runs.
			ApplicationCommands.Open.Execute(null, List);
		}

		// Can execute the open command
		private void OpenInstallerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedInstallers.Count() == 1;
		}

		// Gives focus to the selected installer
		private void OpenInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.MainWindow.Tree.SelectNode(SelectedInstallers.First());
		}
	}
}
