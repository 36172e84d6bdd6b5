using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using QuabeNix.GalmeVia.Integration;

namespace QuabeNix.QuaneVik
{
	// The targets of a deployment being edited: typed, imported from a file, or taken from a GalmeVia or QuabeNix collection or
	// from Active Directory; each is looked up in DNS
	partial class TargetsEditor
	{
		private const string TargetFilesFilter = "Target Files (*.xml)|*.xml|All Files (*.*)|*.*";
		private static DnsLookup _dnsLookup;

		public TargetsEditor()
		{
			InitializeComponent();
			List.AddSelectAll();
		}

		private DeploymentViewModel Deployment
		{
			get { return DataContext as DeploymentViewModel; }
		}

		// Adds the computers picked in Active Directory
		private void ActiveDirectoryCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var names = ActiveDirectoryWindow.SelectComputers(this.GetWindow());
			if (names != null) AddTargets(names);
		}

		private void AddItemCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && ComputerNameBox.Text.Trim().IsNotEmpty();
		}

		// Adds the computers typed in the box (separated by commas or semicolons)
		private void AddItemCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			AddTargets(ComputerNameBox.Text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
			ComputerNameBox.Clear();
			ComputerNameBox.Focus();
		}

		// Adds the computers that are not targets yet
		private void AddTargets(IEnumerable<string> names)
		{
			foreach (var target in names.Where(item => item.Trim().IsNotEmpty()).Select(item => new Target(item.Trim())).Distinct())
			{
				if (!Deployment.Targets.Any(item => item.Target.Equals(target))) Deployment.Targets.Add(new TargetViewModel(target));
			}
		}

		private void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && List.SelectedItems.Count > 0;
		}

		// Removes the selected targets
		private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			List.SelectedItems.Cast<TargetViewModel>().ToArray().ForEach(item => Deployment.Targets.Remove(item));
		}

		private void ExportTargetsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && Deployment.Targets.Count > 0;
		}

		// Saves the targets to a file
		private void ExportTargetsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var dialog = new System.Windows.Forms.SaveFileDialog
				{
					Filter = TargetFilesFilter,
					AddExtension = true,
					DefaultExt = "xml",
					OverwritePrompt = true,
					RestoreDirectory = true,
					Title = "Export Targets",
					ValidateNames = true
				};
				this.Settings().ReadFileDialog(dialog, "Targets");
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					Target.Save(Deployment.Targets.Select(item => item.Target), dialog.FileName);
				}
			}
			catch (Exception ex)
			{
				"Unable to export the targets".Warning(ex);
			}
		}

		// Adds the computers of a collection picked in GalmeVia
		private void GalmeViaCollectionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var collection = GalmeViaClient.Current.BrowseCollection(this.GetWindow().GetHandle());
				if (collection != null) AddTargets(collection.GetComputers().Select(item => item.Name));
			}
			catch (GalmeViaNotInstalledException)
			{
				GalmeViaClient.Current.ShowNotInstalledWindow();
			}
			catch (Exception ex)
			{
				"Unable to read the GalmeVia collection".Warning(ex);
			}
		}

		// Adds the computers of a file of targets
		private void ImportTargetsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var dialog = new System.Windows.Forms.OpenFileDialog
				{
					Filter = TargetFilesFilter,
					CheckFileExists = true,
					RestoreDirectory = true,
					Title = "Import Targets",
					ValidateNames = true
				};
				this.Settings().ReadFileDialog(dialog, "Targets");
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					AddTargets(Target.Import(dialog.FileName).Select(item => item.Name));
				}
			}
			catch (Exception ex)
			{
				"Unable to import the targets".Warning(ex);
			}
		}

		// Adds the computers of a collection of QuabeNix, read through BriroTro
		private void QuabeNixCollectionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var collections = RunBriroTro("getcollections").Elements("Collection").OrderBy(item => (string)item.Attribute("Name")).ToArray();
				var index = SelectItemWindow.Select(this.GetWindow(), "QuabeNix Collection", collections.Select(item => (string)item.Attribute("Name")));
				if (index.HasValue)
				{
					AddTargets(RunBriroTro("getcomputers", (string)collections[index.Value].Attribute("CollectionID")).Elements("Computer").Select(item => item.Value));
				}
			}
			catch (Exception ex)
			{
				"Unable to read the QuabeNix collection".Warning(ex);
			}
		}

		// Runs BriroTro.exe, installed beside this program, and reads the XML it prints (after the UTF-8 byte order mark)
		private static XElement RunBriroTro(params string[] arguments)
		{
			var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BriroTro.exe");
			if (!File.Exists(fileName)) throw new FileNotFoundException("BriroTro.exe not found", fileName);
			var info = new ProcessStartInfo(fileName, arguments.JoinWith(" "))
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8
			};
			using (var process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync(); // read both streams at once, so neither pipe fills and blocks BriroTro
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0) throw new InvalidOperationException(error.Result.Trim('\uFEFF', ' ', '\r', '\n'));
				return XElement.Parse(output.TrimStart('\uFEFF'));
			}
		}

		// Looks up the targets added or removed
		private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null) e.NewItems.Cast<TargetViewModel>().ForEach(_dnsLookup.Start);
			if (e.OldItems != null) e.OldItems.Cast<TargetViewModel>().ForEach(_dnsLookup.Stop);
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (_dnsLookup == null) _dnsLookup = new DnsLookup();
			Deployment.Targets.CollectionChanged -= Targets_CollectionChanged;
			Deployment.Targets.CollectionChanged += Targets_CollectionChanged;
			Deployment.Targets.Where(item => item.DnsLookup == null).ForEach(_dnsLookup.Start);
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Deployment.Targets.CollectionChanged -= Targets_CollectionChanged;
		}
	}
}
