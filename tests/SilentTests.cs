/*
 * Runs the silent bootstrapper end to end against fake uninstall registry entries and a
 * shell-script installer. One test expects the stale entry of this product to be removed and the
 * requirement installer to run, with the run still failing at validation. The other makes the
 * pre-install check fail through SystemDrive and expects nothing to be installed. Finally blocks
 * restore the registry and the environment to what TestMachine set up.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using SetupHelper.InstallRequirements;
using SetupHelper.Service;
using SetupHelper.Service.Silent;
using Xunit;

namespace SetupHelper.Tests
{
    public class SilentTests
    {
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Creates or overwrites an uninstall entry under HKLM with only the two values the cleanup
        /// looks at.
        /// </summary>
        private static void AddProductKey(string productCode, string displayName, string installLocation)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKeyPath + productCode))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("InstallLocation", installLocation);
            }
        }

        private static bool ProductKeyExists(string productCode)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKeyPath + productCode))
            {
                return key != null;
            }
        }

        [Fact]
        public async Task ASilentInstallRunsEveryStepAndEndsWithTheValidationResult()
        {
            var installer = TestMachine.Script(TestMachine.Folder, "silent_vc_redist.x64.exe", "exit 0");
            TestMachine.UseRequirements(new VcRedistributable2015 { LocalFilePath = installer });
            // {STALE} names this product and points at a missing folder, {INSTALLED} points at an
            // existing folder, and {OTHER} has a missing folder but another name; only {STALE} is
            // expected to go.
            AddProductKey("{STALE}", "drasaTec", Path.Combine(TestMachine.Folder, "uninstalled"));
            AddProductKey("{INSTALLED}", "drasaTec", TestMachine.Folder);
            AddProductKey("{OTHER}", "Other product", Path.Combine(TestMachine.Folder, "uninstalled"));
            try
            {
                var result = await SilentBootstrapperService.PerformSilentBootstrapperInstallAsync();

                Assert.False(ProductKeyExists("{STALE}"));
                Assert.True(ProductKeyExists("{INSTALLED}"));
                Assert.True(ProductKeyExists("{OTHER}"));
                // The script writes its arguments to this file before anything else, so the file
                // exists only if the installer was run.
                Assert.True(File.Exists(TestMachine.ArgumentsFile("silent_vc_redist.x64.exe")));
                // Neither the installed program nor its Windows service exist on this machine.
                Assert.Equal(1, result.ExitCode);
                Assert.Equal("Failed to install all requirements: Installation validation check failed..", result.Reason);
            }
            finally
            {
                foreach (var productCode in new[] { "{STALE}", "{INSTALLED}", "{OTHER}" })
                {
                    Registry.LocalMachine.DeleteSubKeyTree(UninstallKeyPath + productCode, false);
                }
            }
        }

        [Fact]
        public async Task ASilentInstallStopsAtAFailedPreInstallCheck()
        {
            var installer = TestMachine.Script(TestMachine.Folder, "not_run.exe", "exit 0");
            TestMachine.UseRequirements(new VcRedistributable2015 { LocalFilePath = installer });
            // Changing SystemDrive from the / that TestMachine set makes the Program Files check
            // fail, as the expected reason below shows.
            Environment.SetEnvironmentVariable("SystemDrive", "D:");
            try
            {
                var result = await SilentBootstrapperService.PerformSilentBootstrapperInstallAsync();

                Assert.Equal(1, result.ExitCode);
                Assert.StartsWith("Failed pre-install check: The Program Files folder", result.Reason);
                // No args file means the requirement installer never ran after the failed check.
                Assert.False(File.Exists(TestMachine.ArgumentsFile("not_run.exe")));
            }
            finally
            {
                // Puts back the value set by TestMachine's static constructor, which later tests
                // rely on.
                Environment.SetEnvironmentVariable("SystemDrive", "/");
            }
        }
    }
}
