/*
 * Runs a background loop that, about once a second, opens queued deployments and wraps each in a
 * DeploymentProcessor. Each pass also starts queued worker delegates as threads, with at most
 * MaxThreads alive at once, drops deployments whose processor is no longer alive, raising
 * DeploymentFinished, and forwards pending aborts. StartThreads only enqueues, and _pendingThreads
 * is the one collection guarded by a lock. Stop ends the loop and then waits until every running
 * deployment has ended.
 */
namespace QuabeNix.QuaneVik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using QuabeNix.Foundation;

    public sealed class MainProcessor
    {
        /// <summary>
        /// Caps live worker threads across all deployments together.
        /// </summary>
        private const int MaxThreads = 8;
        /// <summary>
        /// Caps how many delegates one StartThreads call enqueues; for example, a count of 20
        /// enqueues 8, and a count of 0 or less enqueues none.
        /// </summary>
        private const int MaxThreadsPerDeployment = 8;
        private static readonly TimeSpan DeploymentCheckInterval = TimeSpan.FromSeconds(1);
        private readonly List<Thread> _activeThreads = new List<Thread>();
        private readonly Queue<ThreadStart> _pendingThreads = new Queue<ThreadStart>();
        private readonly List<DeploymentProcessor> _runningDeployments = new List<DeploymentProcessor>();
        private bool _isRunning;
        private Thread _mainThread;

        public bool IsAlive => this._mainThread != null && this._mainThread.IsAlive;

        private void ClearFinishedDeployment(DeploymentProcessor deployment)
        {
            // Status is set before the event so handlers already see Finished.
            deployment.Deployment.Status = DeploymentStatus.Finished;
            this._runningDeployments.Remove(deployment);
            this.OnDeploymentFinished(new DeploymentFinishedArgs(deployment.Deployment));
        }

        private void ClearFinishedDeployments()
        {
            try
            {
                // ToArray takes a snapshot first, because ClearFinishedDeployment removes from the
                // same list and changing it during enumeration would throw.
                this._runningDeployments.Where(item => !item.IsAlive).ToArray().ForEach(this.ClearFinishedDeployment);
            }
            catch (Exception e)
            {
                Log.Current.Error(e);
            }
        }

        internal event EventHandler<DeploymentFinishedArgs> DeploymentFinished;

        private void MainMethod()
        {
            // MinValue makes the first pass poll for queued deployments at once.
            var lastCheck = DateTime.MinValue;

            while (this._isRunning)
            {
                try
                {
                    if (Types.GetElapsed(lastCheck) >= DeploymentCheckInterval)
                    {
                        lastCheck = DateTime.Now;

                        var deployments = Deployment.OpenAllQueued();

                        deployments.ForEach(this.StartDeployment);
                    }

                    this.StartPendingThreads();
                    this.ClearFinishedDeployments();
                    this.ProcessAborts();

                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
                catch (Exception e)
                {
                    Log.Current.Error(e);
                    // After an error the loop backs off ten seconds instead of one.
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                }
            }

            // After Stop, the thread waits for running deployments to end, polling every 100 ms,
            // so Stop's Join returns only when they are all done.
            while (this._runningDeployments.Any(item => item.IsAlive))
            {
                Thread.Sleep(100);
            }
        }

        private void OnDeploymentFinished(DeploymentFinishedArgs e)
        {
            this.DeploymentFinished?.Invoke(this, e);
        }

        private void ProcessAborts()
        {
            try
            {
                foreach (var abort in Abort.GetAll())
                {
                    var deployment =
                        this._runningDeployments.FirstOrDefault(item => item.Deployment == abort.Deployment);

                    // Aborts for deployments not running here are skipped.
                    deployment?.AbortComputers(abort.Computers);
                }
            }
            catch (Exception e)
            {
                Log.Current.Error(e);
            }
        }

        public void Start()
        {
            // Background, so this thread alone doesn't keep the process alive.
            this._mainThread = new Thread(this.MainMethod) { IsBackground = true };
            // Set before the thread starts so MainMethod's loop doesn't exit at once.
            this._isRunning = true;
            this._mainThread.Start();
        }

        private void StartDeployment(Deployment deployment)
        {
            this._runningDeployments.Add(new DeploymentProcessor(this, deployment));
        }

        private void StartPendingThreads()
        {
            // Dead threads are removed first so their slots count as free.
            this._activeThreads.RemoveWhere(item => !item.IsAlive);

            lock (this._pendingThreads)
            {
                // Leftover delegates stay queued until a later pass frees slots.
                while (this._pendingThreads.Count > 0 && this._activeThreads.Count < MaxThreads)
                {
                    var thread = new Thread(this._pendingThreads.Dequeue()) {IsBackground = true};

                    this._activeThreads.Add(thread);
                    thread.Start();
                }
            }
        }

        public void StartThreads(int count, ThreadStart computerProcess)
        {
            lock (this._pendingThreads)
            {
                for (var i = 0; i < Math.Min(count, MaxThreadsPerDeployment); i++)
                {
                    this._pendingThreads.Enqueue(computerProcess);
                }
            }
        }

        public void Stop()
        {
            if (this._isRunning)
            {
                this._isRunning = false;
                this._mainThread.Join();
            }
        }
    }
}
