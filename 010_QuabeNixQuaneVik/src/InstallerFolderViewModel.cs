using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// A folder of the installer tree; the root folder (<see cref="InstallerFolder.RootFolder" />) has no parent.
	/// </summary>
	public sealed class InstallerFolderViewModel : TreeNodeViewModel, ITreeViewNode
	{
		private readonly ObservableCollection<TreeNodeViewModel> _children = new ObservableCollection<TreeNodeViewModel>();

		public InstallerFolderViewModel(InstallerFolderViewModel parent, InstallerFolder folder)
		{
			Parent = parent;
			Folder = folder;
			Children = new ListCollectionView(_children) { CustomSort = new Comparer() };
		}

		// Gets the sub-folders and installers, sorted
		public ICollectionView Children { get; private set; }

		public InstallerFolder Folder { get; private set; }

		public override Guid Id
		{
			get { return Folder.Id; }
		}

		public override string Name
		{
			get { return Folder.Name; }
			set
			{
				Folder.Name = value;
				OnPropertyChanged("Name");
			}
		}

		public InstallerFolderViewModel Parent { get; private set; }

		ITreeViewNode ITreeViewNode.Parent
		{
			get { return Parent; }
		}

		internal void AddChild(TreeNodeViewModel child)
		{
			if (!_children.Contains(child)) _children.Add(child);
		}

		// Deletes the (empty) folder
		public void Delete()
		{
			Parent._children.Remove(this);
			ViewModel.SaveDatabaseFile();
		}

		// Adds the folder, its sub-folders and their installers to the export
		public void Export(XElement xml)
		{
			var folders = GetFolders().ToArray();
			xml.Add(folders.Select(item => item.Folder.ToXml()));
			xml.Add(folders.SelectMany(item => item._children.OfType<InstallerViewModel>()).Select(item => item.Installer.ToXml()));
		}

		// Gets the folder and all its sub-folders, each parent before its children
		internal IEnumerable<InstallerFolderViewModel> GetFolders()
		{
			return new[] { this }.Concat(_children.OfType<InstallerFolderViewModel>().SelectMany(item => item.GetFolders()));
		}

		// Gets the parent, its parent and so on up to the root
		public IEnumerable<InstallerFolderViewModel> GetParents()
		{
			for (var parent = Parent; parent != null; parent = parent.Parent)
			{
				yield return parent;
			}
		}

		public void MoveTo(InstallerFolderViewModel folder)
		{
			Parent._children.Remove(this);
			Parent = folder;
			Folder.ParentId = folder.Id;
			Save();
		}

		internal void RemoveChild(TreeNodeViewModel child)
		{
			_children.Remove(child);
		}

		// Adds a new folder to its parent and writes the database
		public void Save()
		{
			Parent.AddChild(this);
			ViewModel.SaveDatabaseFile();
		}
	}
}
