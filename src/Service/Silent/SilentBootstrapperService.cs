/*
 * Runs the whole setup without UI: initialization, pre-install check, removal of invalid product
 * keys, download, then install. Each step runs only if the one before it succeeded. The outcome is
 * mapped to an exit code (1 for failure, 2 for success needing a restart, 0 otherwise) with a
 * reason, returned in an ExitCodeAndReason to the caller.
 */
using System.Threading.Tasks;
using SetupHelper.Service.Download;
using SetupHelper.Service.Install;
using SetupHelper.Service.PreInstall;

namespace SetupHelper.Service.Silent
{
    public static class ExitReason
    {
        /// <summary>
        /// ShutdownWithReasonService compares the reason against this string to skip starting the
        /// update service and writing the result file.
        /// </summary>
        public static readonly string AlreadyRunning = "Only a single instance of the bootstrapper can run at once.";        
    }

    public class ExitCodeAndReason
    {
        public int ExitCode { get; }

        public string Reason { get; }

        public ExitCodeAndReason(int exitCode, string reason)
        {
            ExitCode = exitCode;
            Reason = reason;
        }
    }

    public static class SilentBootstrapperService
    {
        public static async Task<ExitCodeAndReason> PerformSilentBootstrapperInstallAsync()
        {
            Log($"Ensuring initialization is complete.");
            InstallerService.EnsureInitializationComplete();

            Log($"Performing pre-install check.");
            var preInstallCheckerResult = PreInstallChecker.PerformPreInstallerCheck();
            // Any non-Success result, including BlockingProcessesRunning, ends the run with code
            // 1; unlike the interactive path, no screen is offered to close the processes.
            if (!(preInstallCheckerResult is Success success))
            {
                return new ExitCodeAndReason(1, $"Failed pre-install check: {preInstallCheckerResult}.");
            }
            else if (!string.IsNullOrWhiteSpace(success.Warning))
            {
                Log($"Pre-install check warning: {success.Warning}.");
            }

            Log($"Removing any invalid product keys.");
            EnvironmentChecker.CheckAndRemoveInvalidProductKeys();

            Log($"Downloading all install requirements.");
            // Called with no token and no progress reporter, so the downloads can't be cancelled
            // and report no progress.
            var downloadSuccess =
                await DownloadService.DownloadAllInstallRequirementsAsync().ConfigureAwait(continueOnCapturedContext: false);

            if (!downloadSuccess)
            {
                return new ExitCodeAndReason(1, $"Failed to download all install requirements.");
            }

            Log($"Installing all requirements.");
            var installResult = InstallService.InstallAllRequirements();
            if (!installResult.IsValid)
            {
                return new ExitCodeAndReason(1, $"Failed to install all requirements: {installResult.ErrorMessage}.");
            }

            // Checked only after every requirement installed and validation passed, so code 2
            // still means success.
            if (InstallerService.RestartRequired)
            {
                return new ExitCodeAndReason(2, $"Successfully installed, but restart is required.");
            }

            return new ExitCodeAndReason(0, $"Successfully installed!");
        }
       

        // Target type is SilentBootstrapperService, for any Logger.Log.
        private static void Log(object message) => Logger.Log(typeof(SilentBootstrapperService).FullName, message);
    }
}
