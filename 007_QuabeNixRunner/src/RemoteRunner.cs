using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;

using QuabeNix.Foundation;

namespace QuabeNix.Runner
{
    /// <summary>
    /// Runs its actions on one remote computer: resolves the computer, connects to its IPC$ and ADMIN$ shares (with the given
    /// credentials, else the current ones), copies each action's files into a working folder on ADMIN$, installs the runner service
    /// (<see cref="RunnerService"/>, this assembly's exe) through the computer's service control manager, starts it for each action's
    /// command, waits for the exit code, verifies it and cleans up. <see cref="Process"/> reports a failure through <see cref="Error"/>.
    /// </summary>
    public sealed class RemoteRunner
    {
        private const int CopyThrottledPercent = 100;
        private const int POLICY_CREATE_ACCOUNT = 0x10;
        private const int POLICY_LOOKUP_NAMES = 0x800;
        private static readonly int[] LogonErrors =
        {
            Win32ErrorCodes.ERROR_LOGON_FAILURE, Win32ErrorCodes.ERROR_ACCOUNT_DISABLED, Win32ErrorCodes.ERROR_ACCOUNT_LOCKED_OUT,
            Win32ErrorCodes.ERROR_SESSION_CREDENTIAL_CONFLICT,
        };
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ProcessTimeout = TimeSpan.FromMinutes(60);
        private static readonly TimeSpan ServiceStopTimeout = TimeSpan.FromSeconds(30);

        private readonly ManualResetEvent _abortEvent = new ManualResetEvent(false);
        private readonly List<string> _connections = new List<string>();
        private readonly List<KeyValuePair<string, string>> _execFiles = new List<KeyValuePair<string, string>>();
        private readonly string _runId = Guid.NewGuid().ToString("N");
        private IntPtr _scManager;
        private IntPtr _service;
        private string _runFolder;

        public RemoteRunner(string computerName, string appName)
        {
            Name = computerName;
            AppName = appName;
            Actions = new List<IRunnerAction>();
            Stage = RunnerStage.Queued;
        }

        public ICollection<IRunnerAction> Actions { get; private set; }
        public string AppName { get; private set; }
        public Exception Error { get; private set; }
        public bool IsFailed { get { return IsFinished && Error != null; } }
        public bool IsFinished { get { return Stage == RunnerStage.Finished; } }
        public bool IsNotFinished { get { return !IsFinished; } }
        public bool IsQueued { get { return Stage == RunnerStage.Queued; } }
        public bool IsRunning { get { return !IsQueued && !IsFinished; } }
        public bool IsSuccessful { get { return IsFinished && Error == null; } }
        public string Name { get; private set; }
        public SecureString Password { private get; set; }
        public int ReturnCode { get; internal set; }
        public RunnerStage Stage { get; private set; }
        public int StagePercent { get; private set; }
        public string UserName { private get; set; }

        private string UncName { get { return Network.MakeUncName(Name); } }

        public void Abort()
        {
            lock (_abortEvent)
            {
                _abortEvent.Set();
                if (!IsQueued) return;
                Error = new AbortedException(Name);
                Stage = RunnerStage.Finished;
            }
        }

        /// <summary>Names a file to copy into the working folder (for the action whose Copy is being called).</summary>
        public void AddFileToExec(string file)
        {
            _execFiles.Add(new KeyValuePair<string, string>(file, file.TryGetFileName()));
        }

        /// <summary>Names a folder whose content (with its subfolders) is copied into the working folder.</summary>
        public void AddDirectoryToExec(string dir)
        {
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                _execFiles.Add(new KeyValuePair<string, string>(file, file.Substring(dir.Length).TrimStart('\\', '/')));
        }

