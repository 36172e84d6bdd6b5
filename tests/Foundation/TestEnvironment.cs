using System;
using System.IO;

namespace QuabeNix.Tests
{
	/// <summary>
	/// The run's temporary folders. `dotnet test` sets HOME, MONO_REGISTRY_PATH and MONO_EVENTLOG_TYPE for the test host
	/// (QuabeNix.Tests.csproj); run another way, the registry and event log still go to a temporary folder set here, but HOME cannot
	/// be moved once Mono has started.
	/// </summary>
	public static class TestEnvironment
	{
		static TestEnvironment()
		{
			Root = Environment.GetEnvironmentVariable( "QUABENIX_TEST_ROOT" );

			if( string.IsNullOrEmpty( Root ) )
			{
				Root = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), "quabenix-tests-" + Guid.NewGuid().ToString( "N" ) ) ).FullName;
				Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", Directory.CreateDirectory( Path.Combine( Root, "registry" ) ).FullName );
				Environment.SetEnvironmentVariable( "MONO_EVENTLOG_TYPE", "local:" + Path.Combine( Root, "eventlog" ) );
			}
		}

		public static string Root { get; private set; }

		/// <summary>A new empty folder under the run's temporary root.</summary>
		public static string NewFolder()
		{
			return Directory.CreateDirectory( Path.Combine( Root, Guid.NewGuid().ToString( "N" ) ) ).FullName;
		}
	}
}
