/*
 * Every public method sends its WPF Clipboard call through Retry, which logs each exception as a
 * warning, waits and repeats the call. Void operations return null so they fit Retry's
 * Func<object> shape. Boolean queries cast the boxed result back to bool.
 */
using System;
using System.Threading;
using System.Windows;

namespace QuabeNix.Foundation.Windows
{
    public static class ClipboardEx
    {
        public static void Clear()
        {
            Retry(() =>
            {
                Clipboard.Clear();
                return null;
            });
        }

        public static bool ContainsData(string format)
        {
            return (bool) Retry(() => Clipboard.ContainsData(format));
        }

        public static bool ContainsText()
        {
            return (bool) Retry(() => Clipboard.ContainsText());
        }

        public static object GetData(string format)
        {
            return Retry(() => Clipboard.GetData(format));
        }

        public static IDataObject GetDataObject()
        {
            return (IDataObject)Retry(Clipboard.GetDataObject);
        }

        public static bool IsEmpty()
        {
            // The whole test, including both GetDataObject calls, counts as one attempt, so a
            // failure in either call repeats all of it.
            return (bool) Retry(() => Clipboard.GetDataObject() == null || Clipboard.GetDataObject().GetFormats().IsEmpty());
        }

        /// <summary>
        /// Calls action until it returns a value, and gives up only when the attempt cap below is
        /// reached.
        /// </summary>
        private static object Retry(Func<object> action)
        {
            int retries = 0;

            while (true)
            {
                try
                {
                    return action();
                }
                catch (Exception e)
                {
                    Log.Current.Warning(e);

                    // retries is compared before it is incremented, so the 12th failure (11 > 10)
                    // rethrows, after 11 sleeps of 100 ms (about 1.1 s); throw; keeps the original
                    // stack trace.
                    if (retries++ > 10)
                        throw;

                    Thread.Sleep(100);
                }
            }
        }

        public static void SetData(string format, object data)
        {
            Retry(() =>
            {
                Clipboard.SetData(format, data);
                return null;
            });
        }

        public static void SetDataObject(object data)
        {
            Retry(() =>
            {
                Clipboard.SetDataObject(data);
                return null;
            });
        }

        public static void SetText(string text)
        {
            Retry(() =>
            {
                Clipboard.SetText(text);
                return null;
            });
        }
    }
}
