using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using QuabeNix.Foundation;
using QuabeNix.QuaneVik.Integration;
using Xunit;
using EngineInstaller = QuabeNix.QuaneVik.Installer;
using InstallerFolder = QuabeNix.QuaneVik.InstallerFolder;
using ViewModel = QuabeNix.QuaneVik.ViewModel;

namespace QuabeNix.Tests.QuaneVikIntegration
{
	/// <summary>
	/// The 011 integration server as 005's QuaneVikClient starts it: through the Mono registry's HKLM InstallDir, a folder holding the
	/// built server (and, as QuaneVikConsole.exe, the stand-in of tests/QuaneVikConsoleStandIn), with a database written by 004's ToXml.
	/// </summary>
	public class QuaneVikIntegrationTests
	{
		static readonly List<EngineInstaller> Installers = new List<EngineInstaller>();
		static readonly string InstallDir = Install();

		static string Install()
		{
			var dir = TestEnvironment.NewFolder();
			var bin = AppDomain.CurrentDomain.BaseDirectory;
			foreach( var file in new[] { "QuaneVikIntegrationServer.exe", "QuabeNix.QuaneVik.dll", "QuabeNix.Runner.exe", "QuabeNix.Foundation.dll" } )
				File.Copy( Path.Combine( bin, file ), Path.Combine( dir, file ) );
			File.Copy( Path.Combine( bin, "QuaneVikConsoleStandIn.exe" ), Path.Combine( dir, "QuaneVikConsole.exe" ) );
			using( var key = Registry.LocalMachine.CreateSubKey( @"SOFTWARE\QuabeNix\Deploy" ) )
			{
				key.SetValue( "InstallDir", dir );
				key.Flush(); // Mono writes its registry file later otherwise, after the server has read it.
			}

			// File order gives the integration ids: the sub-folder comes first, so its parent is folder 2; Office has no parent (a null key).
			var office = new InstallerFolder { Name = "Office" };
			var drivers = new InstallerFolder { Name = "Drivers", ParentId = office.Id };
			Installers.Add( new EngineInstaller { Name = "In Root" } );
			Installers.Add( new EngineInstaller { Name = "Word", FolderId = office.Id } );
			Installers.Add( new EngineInstaller { Name = "Printer", FolderId = drivers.Id } );

			Directory.CreateDirectory( Path.GetDirectoryName( ViewModel.DatabaseFileName ) );
			new XElement( "Installers", drivers.ToXml(), office.ToXml(), Installers.Select( item => item.ToXml() ) ).Save( ViewModel.DatabaseFileName );
			return dir;
		}

		class RawClient : QuaneVikClient
		{
			public XElement Send( string command ) { return Run( command ); }
		}

		[Fact]
		public void Client_ReadsFoldersAndInstallersWithTheServersIds()
		{
			var client = new QuaneVikClient();

			Assert.Equal( typeof( ViewModel ).Assembly.GetName().Version, client.ServerVersion );
			Assert.Equal( new[] { "1 2 Drivers", "2  Office" }, client.GetAllFolders().Select( item => "{0} {1} {2}".FormatWith( item.FolderId, item.ParentId, item.Name ) ) );
			Assert.Equal( new[] { "1  In Root", "2 2 Word", "3 1 Printer" },
				client.GetAllInstallers().Select( item => "{0} {1} {2}".FormatWith( item.InstallerId, item.FolderId, item.Name ) ) );
		}

		[Fact]
		public void UnknownCommand_ComesBackAsError()
		{
			var client = new RawClient();

			var ex = Assert.Throws<ErrorException>( () => client.Send( "GetEverything" ) );
			Assert.Equal( "Unknown Integration API command GetEverything", ex.Message );
			Assert.Equal( 3, client.GetAllInstallers().Count() );
		}

		[Fact]
		public void DeployTo_StartsTheConsoleWithTheInstallersGuidAndTargets()
		{
			var client = new QuaneVikClient();

			client.DeployTo( 0, new[] { "pc0" } );
			client.DeployTo( 4, new[] { "pc4" } );
			client.DeployTo( 2, new[] { "pc1", "pc 2" } );

			// The console starts on its own; give any wrongly started one time to write too.
			for( var wait = 0; Directory.GetFiles( InstallDir, "*.args" ).Length == 0 && wait < 300; wait++ )
				Thread.Sleep( 100 );
			Thread.Sleep( 1000 );

			var args = File.ReadAllLines( Assert.Single( Directory.GetFiles( InstallDir, "*.args" ) ) );
			Assert.Equal( new[] { "InstallerId=" + Installers[ 1 ].Id, "targets=pc1,pc 2" }, args );
		}
	}
}
