using System;

using QuabeNix.QuaneVik;
using QuabeNix.Runner;

using Xunit;

namespace QuabeNix.Tests.Engine
{
    /// <summary>The rules of package actions: the command line run on the target and the meaning of its return code.</summary>
    public class EngineRuleTests
    {
        [Theory]
        [InlineData(@"C:\Packages\x.msi", MsiOperation.Install, MsiRestart.Never, "msiexec.exe /i \"x.msi\" ALLUSERS=1 /q /norestart P")]
        [InlineData(@"C:\Packages\x.msi", MsiOperation.Uninstall, MsiRestart.Always, "msiexec.exe /x \"x.msi\" ALLUSERS=1 /q /forcerestart P")]
        [InlineData(@"C:\Packages\x.msi", MsiOperation.Repair, MsiRestart.Prompt, "msiexec.exe /f \"x.msi\" ALLUSERS=1 /q /promptrestart P")]
        [InlineData(@"\\server\share\x.msp", MsiOperation.Uninstall, MsiRestart.Never, "msiexec.exe /p \"x.msp\" /q /norestart P")]
        [InlineData(@"C:\Packages\x.msu", MsiOperation.Install, MsiRestart.Never, "wusa.exe \"x.msu\" /quiet /norestart P")]
        [InlineData(@"C:\Packages\x.bat", MsiOperation.Install, MsiRestart.Never, "cmd.exe /c call \"x.bat\" P")]
        [InlineData(@"C:\Packages\x.vbs", MsiOperation.Install, MsiRestart.Never, "cscript.exe //b \"x.vbs\" P")]
        [InlineData(@"C:\Packages\x.ps1", MsiOperation.Install, MsiRestart.Never, "powershell.exe -NoLogo -NonInteractive -File \"x.ps1\" P")]
        [InlineData(@"C:\Packages\x.reg", MsiOperation.Install, MsiRestart.Never, "regedit.exe /s \"x.reg\"")]
        [InlineData(@"C:\Packages\setup.exe", MsiOperation.Install, MsiRestart.Never, "\"setup.exe\" P")]
        [InlineData(@"C:\Packages\my tool.xyz", MsiOperation.Install, MsiRestart.Never, "\"my tool.xyz\" P")]
        public void CommandLine_ForEachKindAndOption(string fileName, MsiOperation operation, MsiRestart restart, string expected)
        {
            var action = new InstallerActionPackage { FileName = fileName, MsiOperation = operation, MsiRestart = restart, Parameters = "P" };
            Assert.Equal(expected, ((IRunnerAction)action).CommandText);
        }

        [Fact]
        public void CommandLine_MsuNeverRestartsWhenTheFileIsSetAfterARestartOption()
        {
            var action = new InstallerActionPackage { MsiRestart = MsiRestart.Always, MsiQuiet = false };
            action.FileName = "x.msu";
            Assert.Equal(MsiRestart.Never, action.MsiRestart);
            Assert.Equal("wusa.exe \"x.msu\"  /norestart ", action.CommandLine);
        }

        [Theory]
        [InlineData("x.msi", 0, null)]
        [InlineData("x.msi", 3010, null)]
        [InlineData("x.msi", 1603, typeof(MsiUnknownException))]
        [InlineData("x.msi", 1605, typeof(MsiApplicationIsUninstalledException))]
        [InlineData("x.msi", 1618, typeof(MsiInstallationAlreadyInProgressException))]
        [InlineData("x.msp", 1642, typeof(MsiProgramBeingPatchedIsNotInstalledException))]
        [InlineData("x.msi", 4242, typeof(MsiOtherException))]
        [InlineData("x.msi", -2145124329, typeof(MsuUpdateDoesNotApplyException))]
        [InlineData("x.msu", 1, typeof(MsuUpdateDoesNotApplyException))]
        [InlineData("x.msu", 5, typeof(MsuUpdateAccessDeniedException))]
        [InlineData("x.msu", 2359302, null)]
        [InlineData("x.reg", 1603, typeof(MsiUnknownException))]
        [InlineData("x.exe", 1603, typeof(InstallerOtherException))]
        [InlineData("x.bat", 1, typeof(InstallerOtherException))]
        public void Verify_MapsReturnCodes(string fileName, int returnCode, Type expected)
        {
            IRunnerAction action = new InstallerActionPackage { FileName = fileName };
            var runner = new RemoteRunner("pc1", "QuaneVik") { ReturnCode = returnCode };
            var error = Record.Exception(() => action.Verify(runner));
            Assert.Equal(expected, error?.GetType());
            if (error != null) Assert.Equal("pc1", ((RunnerException)error).ComputerName);
        }

        [Fact]
        public void Verify_UsesTheActionsSuccessCodes()
        {
            IRunnerAction action = new InstallerActionPackage { FileName = "x.exe", SuccessCodesText = "0,1" };
            action.Verify(new RemoteRunner("pc1", "QuaneVik") { ReturnCode = 1 });
            Assert.Throws<InstallerOtherException>(() => action.Verify(new RemoteRunner("pc1", "QuaneVik") { ReturnCode = 3010 }));
        }

        [Fact]
        public void CommandAction_RunsThroughCmd_AndAcceptsOnlyItsSuccessCodes()
        {
            IRunnerAction action = new InstallerActionCommand { Command = "del x.txt", SuccessCodesText = "0,5" };
            Assert.Equal("cmd.exe /c del x.txt", action.CommandText);
            action.Verify(new RemoteRunner("pc1", "QuaneVik") { ReturnCode = 5 });
            Assert.Throws<InstallerOtherException>(() => action.Verify(new RemoteRunner("pc1", "QuaneVik") { ReturnCode = 1 }));
        }
    }
}
