using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// A computer of a running or finished deployment; <see cref="Update" /> reads the engine's state.
	/// </summary>
	public sealed class DeploymentComputerViewModel : ViewModelBase
	{
		private string _state;

		public DeploymentComputerViewModel(DeploymentComputer computer)
		{
			Computer = computer;
			Update();
		}

		public DeploymentComputer Computer { get; private set; }

		public Error Error { get; private set; }

		public bool IsFailed
		{
			get { return Computer.IsFailed; }
		}

		public bool IsFinished
		{
			get { return Computer.IsFinished; }
		}

		public bool IsNotRunning
		{
			get { return Computer.IsNotRunning; }
		}

		public bool IsRunning
		{
			get { return Computer.IsRunning; }
		}

		public bool IsSuccessful
		{
			get { return Computer.IsSuccessful; }
		}

		public string Name
		{
			get { return Computer.Name; }
		}

		// Gets the stage with its percentage, or the result once finished
		public string StageText { get; private set; }

		internal void Update()
		{
			var error = Computer.Error;
			var stageText = Computer.IsFinished
				? (Computer.IsSuccessful ? "Successful" : "Failed")
				: Computer.StagePercent > 0 ? "{0} ({1}%)".FormatWith(Computer.Stage.GetDisplay(), Computer.StagePercent) : Computer.Stage.GetDisplay();
			var state = stageText + "\n" + (error == null ? null : error.Message);
			if (state == _state) return;
			_state = state;
			StageText = stageText;
			Error = error;
			OnPropertyChanged(string.Empty);
		}
	}
}
