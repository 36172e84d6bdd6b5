/*
 * Lets the user act on the update that UpdateChecker.Current reports: open its download URL,
 * download it in-app, open signup, or skip that version.
 */
using System;
using System.Windows;

namespace QuabeNix.Foundation.Windows.Updating
{
	internal partial class UpdateCheckWindow : Window
	{
		public UpdateCheckWindow()
		{
			InitializeComponent();
		}

		private void DownloadButton_Click(object sender, RoutedEventArgs e)
		{
			Documentation.OpenUrl(UpdateChecker.Current.DownloadUrl);
		}

		private void InstallButton_Click(object sender, RoutedEventArgs e)
		{
			// The download window takes the same URL and is shown before this window closes, so it
			// stays open on its own.
			new UpdateDownloadWindow(UpdateChecker.Current.DownloadUrl).Show();

			this.Close();
		}

		private void SignupLink_Click(object sender, RoutedEventArgs e)
		{
			Documentation.OpenUpdateSignup();
		}

		private void SkipVersionButton_Click(object sender, RoutedEventArgs e)
		{
			// Marks the offered version as skipped, then closes.
			UpdateChecker.Current.AddSkippedVersion(UpdateChecker.Current.Version);

			this.Close();
		}
	}
}
