using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using System.Collections.Generic;
using System.IO;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace QuabeNix.QuaneVik
{
	internal partial class DeploymentStatusWindow
	{
		public DeploymentStatusWindow()
		{
			this.InitializeComponent();
			if (this.GetIsDesignMode())
			{
				return;
			}
			this.Settings().ReadWindowSize(this);
			StatusFilterBox.SelectedIndex = 0;
			this.Settings().ReadListViewColumns(List);
			List.AddSelectAll();
		}

		private ObservableCollection<DeploymentComputerViewModel> Computers
		{
			get;
			set;
		}

		internal DeploymentViewModel Deployment
		{
			get { return (DeploymentViewModel)this.DataContext; }
		}

		private Predicate<DeploymentComputerViewModel> Filter
		{
			get;
			set;
		}

		private IEnumerable<DeploymentComputerViewModel> SelectedComputers
		{
			get { return List.SelectedItems.Cast<DeploymentComputerViewModel>(); }
		}

		private ListCollectionView View
		{
			get { return (ListCollectionView)CollectionViewSource.GetDefaultView(List.ItemsSource); }
		}

		private void AbortDeploymentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && Deployment.Computers != null && Deployment.Status != DeploymentStatus.Finished && (e.Parameter.MakeBool() || SelectedComputers.Any(item => !item.IsFinished));
		}

		private void AbortDeploymentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Prompt.ShowWaitPointer();
			try
			{
				var computers = e.Parameter.MakeBool() ? Deployment.Computers : SelectedComputers;
				Deployment.Abort(computers.Select(item => item.Name));
			}
			catch (Exception ex)
			{
				Prompt.Warning(ex);
			}
		}

		private void ApplyFilter()
		{
			if (!IsLoaded)
			{
				return;
			}

			Prompt.ShowWaitPointer();
			if (GetFilter() == null)
			{
				Filter = null;
				Computers.ResetWith(Deployment.Computers);
				return;
			}

			if (Filter == null)
			{
				foreach (var computer in Computers)
				{
					computer.PropertyChanged += computer_PropertyChanged;
				}
			}
			Filter = GetFilter();
			Computers.ResetWith(Deployment.Computers.Where(item => Filter(item)));
		}

		private void Computers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				Computers.AddRange(e.NewItems.Cast<DeploymentComputerViewModel>());
			}
		}

		private void CopyCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedComputers.IsNotEmpty();
		}

		private void CopyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				ClipboardEx.SetText(GetSelectedComputersText().JoinLines());
			}
			catch (Exception ex)
			{
				Prompt.Warning(ex);
			}
		}

		private void Deployments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null && e.OldItems.Contains(this.Deployment))
			{
				Close();
			}
		}

		private void DiagnoseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && e.Parameter is DeploymentComputerViewModel && ((DeploymentComputerViewModel)e.Parameter).Error != null;
		}

		private void DiagnoseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DiagnoseWindow.Show(this, ((DeploymentComputerViewModel)e.Parameter).Error);
		}

		private void DuplicateFailedButton_Click(object sender, RoutedEventArgs e)
		{
			var newDeployment = new DeploymentViewModel(Deployment, true);
			if (DeploymentEditWindow.EditDeployment(this.GetWindow(), newDeployment))
			{
				newDeployment.Save();
				App.MainWindow.Tree.SelectNode(newDeployment.Installer);
				App.MainWindow.Activate();
			}
		}

		private void ExportComputersCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
            e.CanExecute = IsLoaded && List.Items.Count > 0;
		}

		private void ExportComputersCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialog = new SaveFileDialog
			{
				Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
				AddExtension = true,
				OverwritePrompt = true,
				RestoreDirectory = true,
				Title = "Export Computers",
				ValidateNames = true,
				FileName = FileSystem.MakeSafeFileName("Deployed Computers")
			};
			this.Settings().ReadFileDialog(dialog, "ExportComputers");
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					if (FileSystem.HasExtension(dialog.FileName, "csv"))
					{
						File.WriteAllLines(dialog.FileName, GetSelectedComputersCsv().ToArray());
					}
					else
					{
						File.WriteAllLines(dialog.FileName, GetSelectedComputersText().ToArray());
					}
				}
				catch (Exception ex)
				{
					Prompt.Warning(ex);
				}
			}
		}

		private Predicate<DeploymentComputerViewModel> GetFilter()
		{
			switch (StatusFilterBox.SelectedIndex)
			{
				case 1:
					return item => item.IsNotRunning;
				case 2:
					return item => item.IsRunning;
				case 3:
					return item => item.IsFinished;
				case 4:
					return item => item.IsSuccessful;
				case 5:
					return item => item.IsFailed;
				default:
					return null;
			}
		}

		private IEnumerable<string> GetSelectedComputersCsv()
		{
			var computers = SelectedComputers.IsEmpty() ? Computers : SelectedComputers;
			var lines = new List<string>();
			lines.Add(Formatting.ToCsvLine("Computer", "Status", "Error"));
			lines.AddRange(computers.Select(item => Formatting.ToCsvLine(item.Name, item.StageText, item.Error == null ? "" : item.Error.Message)));
			return lines;
		}

		private IEnumerable<string> GetSelectedComputersText()
		{
			var computers = SelectedComputers.IsEmpty() ? Computers : SelectedComputers;
			var lines = new List<string>();

			var nameLength = Math.Max(computers.Max(item => item.Name.Length), "Computer".Length);
			var statusLength = Math.Max(computers.Max(item => item.StageText.Length), "Status".Length);
			var formatString = "{{0,-{0}}} {{1,-{1}}} {{2}}".FormatWith(nameLength, statusLength);
			lines.Add(Formatting.FormatWith(formatString, "Computer", "Status", "Error"));
			lines.AddRange(computers.Select(item => Formatting.FormatWith(formatString, item.Name, item.StageText, item.Error == null ? "" : item.Error.Message)));
			return lines;
		}

		public static void ShowDeployment(DeploymentViewModel deployment)
		{
			Prompt.ShowWaitPointer();
			var existingWindow = App.Current.Windows.OfType<DeploymentStatusWindow>().FirstOrDefault(item => item.Deployment == deployment);
			if (existingWindow != null)
			{
				existingWindow.Activate();
				return;
			}

			var newWindow = new DeploymentStatusWindow();
			newWindow.DataContext = deployment;
			newWindow.Show();
		}

		private void StatusFilterBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!StatusFilterBox.IsEnabled)
			{
				return;
			}
			ApplyFilter();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Computers = new ObservableCollection<DeploymentComputerViewModel>(this.Deployment.Computers);
			List.ItemsSource = Computers;
            if (Computers.Count < 1)
			{
				((System.Collections.Specialized.INotifyCollectionChanged)Deployment.Computers).CollectionChanged += Computers_CollectionChanged;
			}
            View.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
			((System.Collections.Specialized.INotifyCollectionChanged)Deployment.Installer.Deployments).CollectionChanged += Deployments_CollectionChanged;
		}

		private void computer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Filter == null)
			{
				return;
			}

			var computer = (DeploymentComputerViewModel)sender;
			if (!Filter(computer))
			{
                if (Computers.Contains(computer))
				{
                    Computers.Remove(computer);
				}
			}
			else if (!Computers.Contains(computer))
			{
                Computers.Add(computer);
			}
		}
	}
}
