using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// Shows the application's message boxes (notes, questions, warnings) and the wait pointer.
	/// </summary>
	public static class Prompt
	{
		private static bool _isWaitPointerShown;

		/// <summary>
		/// Asks a yes/no question; returns true for yes. The default answer is the button that Enter presses.
		/// </summary>
		public static bool Ask(string question, bool defaultAnswer = true)
		{
			return Show(question, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultAnswer ? MessageBoxResult.Yes : MessageBoxResult.No) == MessageBoxResult.Yes;
		}

		/// <summary>
		/// Shows an information message.
		/// </summary>
		public static void Notify(string message)
		{
			Show(message, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
		}

		/// <summary>
		/// Shows the wait pointer until the dispatcher is idle again (the current piece of work is done).
		/// </summary>
		public static void ShowWaitPointer()
		{
			if (_isWaitPointerShown)
			{
				return;
			}
			_isWaitPointerShown = true;
			Mouse.OverrideCursor = Cursors.Wait;
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
			{
				Mouse.OverrideCursor = null;
				_isWaitPointerShown = false;
			}));
		}

		/// <summary>
		/// Shows a warning message.
		/// </summary>
		public static void Warning(string message)
		{
			Show(message, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
		}

		/// <summary>
		/// Logs the exception and shows its messages as a warning (callable as <c>ex.Warning()</c>).
		/// </summary>
		public static void Warning(this Exception ex)
		{
			Log.Current.Warning(ex);
			Warning(ex.GetAllMessages());
		}

		/// <summary>
		/// Logs the exception and shows the message followed by the exception's messages (callable as <c>"text".Warning(ex)</c>).
		/// </summary>
		public static void Warning(this string message, Exception ex)
		{
			Log.Current.Warning(ex, "{0}", message);
			Warning(message + "\r\n\r\n" + ex.GetAllMessages());
		}

		private static MessageBoxResult Show(string text, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult)
		{
			var dispatcher = UIApp.Dispatcher ?? Dispatcher.CurrentDispatcher;
			if (!dispatcher.CheckAccess())
			{
				return (MessageBoxResult)dispatcher.Invoke(new Func<MessageBoxResult>(() => Show(text, buttons, image, defaultResult)));
			}

			Mouse.OverrideCursor = null;
			var caption = AppInfo.Entry.ProductName;
			var owner = UIApp.App.GetActiveWindow();
			return owner != null && owner.IsVisible
				? MessageBox.Show(owner, text, caption, buttons, image, defaultResult)
				: MessageBox.Show(text, caption, buttons, image, defaultResult);
		}
	}
}
