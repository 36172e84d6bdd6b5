using System;
using System.Windows.Threading;

namespace QuabeNix.Foundation.Windows
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Restart a dispatch timer
        /// </summary>
        /// <param name="timer">System.Windows.Threading.DispatcherTimer</param>
        public static void Restart(this DispatcherTimer timer)
        {
            timer.Stop();
            timer.Start();
        }

        public static void SafeInvoke(this Dispatcher dispatcher, Action action)
        {
            // if we are on the right thread, just excute the thing
            if (dispatcher.CheckAccess())
            {
                action.Invoke();
            }
            else
            {
                // get off this thread
                dispatcher.BeginInvoke(action);
            }
        }

        public static void SafeInvoke<T>(this Dispatcher dispatcher, Action<T> action, T value)
        {
            // if we are on the right thread, just excute the thing
            if (dispatcher.CheckAccess())
            {
                action.Invoke(value);
            }
            else
            {
                // get off this thread
                dispatcher.BeginInvoke(action, value);
            }
        }

        public static void SafeInvoke<T1, T2>(this Dispatcher dispatcher, Action<T1, T2> action, T1 value1, T2 value2)
        {
            // if we are on the right thread, just excute the thing
            if (dispatcher.CheckAccess())
            {
                action.Invoke(value1, value2);
            }
            else
            {
                // get off this thread
                dispatcher.BeginInvoke(action, value1, value2);
            }
        }

        public static void SafeInvoke<T1, T2, T3>(this Dispatcher dispatcher, Action<T1, T2, T3> action, T1 value1, T2 value2, T3 value3)
        {
            // if we are on the right thread, just excute the thing
            if (dispatcher.CheckAccess())
            {
                action.Invoke(value1, value2, value3);
            }
            else
            {
                // get off this thread
                dispatcher.BeginInvoke(action, value1, value2, value3);
            }
        }
    }
}
