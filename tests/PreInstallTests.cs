/*
 * Starts a process under the Excel process name and checks that the pre-install check reports it
 * by its display name. It then kills blocking apps and expects the next check to succeed; the
 * finally block kills the copy if an assertion failed first.
 */
using SetupHelper.Service;
using SetupHelper.Service.PreInstall;
using Xunit;

namespace SetupHelper.Tests
{
    public class PreInstallTests
    {
        [Fact]
        public void RunningBlockingAppsAreNamedUntilTheyAreClosed()
        {
            var excel = TestMachine.StartBlockingApp("EXCEL");
            try
            {
                var result = Assert.IsType<BlockingProcessesRunning>(PreInstallChecker.PerformPreInstallerCheck());
                Assert.Equal(new[] { "Microsoft Excel" }, result.BlockingProcessesNames);

                // The result of this call is not read; the test checks the process state directly.
                ProcessHandler.KillBlockingAppsSilently(true);

                Assert.True(excel.HasExited);
                Assert.IsType<Success>(PreInstallChecker.PerformPreInstallerCheck());
            }
            finally
            {
                if (!excel.HasExited)
                {
                    excel.Kill();
                }
            }
        }
    }
}
