using System;
using System.Collections.ObjectModel;
using System.Linq;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// An installer of the tree with the deployments made of it in this session.
	/// </summary>
	public sealed class InstallerViewModel : TreeNodeViewModel, ITreeViewNode
	{
		private readonly ObservableCollection<DeploymentViewModel> _deployments = new ObservableCollection<DeploymentViewModel>();

		public InstallerViewModel(InstallerFolderViewModel folder, Installer installer)
		{
			Folder = folder;
			Installer = installer;
			Deployments = new ReadOnlyObservableCollection<DeploymentViewModel>(_deployments);
		}

		// Constructs a copy (with a new id) of the installer, to edit or to save as a duplicate
		public InstallerViewModel(InstallerViewModel source)
			: this(source.Folder, new Installer(source.Installer))
		{
		}

		public bool CanSave
		{
			get { return Name.IsNotEmpty(); }
		}

		public ReadOnlyObservableCollection<DeploymentViewModel> Deployments { get; private set; }

		public InstallerFolderViewModel Folder { get; private set; }

		public bool HasRunningDeployments
		{
			get { return _deployments.Any(item => item.IsRunning); }
		}

		public override Guid Id
		{
			get { return Installer.Id; }
		}

		public Installer Installer { get; private set; }

		public override string Name
		{
			get { return Installer.Name; }
			set
			{
				Installer.Name = value;
				OnPropertyChanged("Name");
			}
		}

		ITreeViewNode ITreeViewNode.Parent
		{
			get { return Folder; }
		}

		internal void AddDeployment(DeploymentViewModel deployment)
		{
			_deployments.Add(deployment);
		}

		// Takes the settings of the edited copy, keeping this installer's id
		public void CopyFrom(InstallerViewModel source)
		{
			Installer = new Installer(source.Installer) { Id = Installer.Id };
			OnPropertyChanged(string.Empty);
		}

		// Removes the installer and its (finished) deployments
		public void Delete()
		{
			_deployments.ToArray().ForEach(item => item.Delete());
			Folder.RemoveChild(this);
			ViewModel.AllInstallers.Remove(this);
			ViewModel.SaveDatabaseFile();
		}

		public void MoveTo(InstallerFolderViewModel folder)
		{
			Folder.RemoveChild(this);
			Folder = folder;
			Installer.FolderId = folder.Id;
			Save();
		}

		internal void RemoveDeployment(DeploymentViewModel deployment)
		{
			_deployments.Remove(deployment);
		}

		// Adds a new installer to its folder and writes the database
		public void Save()
		{
			Folder.AddChild(this);
			if (!ViewModel.AllInstallers.Contains(this)) ViewModel.AllInstallers.Add(this);
			ViewModel.SaveDatabaseFile();
		}
	}
}
