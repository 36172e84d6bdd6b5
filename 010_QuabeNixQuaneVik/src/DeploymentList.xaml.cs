using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using QuabeNix.QuaneVik.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuabeNix.QuaneVik
{
	partial class DeploymentList
	{
		public DeploymentList()
		{
			InitializeComponent();
			this.ShowInstallerMenuVisible = true;
			NameScope.SetNameScope(List.ContextMenu, NameScope.GetNameScope(this));
			if(this.GetIsDesignMode())
				return;
			this.Settings().ReadListViewColumns(List);
			List.AddSelectAll();
		}

		// Gets a value indicating whether any of the selected deployments is running.
		public bool HasRunningDeployments
		{
			get { return SelectedDeployments.Any(item => item.IsRunning); }
		}

		// Gets the selected deployment.
		private DeploymentViewModel SelectedDeployment
		{
			get { return List.SelectedItem as DeploymentViewModel; }
		}

		// Gets the selected deployments.
		private IEnumerable<DeploymentViewModel> SelectedDeployments
		{
			get { return List.SelectedItems.Cast<DeploymentViewModel>(); }
		}

		// Gets or sets a value indicating whether version of computer installer context menu is visible.
		public bool ShowInstallerMenuVisible { get; set; }

		// Can execute the abort command
		private void AbortCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedDeployments.Any(item => item.IsRunning);
		}

		// Cancels all selected deployments
		private void AbortCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Prompt.ShowWaitPointer();
			try
			{
				SelectedDeployments.Where(item => item.IsRunning).ForEach(item => item.AbortAll());
			}
			catch(Exception ex)
			{
				Prompt.Warning(ex);
			}
		}

		// Can execute the delete command
		private void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && List.SelectedItems.Count > 0;
			e.Handled = true;
		}

		private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				int runningDeploymentCount = SelectedDeployments.Count(item => item.IsRunning);
				if(runningDeploymentCount > 0)
				{
					Prompt.Notify("Please wait for running deployments to finish before deleting (or abort them)");
				}
				else
				{
					Prompt.ShowWaitPointer();
					foreach(var item in SelectedDeployments.ToArray())
					{
						item.Delete();
					}
				}
			}
			catch(Exception ex)
			{
				Prompt.Warning(ex);
			}
		}

		private void DeploymentList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if(List.IsCursorInItem())
				Commands.ShowDeploymentStatus.Execute(null, this);
		}

		// Returns a value indicating whether the selected deployment can be duplicated
		private void DuplicateCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			if(!IsLoaded)
				return;
			if(SelectedDeployment == null)
				return;
			e.CanExecute = true;
		}

		// Duplicates the selected deployment
		private void DuplicateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DeploymentViewModel newDeployment = new DeploymentViewModel(SelectedDeployment, false);
			if(DeploymentEditWindow.EditDeployment(this.GetWindow(), newDeployment))
				newDeployment.Save();
		}

		private void List_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Return)
				Commands.ShowDeploymentStatus.Execute(null, this);
		}

		// Returns a value indicating whether the selected deployment can be redone against failed systems
		private void RedeployToFailed_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			if(!IsLoaded)
				return;
			if(SelectedDeployment == null)
				return;
			e.CanExecute = SelectedDeployment.Computers.Any(item => item.IsFailed);
		}

		// Redeploys to failed systems from the selected deployment
		private void RedeployToFailed_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DeploymentViewModel newDeployment = new DeploymentViewModel(SelectedDeployment, true);
			if(DeploymentEditWindow.EditDeployment(this.GetWindow(), newDeployment))
				newDeployment.Save();
		}

		// Can execute the show deployment status command
		private void ShowDeploymentStatusCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && (SelectedDeployment != null || e.Parameter is DeploymentViewModel);
		}

		// Shows the status of the selected deployment
		private void ShowDeploymentStatusCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DeploymentStatusWindow.ShowDeployment(e.Parameter == null ? SelectedDeployment : (DeploymentViewModel)e.Parameter);
		}
	}
}
