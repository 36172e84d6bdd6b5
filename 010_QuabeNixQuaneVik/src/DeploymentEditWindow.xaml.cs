using System.Windows;
using System.Windows.Input;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.QuaneVik
{
	internal partial class DeploymentEditWindow
	{
		public DeploymentEditWindow()
		{
			this.InitializeComponent();
			this.Settings().ReadWindowSize(this);
		}

		private DeploymentViewModel Deployment
		{
			get { return DataContext as DeploymentViewModel; }
		}

		private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		public static bool EditDeployment(Window owner, DeploymentViewModel deployment)
		{
			Prompt.ShowWaitPointer();
			return new DeploymentEditWindow { Owner = owner, DataContext = deployment }.ShowDialog().MakeBool();
		}

		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && Deployment.CanSave;
		}

		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close(true);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			TargetStep.ComputerNameBox.Focus();
		}
	}
}
