using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// The view side of the view model: the installer tree read from the database file, written back on every change.
	/// </summary>
	public static partial class ViewModel
	{
		public static AllDeploymentsViewModel AllDeployments { get; } = new AllDeploymentsViewModel();

		public static List<InstallerViewModel> AllInstallers { get; } = new List<InstallerViewModel>();

		public static InstallerFolderViewModel RootInstallerFolder { get; private set; }

		// Reads the database file into the tree; a folder whose parent is not in the file goes to the root, as does an installer
		public static void Load()
		{
			var xml = LoadDatabaseFile();
			RootInstallerFolder = new InstallerFolderViewModel(null, InstallerFolder.RootFolder);
			AllInstallers.Clear();

			var folders = xml.Elements("InstallerFolder").Select(item => new InstallerFolder(item)).Where(item => item.Id != InstallerFolder.RootFolderId)
				.GroupBy(item => item.Id).ToDictionary(item => item.Key, item => item.First());
			var placed = new Dictionary<Guid, InstallerFolderViewModel> { { RootInstallerFolder.Id, RootInstallerFolder } };
			Func<InstallerFolder, InstallerFolderViewModel> place = null;
			place = folder =>
			{
				InstallerFolderViewModel result;
				if (placed.TryGetValue(folder.Id, out result)) return result;
				placed[folder.Id] = null; // being placed: a folder that is its own ancestor ends at the root
				var parent = folder.ParentId.HasValue && folders.ContainsKey(folder.ParentId.Value) ? place(folders[folder.ParentId.Value]) : null;
				result = new InstallerFolderViewModel(parent ?? RootInstallerFolder, folder);
				result.Parent.AddChild(result);
				return placed[folder.Id] = result;
			};
			folders.Values.ForEach(item => place(item));

			foreach (var element in xml.Elements("Installer"))
			{
				var installer = new Installer(element);
				var item = new InstallerViewModel(placed.GetValue(installer.FolderId) ?? RootInstallerFolder, installer);
				item.Folder.AddChild(item);
				AllInstallers.Add(item);
			}
		}

		// Writes the folders (without the implicit root) and the installers to the database file
		internal static void SaveDatabaseFile()
		{
			var xml = new XElement("Installers", new XAttribute("ProductCode", AppInfo.Executing.ProductCode), new XAttribute("Version", AppInfo.Executing.Version),
				RootInstallerFolder.GetFolders().Skip(1).Select(item => item.Folder.ToXml()),
				AllInstallers.Select(item => item.Installer.ToXml()));
			Directory.CreateDirectory(Path.GetDirectoryName(DatabaseFileName));
			xml.Save(DatabaseFileName);
		}
	}
}
