/*
 * Runs the main window of an installer manager: a tree of installer folders and installers sits
 * beside a page for the selected node, and routed commands create, edit, rename, duplicate,
 * delete, move, import, export and deploy installers. Most commands act on the tree's current
 * selection, read fresh from Tree.SelectedItem through the Selected* properties, so any step that
 * changes the selection changes what later steps see. New, imported and opened installers go into
 * CurrentInstallerFolder. On load, Refresh fills the tree and restores the expanded folders and
 * last selection that SaveTreeSettings wrote at closing, and only then are startup arguments
 * handled. Splitter position and window size are kept in settings the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using QuabeNix.QuaneVik.Preferences;
using Window = System.Windows.Window;

namespace QuabeNix.QuaneVik
{
	partial class MainWindow : Window
	{
		/// <summary>
		/// When a GUID InstallerId argument is present, a deployment of that installer starts with
		/// the comma-separated targets. Otherwise the first positional argument, or the named
		/// "installer" argument, is opened as a file.
		/// </summary>
		public void ProcessArgs(CommandLineArguments args)
		{
			var installerIdString = args["InstallerId"];
			if (installerIdString.IsGuid())
			{
				var installerId = installerIdString.MakeGuid();
				// The string is split before URL-decoding, so an encoded comma stays inside one
				// target. For example, "a,b%2Cc" gives the targets "a" and "b,c".
				var targets = args["targets"].Split(',');
				StartDeployment(installerId, targets.Select(item => item.UrlDecode()));
				return;
			}
			ShowFile(args.GetEither(0, "installer"));
		}

		public List<string> StartupArguments { get; set; }
		private DefaultPage DefaultPage { get; set; }
		private TreeViewDragDrop DragDrop { get; set; }
		private List<UserControl> Pages { get; set; }
		/// <summary>
		/// This fixed GUID is written as LastSelectedItem when the all-deployments node is
		/// selected, because that node is not looked up by an Id the way folders and installers
		/// are. Refresh compares against it.
		/// </summary>
		private static readonly Guid AllDeploymentsNodeId = new Guid("3E7CBA56-718D-4BD4-88F2-DF4810AB6AA5");
		private InstallerViewModel SelectedInstaller
		{
			get { return SelectedNode as InstallerViewModel; }
		}

		private InstallerFolderViewModel SelectedInstallerFolder
		{
			get { return SelectedNode as InstallerFolderViewModel; }
		}

	    private InstallerFolderViewModel CurrentInstallerFolder
	    {
	        // This is the folder that new, imported and opened installers and new folders go into:
	        // the selected folder, otherwise the selected installer's folder, otherwise the root
	        // folder when nothing is selected or another node is selected.
	        get { return SelectedInstallerFolder ?? (SelectedInstaller != null ? SelectedInstaller.Folder : ViewModel.RootInstallerFolder); }
	    }

		private ITreeViewNode SelectedNode
		{
			get { return Tree.SelectedItem as ITreeViewNode; }
		}

		public MainWindow()
		{
			InitializeComponent();
			this.Settings().ReadWindowSize(this);
			// The stored splitter width defaults to the column's current width, so the layout's
			// own width is used until a value has been saved.
			MainGrid.ColumnDefinitions[0].Width = new GridLength(this.Settings().ReadInt("SplitterPosition", MainGrid.ColumnDefinitions[0].Width.Value.MakeInt()));
			DefaultPage = new DefaultPage();
			DragDrop = new TreeViewDragDrop(Tree);
			DragDrop.AllowItemDrag += DragDrop_AllowItemDrag;
			DragDrop.AllowItemDrop += DragDrop_AllowItemDrop;
			DragDrop.Drop += DragDrop_Drop;
			Pages = new List<UserControl>();
			Tree.EnableDeselectOnBlank();
		}

		private void ClearFinishedCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ViewModel.AllInstallers.Any(item => item.Deployments.Any(deployment => deployment.IsFinished));
		}

		private void ClearFinishedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The count is used only for the confirmation text. Deletion below filters each
			// installer again.
			var count = ViewModel.AllInstallers.Sum(item => item.Deployments.Count(deployment => deployment.IsFinished));
			var message = "Clear {0}?".FormatWith("1 finished deployment".Plural("all {0} finished deployments", count));
			if (Prompt.Ask(message, true))
			{
				foreach (var installer in ViewModel.AllInstallers)
				{
					// The finished deployments are copied to an array first, so the loop does not
					// enumerate a collection that Delete may change.
					var deployments = installer.Deployments.Where(item => item.IsFinished).ToArray();
					deployments.ForEach(item => item.Delete());
				}
			}
		}

		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private UserControl CreatePage()
		{
			// The checks run in order: installer page, then folder page, then the all-deployments
			// page. Any other node, or no selection, gets the single shared DefaultPage instance.
			if (SelectedInstaller != null)
			{
				return new InstallerPage
				{
					DataContext = SelectedInstaller
				};
			}

			if (SelectedInstallerFolder != null)
			{
				return new InstallerFolderPage
				{
					DataContext = SelectedInstallerFolder
				};
			}

			if (SelectedNode == ViewModel.AllDeployments)
				return new AllDeploymentsPage();

			return DefaultPage;
		}

		private void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Before the window has loaded, the handler returns without setting CanExecute, so the
			// command stays disabled.
			if (!IsLoaded) return;
			if (SelectedInstaller != null)
			{
				e.CanExecute = true;
				return;
			}

            if (SelectedInstallerFolder != null)
            {
                // The root folder has no Parent, so it can never be deleted.
                e.CanExecute = SelectedInstallerFolder.Parent != null;
            }
		}

		private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (SelectedInstaller != null)
				{
					if (SelectedInstaller.HasRunningDeployments)
					{
						Prompt.Notify("All deployments need to be finished before deleting this installer");
						return;
					}
					if (Prompt.Ask("Delete this installer?"))
					{
						// The selection is captured before MoveBeforeDelete, because that call
						// changes the tree selection and SelectedInstaller would then point at
						// another node.
						var installer = SelectedInstaller;
						Tree.MoveBeforeDelete();
						installer.Delete();
					}
				}
				else if (SelectedInstallerFolder != null)
				{
					// A folder can be deleted only when it is empty. Its contents are not deleted
					// along with it.
					if (!SelectedInstallerFolder.Children.IsEmpty)
					{
						Prompt.Notify("All installers and folders inside this folder must be deleted first");
						return;
					}

					var folder = SelectedInstallerFolder;
					Tree.MoveBeforeDelete();
					folder.Delete();
				}
				
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private static void DragDrop_AllowItemDrag(object sender, TreeViewDragEventArgs e)
		{
			// Any installer can be dragged. A folder can be dragged only if it is not the root,
			// and then its tree item is put on the drag data.
			if (e.Item.Header is InstallerViewModel)
			{
				e.Allow = true;
				return;
			}
			var header = e.Item.Header as InstallerFolderViewModel;
			if (header != null && header.Parent != null)
			{
				e.Allow = true;
				e.DataObject.SetData(e.Item);
			}
		}

		private static void DragDrop_AllowItemDrop(object sender, TreeViewDragEventArgs e)
		{
			if (e.Item != null)
			{
				var folderViewModel = e.Item.Header as InstallerFolderViewModel;
				if (folderViewModel != null)
				{
					if (e.DataObject.HasObject<InstallerViewModel>())
					{
						// An installer may be dropped on any folder except the one it is already
						// in.
						e.Allow = e.DataObject.GetObject<InstallerViewModel>().Folder != folderViewModel;
					}
					else if (e.DataObject.HasObject<InstallerFolderViewModel>())
					{
						var data = e.DataObject.GetObject<InstallerFolderViewModel>();
						// A folder cannot be dropped on itself or on its current parent. It also
						// cannot be dropped on one of its own descendants: if the target's parents
						// include the dragged folder, the move would put that folder inside its
						// own subtree.
						e.Allow = data != folderViewModel && data.Parent != folderViewModel && !folderViewModel.GetParents().Contains(data);
					}
				}
			}
		}

		private void DragDrop_Drop(object sender, TreeViewDropEventArgs e)
		{
			try
			{
				if (e.Item != null)
				{
					var folderViewModel = e.Item.Header as InstallerFolderViewModel;
					if (folderViewModel != null)
					{

						if (e.DataObject.HasObject<InstallerViewModel>())
						{
							var data = e.DataObject.GetObject<InstallerViewModel>();
							// After the move, the moved node is reselected so it stays visible and
							// selected in its new place.
							data.MoveTo(folderViewModel);
							Tree.SelectNode(data);
						}
						else if (e.DataObject.HasObject<InstallerFolderViewModel>())
						{
							var data = e.DataObject.GetObject<InstallerFolderViewModel>();
							data.MoveTo(folderViewModel);
							Tree.SelectNode(data);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void DuplicateCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedInstaller != null;
		}

		private void DuplicateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (SelectedInstaller != null)
				{
					DuplicateInstaller(SelectedInstaller);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		public void DuplicateInstaller(InstallerViewModel viewModel)
		{
			try
			{
				// The copy constructor builds a separate view model. The copy is saved and
				// selected only if the editor window is confirmed, so cancelling leaves nothing
				// behind.
				var installer = new InstallerViewModel(viewModel);
				installer.Name += " Copy";
				if (InstallerWindow.EditInstaller(this, installer))
				{
					installer.Save();
					Tree.SelectNode(installer);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		public void EditInstaller(InstallerViewModel installer)
		{
			// Editing works on a copy, so cancelling the editor leaves the original unchanged.
			// Only on confirmation are the changes copied back and saved.
			var copy = new InstallerViewModel(installer);
			if (InstallerWindow.EditInstaller(this.GetWindow(), copy))
			{
				try
				{
					installer.CopyFrom(copy);
					installer.Save();
				}
				catch (Exception ex)
				{
					ex.Warning();
				}
			}
		}

		private void EditInstallerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoaded && SelectedInstaller != null;
		}

		private void EditInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			EditInstaller(SelectedInstaller);
		}

		private void Export(InstallerFolderViewModel folder)
		{
			try
			{
				// A null file name means the save dialog was cancelled, and nothing is written.
				var fileName = PromptForExportFileName(folder.Name);
				if (fileName != null)
				{
					// The root element carries the product code and version. Import checks
					// ProductCode and expects this "Installers" root with InstallerFolder and
					// Installer children.
					var xml = new XElement("Installers", new XAttribute("ProductCode", AppInfo.Executing.ProductCode), new XAttribute("Version", AppInfo.Executing.Version));
					folder.Export(xml);
					xml.Save(fileName);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void Export(InstallerViewModel installer)
		{
			try
			{
				var fileName = PromptForExportFileName(installer.Name);
				if (fileName != null)
				{
					// A single installer is saved with its own XML as the root, which Import
					// recognises by the element name "Installer".
					installer.Installer.ToXml().Save(fileName);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void ExportInstallerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Exporting needs an installer or a folder selected. A folder export includes whatever
			// folder.Export writes beneath it.
			e.CanExecute = IsLoaded && (SelectedInstaller != null || SelectedInstallerFolder != null);
		}

		private void ExportInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (SelectedInstaller != null)
			{
				Export(SelectedInstaller);
				return;
			}

			if (SelectedInstallerFolder != null)
			{
				Export(SelectedInstallerFolder);
			}
		}

		private IEnumerable<Guid> GetAllExpandedIds()
		{
			// Only expanded folders under the root are saved, by Id. Refresh expands these again
			// on the next start.
			return Tree.GetExpandedDescendents(ViewModel.RootInstallerFolder).OfType<InstallerFolderViewModel>().Select(item => item.Id);
		}

		private void Import(XElement xml)
		{
			try
			{
				// Any XML root other than "Installer" or "Installers" is silently ignored.
				if (xml == null) throw new InvalidOperationException("The file doesn't contain any installers.");
				if (xml.Name == "Installer")
				{
					PromptProImport(xml);

					var installer = new Installer(xml);
					// Each imported item gets a new Id, so importing the same file twice makes
					// separate copies instead of clashing with existing records.
					installer.Id = Guid.NewGuid();
					installer.FolderId = CurrentInstallerFolder.Id;
					var item = new InstallerViewModel(CurrentInstallerFolder, installer);
					item.Save();
					Tree.SelectNode(item);
				}
				else if (xml.Name == "Installers")
				{
					PromptProImport(xml);

					// idMap maps each folder Id in the file to the new Id it receives. folderMap
					// maps new Ids to the created view models. Both are needed to rebuild the
					// hierarchy under fresh Ids.
					var idMap = new Dictionary<Guid, Guid>();
					var folderMap = new Dictionary<Guid, InstallerFolderViewModel>();
					foreach (var element in xml.Elements("InstallerFolder"))
					{
						var id = element.GetElementValue("Id").MakeGuid();
						// A folder whose Id equals this root folder's Id is skipped. Children that
						// name it as parent then fall back to the root below.
						if (ViewModel.RootInstallerFolder.Id == id) continue;
						var installerFolder = new InstallerFolder(element);
						installerFolder.Id = Guid.NewGuid();
						idMap[id] = installerFolder.Id;
						var parent = ViewModel.RootInstallerFolder;
						// A parent is found only if it appeared earlier in the file. For example,
						// folder A (old id a1) becomes a2 with idMap[a1]=a2, so a later folder B
						// with ParentId a1 resolves to A. If B came before A, B would be placed
						// under the root.
						if (installerFolder.ParentId.HasValue && idMap.ContainsKey(installerFolder.ParentId.Value) && folderMap.ContainsKey(idMap[installerFolder.ParentId.Value]))
						{
							parent = folderMap[idMap[installerFolder.ParentId.Value]];
						}
						installerFolder.ParentId = parent.Id;
						var item = new InstallerFolderViewModel(parent, installerFolder);
						folderMap[item.Id] = item;
						item.Save();
					}

					bool isFirst = true;
					foreach (var element in xml.Elements("Installer"))
					{
						var installer = new Installer(element);
						installer.Id = Guid.NewGuid();
						var folderId = element.GetElementValue("FolderId").MakeGuid();
						var parent = ViewModel.RootInstallerFolder;
						// An installer whose FolderId does not match any imported folder is placed
						// in the root folder, not in the current folder.
						if (idMap.ContainsKey(folderId) && folderMap.ContainsKey(idMap[folderId]))
						{
							parent = folderMap[idMap[folderId]];
						}
						installer.FolderId = parent.Id;
						var item = new InstallerViewModel(parent, installer);
						item.Save();
						// Only the first imported installer is selected, so the tree does not jump
						// through each one.
						if (isFirst)
						{
							Tree.SelectNode(item);
							isFirst = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void ImportInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var dialog = new System.Windows.Forms.OpenFileDialog
				{
					Filter = "ZALVOTO Deploy Installer Files (*.pdqi)|*.pdqi;*.pdqinstaller|All Files (*.*)|*.*",
					AddExtension = true,
					DefaultExt = "pdqi",
					CheckFileExists = true,
					RestoreDirectory = true,
					Title = "Open Installer",
					ValidateNames = true,
					Multiselect = true
				};
				// The dialog's remembered state is restored under the "Browse Installer" key. With
				// Multiselect, each chosen file is passed to ShowFile in turn.
				this.Settings().ReadFileDialog(dialog, "Browse Installer", null);
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					dialog.FileNames.ForEach(ShowFile);
				}
			}
			catch (Exception ex)
			{
				Prompt.Warning("Failed to import installer", ex);
			}
		}

		private void NewInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// A new installer starts with no action. It is saved and selected only if the
				// editor window is confirmed.
				var installer = new Installer((InstallerAction)null);
				installer.FolderId = CurrentInstallerFolder.Id;
				var item = new InstallerViewModel(CurrentInstallerFolder, installer);
				if (InstallerWindow.EditInstaller(this, item))
				{
					item.Save();
					Tree.SelectNode(item);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void NewInstallerFolderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var folder = new InstallerFolder();
				folder.ParentId = CurrentInstallerFolder.Id;
                var viewModel = new InstallerFolderViewModel(CurrentInstallerFolder, folder);
				// The dialog edits the model object that the view model already wraps, so saving
				// the view model stores the entered values.
				if (NewInstallerFolderWindow.EditInstallerFolder(this, folder))
				{
					viewModel.Save();
					Tree.SelectNode(viewModel);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		public string PromptForExportFileName(string defaultName)
		{
			var dialog = new System.Windows.Forms.SaveFileDialog
			{
				Filter = "ZALVOTO Deploy Installer Files (*.pdqi)|*.pdqi;*.pdqinstaller|All Files (*.*)|*.*",
				AddExtension = true,
				DefaultExt = "pdqi",
				OverwritePrompt = true,
				RestoreDirectory = true,
				Title = "Save Installer",
				ValidateNames = true,
				FileName = FileSystem.MakeSafeFileName(defaultName)
			};
			this.Settings().ReadFileDialog(dialog, "Export Installer", null);
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				return dialog.FileName;
			}
			// Callers treat null as a cancelled dialog.
			return null;
		}

		private static void PromptProImport(XElement xml)
		{
			// The notice only warns about lost features. The import still goes ahead whatever the
			// answer.
			if (xml.GetAttribute("ProductCode").MakeString() == "QuaneVikPro")
			{
				Prompt.Notify(
					"This document was exported from ZALVOTO Deploy Pro, it may contain features not available in this version of ZALVOTO Deploy which will be lost.");
			}
		}

		// Fills the tree with the installer folders and all deployments and restores its expanded folders and selection
		private void Refresh()
		{
			Tree.ItemsSource = new ITreeViewNode[] { ViewModel.RootInstallerFolder, ViewModel.AllDeployments };
			// NodePropertyChanged is static, so the handler is removed before it is added. This
			// way repeated Refresh calls keep exactly one subscription.
			TreeNodeViewModel.NodePropertyChanged -= TreeNodeNameChanged;
			TreeNodeViewModel.NodePropertyChanged += TreeNodeNameChanged;
			// The layout is updated before expanding nodes so the tree has generated containers
			// for its top-level items.
			Tree.UpdateLayout();
			Tree.ExpandNode(ViewModel.RootInstallerFolder);
			var expandedIds = this.Settings().ReadGuids("Expanded Nodes", new Guid[0]).ToArray();
			var folders = ViewModel.RootInstallerFolder.GetFolders().ToArray();
			folders.Where(item => expandedIds.Contains(item.Id)).ForEach(Tree.ExpandNode);
			var selectedId = this.Settings().ReadGuid("LastSelectedItem", Guid.Empty);
			// The saved Id is matched against the all-deployments GUID first, then against folders
			// and installers. An empty or unknown Id gives null, so nothing is selected.
			Tree.SelectNode(selectedId == AllDeploymentsNodeId
				? ViewModel.AllDeployments
				: folders.Cast<ITreeViewNode>().Concat(ViewModel.AllInstallers).FirstOrDefault(item => ((TreeNodeViewModel)item).Id == selectedId));
		}

		private void Rename(InstallerFolderViewModel folder)
		{
			var value = RenameItemWindow.EditName(this, folder.Name);
			if (value != null)
			{
				folder.Name = value;
				folder.Save();
			}
		}

		private void Rename(InstallerViewModel installer)
		{
			var value = RenameItemWindow.EditName(this, installer.Name);
			if (value != null)
			{
				installer.Name = value;
				installer.Save();
			}
		}

		private void Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!IsLoaded) return;
			// A node is never both an installer and a folder, so at most one branch sets
			// CanExecute. The root folder cannot be renamed.
			if (SelectedInstaller != null)
			{
				e.CanExecute = true;
			}
            if (SelectedInstallerFolder != null)
			{
                e.CanExecute = SelectedInstallerFolder.Parent != null;
			}
		}

		private void Rename_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (SelectedInstaller != null)
			{
				Rename(SelectedInstaller);
				return;
			}

			if (SelectedInstallerFolder != null)
			{
				Rename(SelectedInstallerFolder);
			}
		}

		private void SaveTreeSettings()
		{
			// Whatever node is selected is written as LastSelectedItem. With no recognised
			// selection the value is deleted, so Refresh selects nothing next time.
			if (SelectedInstaller != null)
			{
				this.Settings().WriteGuid("LastSelectedItem", SelectedInstaller.Id);
			}
			else if (SelectedInstallerFolder != null)
			{
				this.Settings().WriteGuid("LastSelectedItem", SelectedInstallerFolder.Id);
			}
			else if (SelectedNode == ViewModel.AllDeployments)
			{
				this.Settings().WriteGuid("LastSelectedItem", AllDeploymentsNodeId);
			}
			else
			{
				this.Settings().DeleteValue("LastSelectedItem");
			}
			this.Settings().WriteGuids("Expanded Nodes", GetAllExpandedIds());
		}

		private void ShowFile(string fileName)
		{
			try
			{
				// A missing path is ignored without any message, which covers absent or wrong
				// command-line arguments.
				if (!File.Exists(fileName)) return;
				// Installer export files are imported as XML. Any other existing file is wrapped
				// in a package action for a new installer, which is saved only if the editor is
				// confirmed.
				if (Installer.IsZalvotoInstallerFile(fileName))
				{
					try
					{
						Import(File.ReadAllText(fileName).ToXElement());
					}
					catch (Exception ex)
					{
						"There was a problem opening the file:".Warning(ex);
						Log.Current.Error(ex);
					}
					return;
				}
				var installer = new Installer(new InstallerActionPackage()
				{
					FileName = fileName
				});
				installer.FolderId = CurrentInstallerFolder.Id;
				var item = new InstallerViewModel(CurrentInstallerFolder, installer);
				if (InstallerWindow.EditInstaller(this, item))
				{
					item.Save();
					Tree.SelectNode(item);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void ShowInstallerCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = e.Parameter is InstallerViewModel;
		}

		private void ShowInstallerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Tree.SelectNode((InstallerViewModel) e.Parameter);
		}

		private void ShowPreferencesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			PreferencesWindow.ShowWindow(this);
		}

		private void ShowSelectedPage()
		{
			// A page in Pages whose DataContext is the selected item is reused. Otherwise
			// CreatePage builds one, and the page's command bindings are attached to the window so
			// its commands route through it.
			var page = Pages.FirstOrDefault(item => item.DataContext == Tree.SelectedItem) ?? CreatePage();
			this.AttachCommandBindingsFrom(page);
			PageContainer.Children.Clear();
			PageContainer.Children.Add(page);
		}

		private void StartDeployment(Guid installerId, IEnumerable<string> targets)
		{
			// The installer is found by Id among all loaded installers, so this needs Refresh to
			// have run, as it does in Window_Loaded.
			var installer = ViewModel.AllInstallers.FirstOrDefault(item => item.Id == installerId);
			if (installer == null)
			{
				Prompt.Notify("Installer not found");
				return;
			}
			try
			{
				var deployment = new DeploymentViewModel(installer, new Deployment(installer.Installer), AuthenticationPreferences.Authentication);
				// Each target string becomes a Target. The deployment is saved only if the edit
				// window is confirmed, and then its installer is selected.
				deployment.Targets.AddRange(targets.Select(item => new TargetViewModel(new Target(item))));
				if (DeploymentEditWindow.EditDeployment(this.GetWindow(), deployment))
				{
					deployment.Save();
					App.MainWindow.Tree.SelectNode(installer);
				}
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		private void TreeNodeNameChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a Name change re-sorts the node, which keeps siblings in name order after a
			// rename.
			if (e.HasProperty("Name")) Tree.ResortItem((ITreeViewNode)sender);
		}

		private void Tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicking runs the edit command, whose CanExecute allows it only when an
			// installer is selected.
			Commands.EditInstaller.Execute(null, this);
		}

		private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			ShowSelectedPage();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
            var runningDeployments = ViewModel.AllDeployments.Deployments.Where(item => !item.IsFinished).ToArray();
			// No prompt is shown while the session is ending. Otherwise running deployments must
			// be aborted, or closing is cancelled.
			if (!UIApp.IsSessionEnding && runningDeployments.IsNotEmpty())
			{
				if (Prompt.Ask("Deployments are still running, abort them?"))
				{
					Prompt.ShowWaitPointer();
					runningDeployments.ForEach(item => item.AbortAll());
					// After aborting, the window waits up to 10 seconds for every aborted
					// deployment to report finished.
					Threads.WaitFor(TimeSpan.FromSeconds(10), () => runningDeployments.All(item => item.IsFinished));
				}
				else
				{
					e.Cancel = true;
				}
			}
			// The splitter position and tree state are saved even when closing was cancelled
			// above.
			this.Settings().WriteInt("SplitterPosition", MainGrid.ColumnDefinitions[0].Width.Value.MakeInt());
			SaveTreeSettings();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Title = "{0} {1}".FormatWith(AppInfo.Entry.ProductName, UIApp.TitleVersion);
			// The tree is filled before the page is shown and before arguments are processed, so
			// the selection, CurrentInstallerFolder and installer lookups see loaded data.
			Refresh();
			ShowSelectedPage();
			Tree.Focus();
			if (StartupArguments != null && StartupArguments.IsNotEmpty())
			{
				ProcessArgs(new CommandLineArguments(StartupArguments));
			}
		}
	}
}
