// Stands in for QuaneVikConsole.exe (the 010 WPF window, which cannot start here) in the QuaneVik integration tests, which copy it
// into their InstallDir under that name: it writes its arguments, one a line, to a new "*.args" file beside itself.
using System;
using System.IO;

internal static class Program
{
	private static void Main(string[] args)
	{
		var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Guid.NewGuid().ToString("N"));
		File.WriteAllLines(fileName, args);
		File.Move(fileName, fileName + ".args");
	}
}
