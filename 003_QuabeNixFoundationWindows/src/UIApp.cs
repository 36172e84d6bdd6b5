using QuabeNix.Foundation.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Markup;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// Provides public static helpers for UI applications.
	/// </summary>
	public static class UIApp
	{
		private static readonly Dictionary<object, DispatcherTimer> _autoDispatchTimers = new Dictionary<object, DispatcherTimer>();
		private static bool _showVersionTypeInformation = true;

		private static System.Windows.Application _app;
		/// <summary>
		/// Gets the current application.
		/// </summary>
		public static System.Windows.Application App { get { return _app ?? System.Windows.Application.Current; } }
		/// <summary>
		/// Get the current instance of the application's Dispatcher.
		/// </summary>
		public static Dispatcher Dispatcher { get; private set; }
		/// <summary>
		/// Indicates if the session is ending.
		/// </summary>
		public static bool IsSessionEnding { get; private set; }
		/// <summary>
		/// Gets or sets a value indicating whether to show application version type information.
		/// </summary>
		public static bool ShowVersionTypeInformation { get { return _showVersionTypeInformation; } set { _showVersionTypeInformation = value; App.MainWindow.Title = AppInfo.Entry.ProductName + " " + TitleVersion; } }
		/// <summary>
		/// Gets the version information from the app's entry assembly, either the full version text or only the major and minor version.
		/// </summary>
		public static string TitleVersion { get { return ShowVersionTypeInformation ? AppInfo.Entry.VersionText : "{0}.{1}".FormatWith(AppInfo.Entry.Version.Major, AppInfo.Entry.Version.Minor); } }

		private static void AddCommnadBinding(System.Windows.UIElement window, System.Windows.Input.ICommand command, System.Windows.Input.ExecutedRoutedEventHandler action)
		{
			var binding = new System.Windows.Input.CommandBinding(command);
			binding.Executed += action;
			window.CommandBindings.Add(binding);
		}

		private static void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			IsSessionEnding = true;
		}

		/// <summary>
		/// Invokes the given action on the UI thread after the given interval has elapsed.
		/// Calling again with the same key restarts the wait, so only the last call is dispatched.
		/// </summary>
		/// <param name="key">The unique key indicating the dispatch item.</param>
		/// <param name="interval">The interval to wait before processing the item.</param>
		/// <param name="action">The action to be performed on the UI thread after the provided interval.</param>
		/// <param name="parameters">The parameters to pass to action.</param>
		public static void AutoDispatch
			(object key, TimeSpan interval, Delegate action, params object[] parameters)
		{
			// If we're already doing it we need to cancel that item and restart the timer.
			if (_autoDispatchTimers.ContainsKey(key))
			{
				_autoDispatchTimers[key].Stop();
			}
			// Create, save, and start a timer to indicate when we should actually dispatch.
			// Such that when it's called multiple times, it will only respond to the last occurance.
			var timer = new DispatcherTimer();
			_autoDispatchTimers[key] = timer;
			timer.Interval = interval;
			timer.Tick +=
				delegate
				{
					timer.Stop();
					// If it's still the saved timer, it's the one we should be dispatching.
					// Otherwise it has been replaced by a newer timer and we can ignore it.
					if (ReferenceEquals(_autoDispatchTimers[key], timer))
					{
						_autoDispatchTimers.Remove(key);
						action.DynamicInvoke(parameters);
					}
				};
			timer.Start();
		}

		/// <summary>
		/// Invokes some method on the current UI thread after the given time has elapsed.
		/// </summary>
		/// <param name="timeSpan">The timespan to elapse before we invoke our method on the current Dispatcher.</param>
		/// <param name="method">The method to invoke on the current dispatcher after the given timeSpan has elapsed.</param>
		/// <param name="parameters">The parameters to pass to method when the method is invoked on the UI dispatcher.</param>
		public static void DispatchAfter(TimeSpan timeSpan, Delegate method, params object[] parameters)
		{
			var timer = new DispatcherTimer();
			timer.Interval = timeSpan;
			timer.Tick +=
				delegate
				{
					timer.Stop();
					method.DynamicInvoke(parameters);
				};
			timer.Start();
		}

		/// <summary>
		/// Performs initialization on the UI components of the application and its helper libraries.
		/// </summary>
		public static void Initialize(Application app)
		{
			_app = app;
			Documentation.Initialize(app);

			FocusExtensions.Initialize();

			EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, (RoutedEventHandler)Window_Loaded);
			EventManager.RegisterClassHandler(typeof(System.Windows.Controls.MenuItem), System.Windows.Controls.MenuItem.SubmenuOpenedEvent, (RoutedEventHandler)MenuItem_Opened);
			EventManager.RegisterClassHandler(typeof(System.Windows.Controls.ContextMenu), System.Windows.Controls.ContextMenu.OpenedEvent, (RoutedEventHandler)MenuItem_Opened);
			EventManager.RegisterClassHandler(typeof(System.Windows.Controls.ListBox), Keyboard.PreviewGotKeyboardFocusEvent, (KeyboardFocusChangedEventHandler)ListBox_GotFocus);
			EventManager.RegisterClassHandler(typeof(ToolBar), FrameworkElement.SizeChangedEvent, (SizeChangedEventHandler)ToolBar_SizeChanged);

			try
			{
				// If we don't have a license, this read on our preload assembly will not work, so we just squelch.
				C1DataGridExtensions.Initialize();
			}
			catch (TypeInitializationException tiex)
			{
				if (!(tiex.InnerException is System.IO.FileNotFoundException))
				{
					throw;
				}
			}

			app.SessionEnding += Application_SessionEnding;
			Dispatcher = app.Dispatcher; // Save at app level so we can disptach UI invokes to main dispatcher later.

			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
				new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		private static void ToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var toolbar = sender as System.Windows.Controls.ToolBar;
			if (toolbar != null)
			{
				// 16 is our base, the location across the top of the screen decides what our max size is.
				double toolbarIconSize = toolbar.PointToScreen(new Point(toolbar.ActualWidth, toolbar.ActualHeight)).X;
				toolbarIconSize = (toolbarIconSize / 1024) * 16;
				if (toolbarIconSize < 16)
				{
					toolbarIconSize = 16;
				}
				if (toolbarIconSize > 32)
				{
					toolbarIconSize = 32;
				}
				foreach (var toolbarButton in toolbar.Items.OfType<Button>())
				{
					var image = toolbarButton.Content as System.Windows.Controls.Image;
					if (image != null)
					{
						image.Width = image.Height = toolbarIconSize;
					}
				}
			}
		}

		private static void Window_Closing(object sender, CancelEventArgs e)
		{
			Prompt.ShowWaitPointer();
		}

		private static void MenuItem_Opened(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as System.Windows.Controls.MenuItem;
			if (menuItem != null)
			{
				menuItem.NormalizeAccelerators();
			}

			var contextMenu = sender as System.Windows.Controls.ContextMenu;
			if (contextMenu != null)
			{
				contextMenu.NormalizeAccelerators();
			}
		}

		private static void ListBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private static void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var window = (Window)sender;
			window.Style = App.TryFindResource("StandardWindowStyle") as Style;
			window.Closing += Window_Closing;

			// You'd think we would have pull the commands out to static properties in a class,
			// and use them statically on in all the windows using Window.CommandBindings.Add.
			// But that didn't work. So we register all the commands for each window to switch between
			// each app/window.
			AddCommnadBinding(window, ApplicationCommands.Close,
				(sender2, e2) => window.Close());
			AddCommnadBinding(window, GeneralCommands.HelpBlog,
				(sender2, e2) => Documentation.OpenBlog());
			AddCommnadBinding(window, GeneralCommands.HelpBuyNow,
				(sender2, e2) => Documentation.OpenBuyNow());
			AddCommnadBinding(window, GeneralCommands.HelpTry,
				(sender2, e2) => Documentation.OpenTry());
			AddCommnadBinding(window, GeneralCommands.HelpFeedback,
				(sender2, e2) => Documentation.OpenFeedbackForm());
			AddCommnadBinding(window, GeneralCommands.HelpForums,
				(sender2, e2) => Documentation.OpenForums());
			AddCommnadBinding(window, GeneralCommands.HelpOnlineDocumentation,
				(sender2, e2) => Documentation.OpenOnlineDocumentation());
			AddCommnadBinding(window, GeneralCommands.HelpVideos,
				(sender2, e2) => Documentation.OpenVideos());
		}

		/// <summary>
		/// Closes all windows except for the main window.
		/// </summary>
		/// <returns>True if this was the last open window and the application is exiting, false otherwise.</returns>
		public static bool CloseAllSecondaryWindows()
		{
			App.Windows.OfType<Window>().Where(item => item != App.MainWindow).ForEach(item => item.Close());
			// See if the only window left is the main window, if it is we are exiting.
			return App.Windows.Count == 1;
		}

		/// <summary>
		/// Marks all commands as needing re-evaluation.
		/// </summary>
		public static void UpdateCommands()
		{
			Dispatcher.BeginInvoke(new Action(delegate() { CommandManager.InvalidateRequerySuggested(); }));
		}
	}
}
