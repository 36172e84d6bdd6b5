using System;
using System.Linq;
using System.Windows;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;
using QuabeNix.Foundation.Windows.ActiveDirectory;
using QuabeNix.Foundation.Windows.Updating;
using QuabeNix.QuaneVik.Preferences;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// QuaneVikConsole.exe: loads the installer database, starts the deployment engine and shows the main window with the
	/// command line (<c>InstallerId=&lt;guid&gt; targets=a,b</c> from the integration server, or an installer file).
	/// </summary>
	public partial class App : Application
	{
		private readonly MainProcessor _processor = new MainProcessor();

		// Gets the main window
		public new static MainWindow MainWindow
		{
			get { return (MainWindow)Current.MainWindow; }
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			_processor.Stop();
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			try
			{
				DispatcherUnhandledException += ErrorWindow.DispatcherUnhandledException;
				UIApp.Initialize(this);
				if (UpdateChecker.Current.IsAutoCheckEnabled) UpdateChecker.Current.Start();
				ADLookup.DataProvider = new ADConnectionDataProvider();
				ViewModel.Load();
				_processor.Start();

				var mainWindow = new MainWindow { StartupArguments = e.Args.ToList() };
				mainWindow.Show();
				ShutdownMode = ShutdownMode.OnMainWindowClose;
			}
			catch (Exception ex)
			{
				"Error starting {0}".FormatWith(AppInfo.Entry.ProductName).Warning(ex);
				Shutdown(-1);
			}
		}
	}
}
