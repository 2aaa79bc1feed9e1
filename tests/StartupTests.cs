/*
 * Passes known switches and one unknown switch to the startup routine. It expects the call to
 * return true and each known switch to set its InstallerService flag. A second call in the same
 * process must return false.
 */
using SetupHelper.Service;
using SetupHelper.Service.Startup;
using Xunit;

namespace SetupHelper.Tests
{
    public class StartupTests
    {
        [Fact]
        public void SwitchesSetTheFlagsAndASecondCopyIsRefused()
        {
            try
            {
                Assert.True(AppStartupService.StartupAndSetFlags(new[] { "/S", "force-immediate", "unknown", "/r" }));
                Assert.True(InstallerService.Silent);
                Assert.True(InstallerService.ForcedReinstall);
                Assert.True(InstallerService.StartInstallImmediately);
                Assert.True(InstallerService.UseRandomCodes);

                Assert.False(AppStartupService.StartupAndSetFlags(new string[0]));
            }
            finally
            {
                // The flags are static, so they are reset here to keep later tests from running
                // silent, forced or with random codes.
                InstallerService.Silent = InstallerService.ForcedReinstall = InstallerService.StartInstallImmediately = InstallerService.UseRandomCodes = false;
            }
        }
    }
}