        public void Process()
        {
            lock (_abortEvent)
            {
                if (!IsQueued) return;
                SetStage(RunnerStage.Connecting);
            }

            try
            {
                Resolve();
                var actions = Actions.Select(action => new { Action = action, Files = GetFiles(action) }).ToArray();
                CheckAbort();
                Connect();

                var cache = new FileAccessCache(Path.Combine(_runFolder, "Cache"));
                foreach (var item in actions)
                {
                    CheckAbort();
                    CopyFiles(cache, item.Files);
                    if (_service == IntPtr.Zero) InstallService();
                    Run(item.Action);
                    cache.Clear();
                }
            }
            catch (Exception ex)
            {
                Error = _abortEvent.WaitOne(0) ? new AbortedException(Name) : ex;
            }
            finally
            {
                SetStage(RunnerStage.CleaningUp);
                Cleanup();
                SetStage(RunnerStage.Finished);
            }
        }

        private void CheckAbort()
        {
            if (_abortEvent.WaitOne(0)) throw new AbortedException(Name);
        }

        private void SetStage(RunnerStage stage)
        {
            Stage = stage;
            StagePercent = 0;
        }

        private void Resolve()
        {
            try
            {
                Dns.GetHostAddresses(Name);
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                throw new ComputerNotFoundException(Name, ex);
            }
        }

        private KeyValuePair<string, string>[] GetFiles(IRunnerAction action)
        {
            _execFiles.Clear();
            action.Copy(this);
            return _execFiles.ToArray();
        }

        private void Connect()
        {
            if (UserName.IsNotEmpty())
            {
                foreach (var share in new[] { "IPC$", "ADMIN$" })
                {
                    var path = @"\\{0}\{1}".FormatWith(UncName, share);
                    var resource = new Win32.NetResource { ResourceType = Win32.ResourceType.Any, RemoteName = path };
                    var result = Win32.WNetAddConnection2(resource, Encryption.ToUnsecureString(Password), UserName, Win32.CONNECT_TEMPORARY);
                    if (result != 0) throw CreateFileException(result, path, new Win32Exception(result));
                    _connections.Add(path);
                }
            }

            _runFolder = @"\\{0}\ADMIN$\{1}Runner\{2}".FormatWith(UncName, AppName, _runId);
            TryFileAccess(_runFolder, () => Directory.CreateDirectory(Path.Combine(_runFolder, RunnerService.FilesFolderName)));

            var runnerFile = typeof(RemoteRunner).Assembly.Location;
            TryFileAccess(_runFolder, () => File.Copy(runnerFile, Path.Combine(_runFolder, Path.GetFileName(runnerFile))));
        }

        private void CopyFiles(FileAccessCache cache, KeyValuePair<string, string>[] files)
        {
            SetStage(RunnerStage.CopyingFiles);
            var total = Math.Max(1, files.Sum(file => new FileInfo(file.Key).Length));
            long done = 0;

            foreach (var file in files)
            {
                var target = Path.Combine(_runFolder, RunnerService.FilesFolderName, file.Value);
                TryFileAccess(target, () =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    cache.CopyFile(file.Key, target, CopyThrottledPercent, (copied, size) =>
                    {
                        StagePercent = (int)((done + copied) * 100 / total);
                        return !_abortEvent.WaitOne(0);
                    });
                });
                CheckAbort();
                done += new FileInfo(file.Key).Length;
            }
        }

        private void TryFileAccess(string path, Action access)
        {
            try
            {
                access();
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new AuthorizationException(Name, ex.Message, path, ex);
            }
            catch (IOException ex)
            {
                throw CreateFileException(ex.HResult & 0xFFFF, path, ex);
            }
        }

        private RunnerException CreateFileException(int error, string path, Exception inner)
        {
            var message = inner.Message;
            if (LogonErrors.Contains(error)) return new FileAuthenticationException(Name, message, path);
            switch (error)
            {
                case Win32ErrorCodes.ERROR_ACCESS_DENIED:
                    return new AuthorizationException(Name, message, path, inner);
                case Win32ErrorCodes.ERROR_BAD_NETPATH:
                case Win32ErrorCodes.ERROR_BAD_NET_NAME:
                    return new PathNotFoundException(Name, message, path);
                case Win32ErrorCodes.ERROR_NETNAME_DELETED:
                    return new TargetDisappearedException(Name, message, path);
                case Win32ErrorCodes.ERROR_SHARING_VIOLATION:
                    return new FileInUseException(Name, message, inner, path);
                case Win32ErrorCodes.ERROR_NOT_ENOUGH_SERVER_MEMORY:
                    return new NotEnoughServerMemoryException(Name, message, path);
                case Win32ErrorCodes.ERROR_NO_SYSTEM_RESOURCES:
                    return new InsufficientResourcesException(Name, message, inner, path);
                default:
                    return new FileException(Name, message, inner, path);
            }
        }

