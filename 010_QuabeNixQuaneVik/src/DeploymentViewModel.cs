using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// A deployment of an installer: its targets and credentials while it is edited, then the engine's progress, which
	/// a UI timer reads every second (the engine's <see cref="QuaneVik.Deployment" /> raises no events).
	/// </summary>
	public sealed class DeploymentViewModel : ViewModelBase
	{
		private readonly ObservableCollection<DeploymentComputerViewModel> _computers = new ObservableCollection<DeploymentComputerViewModel>();
		private DispatcherTimer _timer;

		public DeploymentViewModel(InstallerViewModel installer, Deployment deployment, AuthenticationViewModel authentication)
		{
			Installer = installer;
			Deployment = deployment;
			Deployment.Authentication.CopyFrom(authentication.Authentication);
			Authentication = new AuthenticationViewModel(Deployment.Authentication);
			Targets = new ObservableCollection<TargetViewModel>(Deployment.Targets.Select(item => new TargetViewModel(item)));
			Computers = new ReadOnlyObservableCollection<DeploymentComputerViewModel>(_computers);
		}

		// Constructs a new deployment of the same installer and credentials to the source's targets, or only to its failed computers
		public DeploymentViewModel(DeploymentViewModel source, bool onlyFailed)
			: this(source.Installer, new Deployment(source.Installer.Installer), source.Authentication)
		{
			var names = onlyFailed ? source.Computers.Where(item => item.IsFailed).Select(item => item.Name) : source.Targets.Select(item => item.Name);
			Targets.AddRange(names.Select(item => new TargetViewModel(new Target(item))));
		}

		public AuthenticationViewModel Authentication { get; private set; }

		public bool CanSave
		{
			get { return Targets.Count > 0 && (Authentication.UseCurrent || Authentication.UserName.IsNotEmpty()); }
		}

		public int ComputerCount
		{
			get { return Deployment.ComputerCount; }
		}

		// Gets the computers, empty until the engine starts the deployment
		public ReadOnlyObservableCollection<DeploymentComputerViewModel> Computers { get; private set; }

		public DateTime Created
		{
			get { return Deployment.Created; }
		}

		public Deployment Deployment { get; private set; }

		public int FinishedCount
		{
			get { return Deployment.FinishedCount; }
		}

		public InstallerViewModel Installer { get; private set; }

		public string InstallerName
		{
			get { return Installer.Name; }
		}

		public bool IsFinished
		{
			get { return Deployment.IsFinished; }
		}

		public bool IsRunning
		{
			get { return Deployment.IsRunning; }
		}

		public string ProgressText
		{
			get
			{
				switch (Status)
				{
					case DeploymentStatus.Queued:
						return "Queued";
					case DeploymentStatus.Running:
						return "Running ({0} of {1} finished)".FormatWith(FinishedCount, ComputerCount);
					default:
						return Deployment.IsSuccessful ? "Successful" : "{0} of {1} failed".FormatWith(Deployment.FailedCount, ComputerCount);
				}
			}
		}

		public DeploymentStatus Status
		{
			get { return Deployment.Status; }
		}

		public int TargetCount
		{
			get { return Targets.Count; }
		}

		public ObservableCollection<TargetViewModel> Targets { get; private set; }

		public void Abort(IEnumerable<string> computers)
		{
			Deployment.Abort(computers);
		}

		public void AbortAll()
		{
			Deployment.AbortAll();
		}

		// Removes the deployment from its installer and from all deployments
		public void Delete()
		{
			if (_timer != null) _timer.Stop();
			Installer.RemoveDeployment(this);
			ViewModel.AllDeployments.Remove(this);
		}

		// Adds the deployment to its installer's and to all deployments and hands it to the engine
		public void Save()
		{
			Deployment.Targets.ResetWith(Targets.Select(item => item.Target));
			Installer.AddDeployment(this);
			ViewModel.AllDeployments.Add(this);
			Deployment.Start();
			_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			_timer.Tick += delegate { Update(); };
			_timer.Start();
		}

		private void Update()
		{
			var isFinished = IsFinished; // read first: the engine sets the computers before it finishes
			if (_computers.Count == 0)
			{
				_computers.AddRange(Deployment.Computers.Select(item => new DeploymentComputerViewModel(item)));
			}
			_computers.ForEach(item => item.Update());
			if (isFinished) _timer.Stop();
			OnPropertyChanged(string.Empty);
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
