namespace QuabeNix.QuaneVik
{
	// The page shown when nothing is selected in the tree
	partial class DefaultPage
	{
		public DefaultPage()
		{
			InitializeComponent();
		}
	}
}
