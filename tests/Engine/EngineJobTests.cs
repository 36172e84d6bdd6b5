using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using QuabeNix.QuaneVik;
using QuabeNix.Runner;

using Xunit;

namespace QuabeNix.Tests.Engine
{
    // MainProcessor takes every deployment queued in the process, so the engine test runs alone.
    [CollectionDefinition(nameof(EngineJobTests), DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>The jobs of the deployment engine (004) and the remote runner (007), through their own code.</summary>
    [Collection(nameof(EngineJobTests))]
    public class EngineJobTests
    {
        [Fact]
        public void Deployment_ToComputersThatDoNotResolve_FinishesWithEachFailedAsNotFound()
        {
            var installer = new Installer(new InstallerActionPackage { FileName = @"C:\Packages\setup.msi" }) { Name = "Setup" };
            var deployment = new Deployment(installer);
            deployment.Targets.Add(new Target("pc1.invalid"));
            deployment.Targets.Add(new Target("Computer: pc2.invalid"));

            var processor = new MainProcessor();
            processor.Start();
            try
            {
                deployment.Start();
                Assert.True(deployment.IsRunning);
                Assert.True(SpinWait.SpinUntil(() => deployment.IsFinished, TimeSpan.FromSeconds(30)));
            }
            finally
            {
                processor.Stop();
            }

            Assert.Equal(new[] { "pc1.invalid", "pc2.invalid" }, deployment.Computers.Select(item => item.Name));
            Assert.Equal(2, deployment.ComputerCount);
            Assert.Equal(2, deployment.FinishedCount);
            Assert.Equal(2, deployment.FailedCount);
            Assert.Equal(0, deployment.SuccessfulCount);
            Assert.False(deployment.IsSuccessful);
            Assert.NotNull(deployment.Started);
            Assert.NotNull(deployment.Finished);
            foreach (var computer in deployment.Computers)
            {
                Assert.True(computer.IsFinished && computer.IsFailed && computer.IsNotRunning);
                Assert.False(computer.IsRunning || computer.IsQueued || computer.IsSuccessful);
                Assert.Equal(RunnerStage.Finished, computer.Stage);
                Assert.Equal(typeof(ComputerNotFoundException).FullName, computer.Error.Type);
                Assert.Equal(computer.Name, computer.Error.Data["Computer Name"]);
                Assert.Equal("Setup", computer.Error.Data["Installer"]);
            }
        }

        [Fact]
        public void Runner_AbortOfQueuedOrRunningComputer_EndsItAborted()
        {
            var queued = new RemoteRunner("pc.invalid", "QuaneVik");
            Assert.True(queued.IsQueued && !queued.IsRunning && queued.IsNotFinished);
            queued.Abort();
            queued.Process();
            Assert.True(queued.IsFinished && queued.IsFailed);
            Assert.IsType<AbortedException>(queued.Error);

            // localhost resolves; the action holds the runner in its first stage until the abort has been asked for.
            var running = new RemoteRunner("localhost", "QuaneVik");
            var action = new BlockingAction();
            running.Actions.Add(action);
            var thread = new Thread(running.Process);
            thread.Start();
            Assert.True(action.Entered.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(running.IsRunning && running.IsNotFinished);
            Assert.Equal(RunnerStage.Connecting, running.Stage);

            running.Abort();
            action.Release.Set();
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
            Assert.True(running.IsFinished && running.IsFailed);
            Assert.Equal(RunnerStage.Finished, running.Stage);
            Assert.IsType<AbortedException>(running.Error);
        }

        [Fact]
        public void InstallerXml_ReadsBackWhatItWrote_AndReadsTheLegacyForm()
        {
            var package = new InstallerActionPackage
            {
                FileName = @"\\server\share\app\setup.msi",
                IncludeDirectory = true,
                MsiOperation = MsiOperation.Repair,
                MsiRestart = MsiRestart.Always,
                MsiQuiet = false,
                Parameters = "REBOOT=0",
                SuccessCodesText = "0,42",
            };
            var command = new InstallerActionCommand { Command = "echo hi", SuccessCodesText = "0,1" };
            foreach (var action in new InstallerAction[] { package, command })
            {
                var installer = new Installer(action) { Name = "App", FolderId = Guid.NewGuid() };
                var xml = installer.ToXml();
                var read = new Installer(XElement.Parse(xml.ToString()));
                Assert.Equal(installer.Id, read.Id);
                Assert.IsType(action.GetType(), read.Action);
                Assert.True(XNode.DeepEquals(xml, read.ToXml()), xml.ToString());

                var copy = new Installer(installer);
                Assert.NotSame(installer.Action, copy.Action);
                Assert.True(XNode.DeepEquals(installer.Action.ToXml(), copy.Action.ToXml()));
            }
            Assert.Equal("Package", package.ToXml().Element("Type").Value);

            var legacy = new Installer(XElement.Parse(
                "<Installer><Name>Old</Name><FileName>C:\\Setup\\old.msi</FileName><Parameters>P</Parameters><MsiOperation>Uninstall</MsiOperation>" +
                "<SuccessReturnCode>0</SuccessReturnCode><SuccessReturnCode>3010</SuccessReturnCode></Installer>"));
            var legacyAction = Assert.IsType<InstallerActionPackage>(legacy.Action);
            Assert.Equal("Old", legacy.Name);
            Assert.NotEqual(Guid.Empty, legacy.Id);
            Assert.Equal(@"C:\Setup\old.msi", legacyAction.FileName);
            Assert.Equal(MsiOperation.Uninstall, legacyAction.MsiOperation);
            Assert.Equal("0,3010", legacyAction.SuccessCodesText);

            // The first Action whose Type is known is the installer's action.
            var second = new Installer(XElement.Parse(
                "<Installer><Action><Type>Unknown</Type></Action><Action><Type>Command</Type><Command>dir</Command><SuccessCodes>0</SuccessCodes></Action></Installer>"));
            Assert.Equal("dir", Assert.IsType<InstallerActionCommand>(second.Action).Command);
        }

        [Fact]
        public void FileAccessCache_CopiesThenReusesTheCachedFile()
        {
            var source = Path.Combine(TestEnvironment.NewFolder(), "setup.msi");
            var remote = TestEnvironment.NewFolder();
            File.WriteAllText(source, "first");
            var cache = new FileAccessCache(Path.Combine(remote, "Cache"));
            long reported = -1;
            Func<long, long, bool> progress = (copied, total) => { reported = copied; return true; };

            var first = Path.Combine(remote, "run1.msi");
            cache.CopyFile(source, first, 100, progress);
            Assert.Equal("first", File.ReadAllText(first));
            Assert.Equal(5, reported);

            cache.Clear();
            Assert.False(File.Exists(first));
            Assert.Single(Directory.GetFiles(Path.Combine(remote, "Cache")));

            // The second copy of the same local file is the cached one moved into place, not a new copy.
            File.WriteAllText(source, "second");
            var second = Path.Combine(remote, "run2.msi");
            reported = -1;
            cache.CopyFile(source, second, 100, progress);
            Assert.Equal("first", File.ReadAllText(second));
            Assert.Equal(6, reported);
            Assert.Empty(Directory.GetFiles(Path.Combine(remote, "Cache")));
        }

        [Fact]
        public void RunnerService_RunsTheCommandInItsFilesFolder_AndRecordsTheExitCode()
        {
            var folder = TestEnvironment.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Files"));
            File.WriteAllText(Path.Combine(folder, "Files", "run.sh"), "exit 7\n");
            File.WriteAllText(Path.Combine(folder, "Command.txt"), "sh run.sh");
            Process held = null;
            RunnerService.Run(folder, process => held = process);
            Assert.Equal("7", File.ReadAllText(Path.Combine(folder, "ExitCode.txt")));
            // What a stop request would find once the command has ended: no (disposed) process.
            Assert.Null(held);

            File.Delete(Path.Combine(folder, "ExitCode.txt"));
            File.WriteAllText(Path.Combine(folder, "Command.txt"), "\"no such program\" /q");
            RunnerService.Run(folder, process => { });
            Assert.Equal("Error 2", File.ReadAllText(Path.Combine(folder, "ExitCode.txt")));

            // A file name with a space unquoted: the longest leading part naming a file in Files is run; quoted, as a package writes it.
            var program = Path.Combine(folder, "Files", "my tool.sh");
            File.WriteAllText(program, "#!/bin/sh\nexit 9\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            foreach (var command in new[] { "my tool.sh /S", ((IRunnerAction)new InstallerActionPackage { FileName = program, Parameters = "/S" }).CommandText })
            {
                File.Delete(Path.Combine(folder, "ExitCode.txt"));
                File.WriteAllText(Path.Combine(folder, "Command.txt"), command);
                RunnerService.Run(folder, process => { });
                Assert.Equal("9", File.ReadAllText(Path.Combine(folder, "ExitCode.txt")));
            }
        }

        private sealed class BlockingAction : IRunnerAction
        {
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public string CommandText { get { return "cmd.exe /c exit 0"; } }
            public bool IgnoreError { get { return false; } }

            public void Copy(RemoteRunner target)
            {
                Entered.Set();
                Release.Wait();
            }

            public void Verify(RemoteRunner target)
            {
            }
        }
    }
}
