using System;
using SetupHelper.InstallRequirements;
using SetupHelper.Service.Progress;

namespace SetupHelper.Service.Install
{
    /// <summary>
    /// Provides methods for installing the required installation requirements.
    /// </summary>
    public static class InstallService
    {
        /// <summary>
        /// Installs all of the required installation requirements.
        /// </summary>
        /// <param name="progress">An optional progress reporter for tracking the installation progress.</param>
        /// <returns>
        /// A <see cref="CheckResult"/> indicating whether the installation of all requirements was successful.
        /// </returns>
        public static CheckResult InstallAllRequirements(IProgress<SetupProgress> progress = null)
        {
            InstallRequirement currentInstallRequirement = null;
            try
            {
                // Kill any possible blocking apps again, since user might have started some programs while setup helper was doing something else!
                ProcessHandler.KillBlockingAppsSilently(false);

                var index = 1;
                foreach (var installRequirement in InstallerService.InstallRequirements)
                {
                    currentInstallRequirement = installRequirement;

                    var installProgressReporter = new SetupProgressReporter(index, InstallerService.InstallRequirements.Count, progress);
                    var installRequirementResult = InstallSingleRequirement(installRequirement, installProgressReporter);
                    
                    if (!installRequirementResult.IsValid)
                    {
                        // Requirement has failed to install, return its error message for the UI to display.
                        Log(installRequirementResult.ErrorMessage);

                        return installRequirementResult;
                    }

                    ++index;
                }

                // Perform installation validation check.
                var installationSuccess = new SuccessChecker(new PelvatoWindowsServiceWrapper());
                if (!installationSuccess.InstallationSuccessful())
                {
                    var validationResult = new CheckResult(false, "Installation validation check failed.");
                    Log(validationResult.ErrorMessage);

                    return validationResult;
                }

                return new CheckResult(true, string.Empty);
            }
            catch (Exception ex)
            {
                Log($"Error occurred while installing requirement: {currentInstallRequirement?.GetType().FullName}. Exception:{ex}.");
                return new CheckResult(false, string.Empty);
            }
        }

        private static CheckResult InstallSingleRequirement(InstallRequirement installRequirement, SetupProgressReporter installProgressReporter)
        {
            installProgressReporter.ReportProgress(0);

            int installProgress = 0;
            int callbackCount = 0;
            var result = installRequirement.ExecuteInstall(thresholdToIncrementProgress =>
            {
                if (++callbackCount <= thresholdToIncrementProgress)
                {
                    return;
                }

                callbackCount = 0;
                if (installProgress >= 98)
                {
                    return;
                }

                ++installProgress;
                installProgressReporter.ReportProgress(installProgress);
            });

            if (result.IsValid)
            {
                Log($"Successfully installed {installRequirement.GetType().FullName}.");
                installProgressReporter.ReportProgress(100);
            }
            else
            {
                Log($"Error occurred while installing {installRequirement.GetType().FullName}. Message: {result.ErrorMessage}.");
            }

            return result;
        }

        // Target type is InstallService, for any Logger.Log.
        private static void Log(object message) => Logger.Log(typeof(InstallService).FullName, message);
    }
}
