using System;
using System.Diagnostics;

namespace SetupHelper.Service
{
    /// <summary>
    /// Runs an installer with its window hidden and reports progress while it runs.
    /// </summary>
    public static class ExternalProcessExecutor
    {
        private const int ProgressIntervalInMilliseconds = 100;
        private const int ExitCodeRestartRequired = 3010;
        private const int ExitCodeRestartInitiated = 1641;

        /// <summary>
        /// Starts the installer and, until it exits, calls <paramref name="reportProgress"/> every
        /// interval with the number of calls that make up one percent of the expected duration.
        /// </summary>
        /// <returns>The installer's exit code.</returns>
        public static int Install(string fileName, string arguments, int expectedDurationInSeconds, Action<int> reportProgress,
            Action<ProcessStartInfo> configure = null, bool flagRestartRequired = true)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            configure?.Invoke(startInfo);

            Logger.Log(typeof(ExternalProcessExecutor).FullName, $"Starting {fileName} {arguments}");
            var callsPerPercent = expectedDurationInSeconds * 1000 / ProgressIntervalInMilliseconds / 100;
            using (var process = Process.Start(startInfo))
            {
                while (!process.WaitForExit(ProgressIntervalInMilliseconds))
                {
                    reportProgress?.Invoke(callsPerPercent);
                }

                var exitCode = process.ExitCode;
                Logger.Log(typeof(ExternalProcessExecutor).FullName, $"{fileName} exited with code {exitCode}.");
                if (flagRestartRequired && (exitCode == ExitCodeRestartRequired || exitCode == ExitCodeRestartInitiated))
                {
                    InstallerService.RestartRequired = true;
                }

                return exitCode;
            }
        }
    }
}
