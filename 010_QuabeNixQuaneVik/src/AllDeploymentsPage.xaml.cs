namespace QuabeNix.QuaneVik
{
	// The page of the "All Deployments" node: every deployment of this session
	partial class AllDeploymentsPage
	{
		public AllDeploymentsPage()
		{
			InitializeComponent();
			DataContext = ViewModel.AllDeployments;
		}
	}
}
