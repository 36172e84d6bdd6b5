using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// Shows an error report (product, version and the error with its inner errors) that the user can copy or send
	/// to the web site's <c>error-report</c> page (see <see cref="Documentation.GetUrl" />).
	/// </summary>
	public class ErrorWindow : Window
	{
		private readonly string _report;

		private ErrorWindow(Error error, string title)
		{
			Title = title;
			Width = 600;
			Height = 400;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			_report = "{0} {1}\r\n{2}\r\n\r\n{3}".FormatWith(AppInfo.Entry.ProductName, AppInfo.Entry.VersionText, Environment.OSVersion, error.FullStackTrace);

			var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			buttons.Children.Add(NewButton("_Copy", delegate { ClipboardEx.SetText(_report); }));
			buttons.Children.Add(NewButton("_Send", delegate { Send(); }));
			var closeButton = NewButton("C_lose", delegate { Close(); });
			closeButton.IsCancel = true;
			buttons.Children.Add(closeButton);
			DockPanel.SetDock(buttons, Dock.Bottom);

			var message = new TextBlock { Text = error.Message, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(6) };
			DockPanel.SetDock(message, Dock.Top);

			var panel = new DockPanel();
			panel.Children.Add(buttons);
			panel.Children.Add(message);
			panel.Children.Add(new TextBox
			{
				Text = _report,
				IsReadOnly = true,
				TextWrapping = TextWrapping.NoWrap,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				Margin = new Thickness(6)
			});
			Content = panel;
		}

		/// <summary>
		/// Handler for <see cref="Application.DispatcherUnhandledException" />: logs the exception, shows it in an error report
		/// and keeps the application running.
		/// </summary>
		public static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Log.Current.Error(e.Exception);
			e.Handled = true;
			ShowError(new Error(e.Exception), "{0} Error Report".FormatWith(AppInfo.Entry.ProductName));
		}

		/// <summary>
		/// Shows the report of an error as a dialog over the active window.
		/// </summary>
		public static void ShowError(Error error, string title)
		{
			var window = new ErrorWindow(error, title);
			var owner = UIApp.App.GetActiveWindow();
			if (owner != null && owner.IsVisible)
			{
				window.Owner = owner;
			}
			window.ShowDialog();
		}

		private static Button NewButton(string content, RoutedEventHandler click)
		{
			var button = new Button { Content = content, MinWidth = 75, Margin = new Thickness(6) };
			button.Click += click;
			return button;
		}

		private void Send()
		{
			Prompt.ShowWaitPointer();
			try
			{
				using (var client = new WebClient())
				{
					client.Proxy.Credentials = ProxySettings.Current.Credentials;
					client.Headers[HttpRequestHeader.ContentType] = "text/plain; charset=utf-8";
					client.Encoding = System.Text.Encoding.UTF8;
					client.UploadString(Documentation.GetUrl("error-report", new Dictionary<string, string> { { "title", Title } }), _report);
				}
				Prompt.Notify("The report was sent. Thank you.");
				Close();
			}
			catch (Exception ex)
			{
				"Unable to send the report".Warning(ex);
			}
		}
	}
}
