using System;
using System.Windows;
using System.Windows.Interop;

namespace QuabeNix.Foundation.Windows {
    public static class WindowExtensions {
        /// <summary>
        /// Shows the window as a modal dialog, with the specified owner window.
        /// </summary>
        /// <param name="window">The window to display modally.</param>
        /// <param name="owner">The owner window.</param>
        /// <returns>A <see cref="bool" /> value indicating whether dialog was accepted by user or not.</returns>
        public static bool ShowDialog(this Window window, Window owner) {
            Prompt.ShowWaitPointer();

            if (window != owner) {
                window.Owner = owner;
            }

            return window.ShowDialog().MakeBool();
        }

        public static bool ShowDialog(this Window window, IntPtr? owner) {
            Prompt.ShowWaitPointer();

            WindowInteropHelper helper = new WindowInteropHelper(window);

            if (owner == null) {
                return window.ShowDialog(UIApp.App.GetActiveWindow());
            }
            if (helper.Handle != (IntPtr)owner) {
                helper.Owner = (IntPtr)owner;
            }

            return window.ShowDialog().MakeBool();
        }

        public static bool ShowDialog(this Window window, DependencyObject owner) {
            return window.ShowDialog(owner.GetWindow());
        }

        public static IntPtr GetHandle(this Window window) => new WindowInteropHelper(window).Handle;

        public static void FullyActivate(this Window window) {
            if (window.WindowState == WindowState.Minimized) {
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
            window.Topmost = true;
            window.Activate();
            window.Topmost = false;
            window.Activate();
        }
    }
}
