using System.Collections.ObjectModel;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// The "All Deployments" node of the tree: every deployment started in this session.
	/// </summary>
	public sealed class AllDeploymentsViewModel : ITreeViewNode
	{
		private readonly ObservableCollection<DeploymentViewModel> _deployments = new ObservableCollection<DeploymentViewModel>();

		public AllDeploymentsViewModel()
		{
			Deployments = new ReadOnlyObservableCollection<DeploymentViewModel>(_deployments);
		}

		public ReadOnlyObservableCollection<DeploymentViewModel> Deployments { get; private set; }

		public string Name
		{
			get { return "All Deployments"; }
		}

		public ITreeViewNode Parent
		{
			get { return null; }
		}

		internal void Add(DeploymentViewModel deployment)
		{
			_deployments.Add(deployment);
		}

		internal void Remove(DeploymentViewModel deployment)
		{
			_deployments.Remove(deployment);
		}
	}
}
