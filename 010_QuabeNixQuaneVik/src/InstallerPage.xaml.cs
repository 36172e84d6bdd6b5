namespace QuabeNix.QuaneVik
{
	// The page of the installer selected in the tree: its details and its deployments
	partial class InstallerPage
	{
		public InstallerPage()
		{
			InitializeComponent();
		}
	}
}
