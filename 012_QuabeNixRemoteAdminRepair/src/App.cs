/*
 * Starts the application and keeps the target computer and credentials in static properties that
 * any window can read. The credentials are taken from the command line first and can be replaced
 * later through SetAuthentication.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Windows;

namespace QuabeNix.RemoteAdminRepair
{
	public partial class App : Application
	{
		public static String ComputerName { get; private set; }
		public static SecureString Password { get; private set; }
		public static String UserName { get; private set; }

		#region Private

		void Application_Startup( Object sender, StartupEventArgs e )
		{
			try
			{
				DispatcherUnhandledException += ErrorWindow.DispatcherUnhandledException;

				ProcessCommandLine( e.Args );

				UIApp.Initialize( this );

				var mainWindow = new MainWindow(); // need to init UI before ShutdownMode
				mainWindow.Show();
				ShutdownMode = ShutdownMode.OnLastWindowClose;
			}
			catch ( SecurityException ex )
			{
				Prompt.Warning("Security error running Remote Admin Repair.\r\nIf running from a network share, copy to the computer and run locally.", ex );
				// Any startup failure shows a warning and exits with code -1.
				Shutdown( -1 );
			}
			catch ( Exception ex )
			{
				Prompt.Warning("Error starting Remote Admin Repair", ex);
				Shutdown( -1 );
			}
		}

		static void ProcessCommandLine( IList<String> args )
		{
			if ( args.Count > 0 )
				ComputerName = args[ 0 ];

			UserName = "{0}\\{1}".FormatWith( Environment.UserDomainName, Environment.UserName );

			if ( args.Count > 2 )
			{
				try
				{
					// Needs at least three arguments: computer, user, and a password protected for
					// the current user. UserName is assigned after decryption, so a failed
					// decryption is only logged and keeps the default user. With exactly two
					// arguments the user name is ignored.
					Password = Encryption.ToSecureString( Encryption.UnprotectForUser( args[ 2 ] ) );
					UserName = args[ 1 ];
				}
				catch ( Exception ex )
				{
					Log.Current.Error(ex);
				}
			}
		}

		/// <summary>
		/// Replaces both credentials together.
		/// </summary>
		public static void SetAuthentication(String userName, SecureString password)
		{
			UserName = userName;
			Password = password;
		}

		#endregion
	}
}