        private void InstallService()
        {
            SetStage(RunnerStage.StartingService);

            _scManager = Win32.OpenSCManager(Name, null, Win32.SC_MANAGER_CONNECT | Win32.SC_MANAGER_CREATE_SERVICE);
            if (_scManager == IntPtr.Zero)
            {
                var error = Marshal.GetLastWin32Error();
                if (error == Win32ErrorCodes.ERROR_ACCESS_DENIED) throw new ServiceManagerAccessDeniedException(Name);
                if (LogonErrors.Contains(error)) throw new ServiceManagerLogonException(Name, error);
                throw new ServiceManagerException(Name, "Failed to connect to the computer's service manager", error);
            }

            string account = null;
            if (UserName.IsNotEmpty())
            {
                account = Network.NormalizeUserName(UserName);
                GrantServiceLogonRight(account);
                if (!account.Contains("\\")) account = @".\" + account;
            }

            var serviceName = "{0}Runner-{1}".FormatWith(AppName, _runId);
            var binaryPath = "\"%SystemRoot%\\{0}Runner\\{1}\\{2}\"".FormatWith(AppName, _runId, Path.GetFileName(typeof(RemoteRunner).Assembly.Location));
            _service = Win32.CreateService(_scManager, serviceName, serviceName, Win32.SERVICE_ALL_ACCESS, Win32.SERVICE_WIN32_OWN_PROCESS,
                Win32.SERVICE_DEMAND_START, Win32.SERVICE_ERROR_NORMAL, binaryPath, null, null, null, account,
                account == null ? null : Encryption.ToUnsecureString(Password));
            if (_service == IntPtr.Zero)
            {
                var error = Marshal.GetLastWin32Error();
                if (error == Win32ErrorCodes.ERROR_SERVICE_MARKED_FOR_DELETE) throw new ServiceMarkedForDeleteException(Name);
                if (error == Win32ErrorCodes.ERROR_INVALID_SERVICE_ACCOUNT) throw new InvalidServiceAccountException(Name);
                if (error == Win32ErrorCodes.ERROR_ACCESS_DENIED) throw new ServiceManagerAccessDeniedException(Name);
                throw new ServiceManagerException(Name, "Failed to create the runner service", error);
            }
        }

        /// <summary>A service running as an account needs the "log on as a service" right on the computer (set through its LSA).</summary>
        private void GrantServiceLogonRight(string account)
        {
            var sid = new byte[256];
            var sidLength = sid.Length;
            var domain = new StringBuilder(256);
            var domainLength = domain.Capacity;
            int use;
            if (!Win32.LookupAccountName(Name, account, sid, ref sidLength, domain, ref domainLength, out use))
                throw new InvalidServiceAccountException(Name);

            var systemName = new Win32.LSA_UNICODE_STRING(Name);
            var attributes = new Win32.LSA_OBJECT_ATTRIBUTES();
            var policy = IntPtr.Zero;
            var status = Win32.LsaOpenPolicy(ref systemName, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, ref policy);
            if (status != 0) throw new SecurityManagerException(Name, (int)Win32.LsaNtStatusToWinError(status));
            try
            {
                var rights = new[] { new Win32.LSA_UNICODE_STRING("SeServiceLogonRight") };
                status = Win32.LsaAddAccountRights(policy, sid, rights, rights.Length);
                if (status != 0) throw new SecurityManagerException(Name, (int)Win32.LsaNtStatusToWinError(status));
            }
            finally
            {
                Win32.LsaClose(policy);
            }
        }

