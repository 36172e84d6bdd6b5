/*
 * Describes one deployment of an installer to a set of targets and tracks its progress through its
 * per-computer results. Start puts the deployment on a shared static queue, and OpenAllQueued
 * drains that queue under the same lock. Abort requests go to the shared Abort list rather than
 * acting on the computers directly. The counts and success flags are computed from Computers on
 * each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  public sealed class Deployment {
    private static readonly List<Deployment> QueuedDeployments = new List<Deployment>();

    /// <summary>
    /// Copy constructor: each target becomes a new Target and the credentials are copied, while
    /// Computers, status and times start fresh, as for a new deployment.
    /// </summary>
    public Deployment(Deployment source) : this(source.Installer) {
      Targets.AddRange(source.Targets.Select(item => new Target(item)));
      Authentication.CopyFrom(source.Authentication);
    }

    public Deployment(Installer installer) {
      Installer = installer;
      Targets = new List<Target>();
      Authentication = new Authentication();
      Computers = new DeploymentComputer[0];
      Status = DeploymentStatus.Queued;
      Created = DateTime.Now;
      IsNew = true;
    }

    public Authentication Authentication { get; private set; }
    public int ComputerCount { get { return Computers.Length; } }
    public DeploymentComputer[] Computers { get; internal set; }
    public DateTime Created { get; private set; }
    public int FailedCount { get { return Computers.Count(item => item.IsFailed); } }
    public DateTime? Finished { get; internal set; }
    public int FinishedCount { get { return SuccessfulCount + FailedCount; } }
    public Installer Installer { get; private set; }
    public bool IsFinished { get { return Status == DeploymentStatus.Finished; } }
    public bool IsNew { get; private set; }
    public bool IsQueued { get { return Status == DeploymentStatus.Queued; } }
    /// <summary>
    /// Running means started and not finished, so a deployment that has been started but is still
    /// queued counts as running.
    /// </summary>
    public bool IsRunning { get { return !IsNew && !IsFinished; } }
    public bool IsSuccessful { get { return IsFinished && FailedCount == 0; } }
    public DateTime? Started { get; internal set; }
    public DeploymentStatus Status { get; internal set; }
    public int SuccessfulCount { get { return Computers.Count(item => item.IsSuccessful); } }
    public List<Target> Targets { get; private set; }

    public void Abort(IEnumerable<string> computers) {
      QuaneVik.Abort.Add(this, computers);
    }

    public void AbortAll() {
      Abort(Computers.Select(item => item.Name));
    }

    internal static Deployment[] OpenAllQueued() {
      lock (QueuedDeployments) {
        var items = QueuedDeployments.ToArray();
        QueuedDeployments.Clear();
        return items;
      }
    }

    public void Start() {
      // The computer list is cleared only before the first run; a deployment that has already
      // started keeps its computers.
      if (Started == null) Computers = new DeploymentComputer[0];
      lock (QueuedDeployments) QueuedDeployments.Add(this);
      IsNew = false;
    }
  }
}
