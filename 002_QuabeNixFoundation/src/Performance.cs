/*
 * Times one run of an action with a Stopwatch; if the action throws, no time is returned.
 */
using System;
using System.Diagnostics;

namespace QuabeNix.Foundation {
    public static class Performance {
        public static TimeSpan TimeThis(Action action) {
            var sw = new Stopwatch();

            sw.Start();

            action();

            sw.Stop();

            return sw.Elapsed;
        }
    }
}
