using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace QuabeNix.Runner
{
    /// <summary>
    /// The service <see cref="RemoteRunner"/> installs on the target computer (BCL only, so the exe runs there alone): runs the
    /// command line of Command.txt in the Files folder beside the exe, writes its exit code (or "Error n" when it could not be
    /// started) to ExitCode.txt and stops. A stop request ends the command.
    /// </summary>
    internal class RunnerService : ServiceBase
    {
        internal const string CommandFileName = "Command.txt";
        internal const string ErrorPrefix = "Error ";
        internal const string ExitCodeFileName = "ExitCode.txt";
        internal const string FilesFolderName = "Files";

        private Process _process;
        private bool _isStopping;

        protected override void OnStart(string[] args)
        {
            new Thread(() =>
            {
                Run(Path.GetDirectoryName(typeof(RunnerService).Assembly.Location), process => { lock (this) _process = process; });
                lock (this)
                {
                    _process = null;
                    if (_isStopping) return;
                }
                Stop();
            }) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            lock (this)
            {
                _isStopping = true;
                if (_process != null && !_process.HasExited) _process.Kill();
            }
        }

        internal static void Run(string folder, Action<Process> started)
        {
            var filesFolder = Path.Combine(folder, FilesFolderName);
            var commandLine = File.ReadAllText(Path.Combine(folder, CommandFileName)).Trim();
            var end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
            if (end <= 0) end = commandLine.Length;
            // An unquoted name with spaces: the longest leading part that names a file in Files, as Windows resolves it
            if (!commandLine.StartsWith("\""))
                for (var cut = commandLine.Length; cut > end; cut = commandLine.LastIndexOf(' ', cut - 1))
                    if (File.Exists(filesFolder + Path.DirectorySeparatorChar + commandLine.Substring(0, cut))) { end = cut; break; }

            var fileName = commandLine.Substring(0, end).Trim('"');
            if (File.Exists(Path.Combine(filesFolder, fileName))) fileName = Path.Combine(filesFolder, fileName);

            string result;
            try
            {
                var info = new ProcessStartInfo(fileName, commandLine.Substring(end).Trim())
                {
                    WorkingDirectory = filesFolder,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (var process = Process.Start(info))
                {
                    started(process);
                    process.WaitForExit();
                    result = process.ExitCode.ToString();
                    // The command has ended: a stop request must not find the process once it is disposed
                    started(null);
                }
            }
            catch (Win32Exception ex)
            {
                result = ErrorPrefix + ex.NativeErrorCode;
            }

            var exitCodeFile = Path.Combine(folder, ExitCodeFileName);
            File.WriteAllText(exitCodeFile + ".tmp", result);
            File.Move(exitCodeFile + ".tmp", exitCodeFile);
        }
    }
}
