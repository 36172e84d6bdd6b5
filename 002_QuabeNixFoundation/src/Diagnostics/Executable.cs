using System.Diagnostics;
using System.Text;

namespace QuabeNix.Foundation.Diagnostics
{
	/// <summary>
	/// Runs a program to completion without a window and keeps its exit code and its output (standard output, then standard error).
	/// </summary>
	public class Executable
	{
		public Executable( string fileName, string arguments )
		{
			FileName = fileName;
			Arguments = arguments;
		}

		public string Arguments { get; private set; }

		public int ExitCode { get; private set; }

		public string FileName { get; private set; }

		public string OutputData { get; private set; }

		public void Run()
		{
			var si = new ProcessStartInfo( FileName, Arguments )
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};

			var output = new StringBuilder();
			var error = new StringBuilder();

			using( var process = new Process { StartInfo = si } )
			{
				process.OutputDataReceived += ( sender, e ) => { if( e.Data != null ) lock( output ) output.AppendLine( e.Data ); };
				process.ErrorDataReceived += ( sender, e ) => { if( e.Data != null ) lock( error ) error.AppendLine( e.Data ); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.WaitForExit();

				ExitCode = process.ExitCode;
			}

			OutputData = ( output.ToString() + error ).Trim();
		}
	}
}
