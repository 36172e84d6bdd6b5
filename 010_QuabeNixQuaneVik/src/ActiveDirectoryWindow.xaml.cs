using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using QuabeNix.Foundation.Windows.ActiveDirectory;
using QuabeNix.QuaneVik.Preferences;

namespace QuabeNix.QuaneVik
{
	// Connects to a domain (the Active Directory connection of the preferences) and lets the user pick its computers
	partial class ActiveDirectoryWindow
	{
		public ActiveDirectoryWindow()
		{
			InitializeComponent();
			this.Settings().ReadWindowSize(this);
			DomainBox.Text = ADConnectionPreferences.DomainName;
			UserNameBox.Text = ADConnectionPreferences.UserName;
			PasswordBox.Password = ADConnectionPreferences.Password.ToUnsecureString();
			List.AddSelectAll();
		}

		// Connects with the given domain and credentials, keeps them when they work and lists the domain's computers
		private void ConnectButton_Click(object sender, RoutedEventArgs e)
		{
			Prompt.ShowWaitPointer();
			try
			{
				var domain = new DomainViewModel(DomainBox.Text.Trim(), UserNameBox.Text.Trim(), PasswordBox.SecurePassword);
				domain.Connect();
				ADLookup.DataProvider.UpdateDomain(DomainBox.Text.Trim(), UserNameBox.Text.Trim(), PasswordBox.SecurePassword);
				List.ItemsSource = domain.Domain.GetComputers(domain.Domain.Guid, true)
					.Select(item => ADLookup.DisplayHostName ? item.DnsHostName.IfEmpty(item.Name) : item.Name)
					.OrderBy(item => item, StringComparer.CurrentCultureIgnoreCase).ToArray();
			}
			catch (Exception ex)
			{
				"Unable to connect to the domain".Warning(ex);
			}
		}

		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && List.SelectedItems.Count > 0;
		}

		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close(true);
		}

		// Shows the window in modal; returns the computers picked, or null when cancelled
		public static IEnumerable<string> SelectComputers(Window owner)
		{
			var window = new ActiveDirectoryWindow { Owner = owner };
			return window.ShowDialog() == true ? window.List.SelectedItems.Cast<string>().ToArray() : null;
		}
	}
}
