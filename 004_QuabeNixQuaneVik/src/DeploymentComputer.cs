/*
 * Wraps a remote runner for one target computer of a deployment and exposes the runner's state,
 * progress and error.
 */
using QuabeNix.Foundation;
using QuabeNix.Runner;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  public sealed class DeploymentComputer {
    internal DeploymentComputer(string name, Deployment deployment) {
      Name = name;
      Deployment = deployment;
      Runner = new RemoteRunner(Name, "QuaneVik");
      // The installer's action is added through an 'as' cast, so an action that doesn't implement
      // IRunnerAction adds null.
      Runner.Actions.Add(Deployment.Installer.Action as IRunnerAction);
      // Credentials are passed to the runner only when another account is chosen; otherwise none
      // are set here.
      if (!Deployment.Authentication.UseCurrent) {
        Runner.UserName = Deployment.Authentication.UserName;
        Runner.Password = Deployment.Authentication.Password;
      }
    }

    public Deployment Deployment { get; private set; }

    /// <summary>
    /// Builds a new Error from the runner's error on each read and tags it with the installer name;
    /// the result is null while the runner has no error.
    /// </summary>
    public Error Error {
      get {
        if (Runner.Error == null) return null;
        Error error = new Error(Runner.Error);
        error.Data["Installer"] = Deployment.Installer.Name;
        return error;
      }
    }

    public bool IsFailed { get { return Runner.IsFailed; } }
    public bool IsFinished { get { return Runner.IsFinished; } }
    public bool IsNotRunning { get { return !Runner.IsRunning; } }
    public bool IsRunning { get { return Runner.IsRunning; } }
    public bool IsQueued { get { return Runner.IsQueued; } }
    public bool IsSuccessful { get { return Runner.IsSuccessful; } }
    public string Name { get; private set; }
    private RemoteRunner Runner { get; set; }
    public RunnerStage Stage { get { return Runner.Stage; } }
    public int StagePercent { get { return Runner.StagePercent; } }

    public void Abort() {
      Runner.Abort();
    }

    public void Process() {
      Runner.Process();
    }
  }
}