        private void Run(IRunnerAction action)
        {
            SetStage(RunnerStage.Running);
            var exitCodeFile = Path.Combine(_runFolder, RunnerService.ExitCodeFileName);
            TryFileAccess(_runFolder, () =>
            {
                File.Delete(exitCodeFile);
                File.WriteAllText(Path.Combine(_runFolder, RunnerService.CommandFileName), action.CommandText);
            });

            if (!Win32.StartService(_service, 0, null))
            {
                var error = Marshal.GetLastWin32Error();
                if (error == Win32ErrorCodes.ERROR_SERVICE_LOGON_FAILED) throw new ServiceManagerLogonException(Name, error);
                throw new ServiceManagerException(Name, "Failed to start the runner service", error);
            }

            var started = DateTime.Now;
            while (!File.Exists(exitCodeFile))
            {
                if (_abortEvent.WaitOne(PollInterval)) throw new AbortedException(Name);
                if (Types.GetElapsed(started) > ProcessTimeout)
                    throw new ProcessTimeoutException(Name, "The command did not finish within {0} minutes".FormatWith(ProcessTimeout.TotalMinutes));

                var status = new Win32.SERVICE_STATUS();
                if (Win32.QueryServiceStatus(_service, ref status) && status.dwCurrentState == Win32.SERVICE_STOPPED && !File.Exists(exitCodeFile))
                    throw new ServiceManagerException(Name, "The runner service stopped without a return code", status.dwWin32ExitCode);
            }
            StopService();

            try
            {
                var result = File.ReadAllText(exitCodeFile).Trim();
                if (result.StartsWith(RunnerService.ErrorPrefix)) throw CreateStartException(int.Parse(result.Substring(RunnerService.ErrorPrefix.Length)));
                ReturnCode = int.Parse(result);
                action.Verify(this);
            }
            catch (RunnerException) when (action.IgnoreError)
            {
            }
        }

        private RunnerException CreateStartException(int error)
        {
            switch (error)
            {
                case Win32ErrorCodes.ERROR_FILE_NOT_FOUND:
                    return new TargetFileNotFoundException(Name);
                case Win32ErrorCodes.ERROR_BAD_EXE_FORMAT:
                    return new InvalidModuleTypeException(Name);
                case Win32ErrorCodes.ERROR_EXE_MACHINE_TYPE_MISMATCH:
                    return new ExeMachineTypeMismatchException(Name);
                default:
                    return new RunnerException(Name, "The command could not be started", new Win32Exception(error));
            }
        }

        /// <summary>Asks the runner service to stop (it ends a running command) and waits until it has.</summary>
        private void StopService()
        {
            var status = new Win32.SERVICE_STATUS();
            Win32.ControlService(_service, Win32.SERVICE_CONTROL_STOP, ref status);

            var started = DateTime.Now;
            while (Win32.QueryServiceStatus(_service, ref status) && status.dwCurrentState != Win32.SERVICE_STOPPED
                   && Types.GetElapsed(started) < ServiceStopTimeout)
                Thread.Sleep(200);
        }

        private void Cleanup()
        {
            if (_service != IntPtr.Zero)
            {
                StopService();
                if (!Win32.DeleteService(_service)) Log.Current.Warning("Runner service on {0} not deleted: {1}", Name, Win32.GetWin32ErrorMessage(Marshal.GetLastWin32Error()));
                Win32.CloseServiceHandle(_service);
            }
            if (_scManager != IntPtr.Zero) Win32.CloseServiceHandle(_scManager);

            if (_runFolder != null)
            {
                // The service's process may hold its exe for a moment after it has stopped.
                for (var attempt = 1; Directory.Exists(_runFolder); attempt++)
                {
                    try
                    {
                        Directory.Delete(_runFolder, true);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        if (attempt == 5)
                        {
                            Log.Current.Warning(ex, "Working folder {0} not deleted", _runFolder);
                            break;
                        }
                        Thread.Sleep(PollInterval);
                    }
                }
            }

            foreach (var connection in _connections)
                Win32.WNetCancelConnection2(connection, 0, true);
        }
    }
}
