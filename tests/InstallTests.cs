/*
 * Tests installing requirements on the test machine. TestMachine.Script creates the executables
 * the requirements run, and ArgumentsFile gives what each one was called with. The tests check the
 * silent command line and progress of one requirement, with validation then failing. They check
 * that a failed .NET 10 runtime install is only recorded. They check the msiexec command line for
 * the product MSI, the extra property when forced, and a failure naming the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SetupHelper.InstallRequirements;
using SetupHelper.Service.Install;
using Xunit;

namespace SetupHelper.Tests
{
    public class InstallTests
    {
        [Fact]
        public void EachRequirementRunsItsInstallerWithProgressAndTheInstallIsValidated()
        {
            // The script sleeps 2 seconds, long enough for progress reports between the first and
            // the last.
            var installer = TestMachine.Script(TestMachine.Folder, "vc_redist.x64.exe", "sleep 2");
            TestMachine.UseRequirements(new VcRedistributable2015 { LocalFilePath = installer });
            var progress = new RecordedProgress();

            var result = InstallService.InstallAllRequirements(progress);

            Assert.StartsWith("/install /quiet /norestart /log ", File.ReadAllText(TestMachine.ArgumentsFile("vc_redist.x64.exe")));
            // Every report is step 1 of 1, since only one requirement is set.
            Assert.All(progress.Reports, p => Assert.Equal((1, 1), (p.Rank, p.Total)));
            Assert.Equal(0, progress.Reports.First().Percentage);
            Assert.Contains(progress.Reports, p => p.Percentage > 0 && p.Percentage < 100);
            Assert.Equal(100, progress.Reports.Last().Percentage);
            // Neither the installed program nor its Windows service exist on this machine.
            Assert.False(result.IsValid);
            Assert.Equal("Installation validation check failed.", result.ErrorMessage);
        }

        [Fact]
        public void AFailedDotNet10InstallIsReportedWithoutStoppingTheInstall()
        {
            // The script's exit code comes from EXIT_CODE, so one script covers both failure and
            // success.
            var requirement = new DotNet10Version { LocalFilePath = TestMachine.Script(TestMachine.Folder, "dotnet10.exe", "sleep 0.5\nexit $EXIT_CODE") };
            var progressSteps = new List<int>();

            Environment.SetEnvironmentVariable("EXIT_CODE", "5");
            // A nonzero exit code is recorded, but the step stays valid, so the install goes on.
            Assert.True(requirement.ExecuteInstall(progressSteps.Add).IsValid);
            Assert.Equal(5, requirement.LastInstallErrorCode);
            Assert.NotEmpty(progressSteps);
            Assert.All(progressSteps, step => Assert.Equal(20, step));

            Environment.SetEnvironmentVariable("EXIT_CODE", "0");
            Assert.True(requirement.ExecuteInstall(progressSteps.Add).IsValid);
            Assert.Null(requirement.LastInstallErrorMessage);

            // A missing installer file is recorded too, as a message with no code.
            requirement.LocalFilePath = Path.Combine(TestMachine.Folder, "missing.exe");
            Assert.True(requirement.ExecuteInstall(progressSteps.Add).IsValid);
            Assert.Null(requirement.LastInstallErrorCode);
            Assert.Contains("was not found locally", requirement.LastInstallErrorMessage);
        }

        [Fact]
        public void TheProductMsiIsInstalledByMsiexecAndReinstalledWhenForced()
        {
            TestMachine.Script(TestMachine.BinFolder, "msiexec.exe", "exit 0");
            var installer = new PelvatoInstaller { LocalFilePath = "/setup/PelvatoOfficeInstaller-x64.msi" };

            Assert.True(installer.ExecuteInstall(_ => { }).IsValid);
            var arguments = File.ReadAllText(TestMachine.ArgumentsFile("msiexec.exe")).Trim();
            // REINSTALLMODE=emus is passed even without forcing; REINSTALL=ALL is appended only
            // when ForceReinstall is set.
            Assert.Equal($"/quiet /i /setup/PelvatoOfficeInstaller-x64.msi /l*v {installer.InstallerLogPath} REINSTALLMODE=emus PRODUCT=DrasaTec PRODUCTNAME=drasaTec ENVIRONMENT=live REGION=AU", arguments);

            installer.ForceReinstall = true;
            installer.ExecuteInstall(_ => { });
            Assert.EndsWith("REGION=AU REINSTALL=ALL", File.ReadAllText(TestMachine.ArgumentsFile("msiexec.exe")).Trim());

            TestMachine.Script(TestMachine.BinFolder, "msiexec.exe", "exit 1");
            var failed = installer.ExecuteInstall(_ => { });
            Assert.False(failed.IsValid);
            // The failure message names the verbose installer log, so the log can be found.
            Assert.Contains(installer.InstallerLogPath, failed.ErrorMessage);
        }
    }
}
