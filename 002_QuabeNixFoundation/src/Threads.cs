using System;
using System.Diagnostics;
using System.Threading;

namespace QuabeNix.Foundation
{
    public static class Threads
    {
        /// <summary>Starts a named background thread.</summary>
        public static Thread StartBackgroundThread(ThreadStart start, string name)
        {
            var thread = new Thread(start) { IsBackground = true, Name = name };
            thread.Start();
            return thread;
        }

        /// <summary>Polls the condition until it holds or the timeout passes; returns whether it holds.</summary>
        public static bool WaitFor(TimeSpan timeout, Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed >= timeout)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
