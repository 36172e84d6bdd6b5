/*
 * Runs one deployment. The constructor marks it running, builds a computer for each target, queues
 * those computers and asks the main processor for worker threads. Each worker takes computers from
 * the shared queue until the queue is empty, and the last worker to exit sets the finish time. The
 * thread counter and the queue are guarded by locking this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuabeNix.Foundation;

// ReSharper disable CheckNamespace
// ReSharper disable UnusedMember.Global

namespace QuabeNix.QuaneVik {
  internal class DeploymentProcessor {
    internal Deployment Deployment;
    private readonly Queue<DeploymentComputer> _queuedComputers = new Queue<DeploymentComputer>();
    private int _runningThreads;

    internal DeploymentProcessor(MainProcessor processor, Deployment deployment) {
      Deployment = deployment;
      Deployment.Started = DateTime.Now;
      Deployment.Status = DeploymentStatus.Running;
      // Targets whose runner already reports running are dropped, so they never reach the queue.
      Deployment.Computers = Deployment.Targets.Select(item => new DeploymentComputer(item.Name, deployment)).Where(item => item.IsNotRunning).ToArray();
      Deployment.Computers.ForEach(item => _queuedComputers.Enqueue(item));
      // The number of queued computers is passed as the thread count.
      processor.StartThreads(_queuedComputers.Count, ComputerProcess);
    }

    internal bool IsAlive { get { lock (this) return _runningThreads > 0 || _queuedComputers.Count > 0; } }

    internal void AbortComputers(IEnumerable<string> computers) {
      foreach (var computer in computers) {
        var foundComputer = Deployment.Computers.FirstOrDefault(item => item.Name.Equals(computer, StringComparison.CurrentCultureIgnoreCase));
        if (foundComputer != null) foundComputer.Abort();
      }
    }

    private void ComputerProcess() {
      lock (this) _runningThreads++;
      while (true) {
        try {
          var computer = GetNextQueuedComputer();
          if (computer == null) break;
          computer.Process();
        } catch (ThreadAbortException) {
          Thread.ResetAbort();
          break;
        } catch (Exception error) {
          Log.Current.Error(error);
        }
      }
      lock (this) {
        _runningThreads--;
        if (_runningThreads == 0) Deployment.Finished = DateTime.Now;
      }
    }

    private DeploymentComputer GetNextQueuedComputer() {
      lock (this) if (_queuedComputers.Count > 0) return _queuedComputers.Dequeue();
      return null;
    }
  }
}
