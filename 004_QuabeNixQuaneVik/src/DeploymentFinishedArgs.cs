/*
 * Event data that carries the deployment a finish notification refers to.
 */
using System;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  internal sealed class DeploymentFinishedArgs : EventArgs {
    public DeploymentFinishedArgs(Deployment deployment) { Deployment = deployment; }
    public Deployment Deployment { get; private set; }
  }
}
