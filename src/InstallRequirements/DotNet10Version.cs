/*
 * Handles the .NET 10 Windows Desktop runtime (x64) prerequisite. IsInstalled runs dotnet
 * --list-runtimes through StartWithOutputRedirect. It needs both a Microsoft.NETCore.App and a
 * Microsoft.WindowsDesktop.App entry of major version 10, at or above 10.0.0, and ignores x86
 * entries. ExecuteInstall runs the bundled installer. Every failure path (missing file, unexpected
 * exit code, exception) goes through RecordFailure, which stores the error on the instance, logs
 * it and calls the overridable OnInstallFailed hook. Callers learn the real outcome only from
 * LastInstallErrorCode and LastInstallErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    /// <summary>
    /// Installs the .NET 10 Windows Desktop runtime (x64). Unlike the other
    /// prerequisites, a failure here is NON-BLOCKING: if the runtime cannot
    /// be installed, the install continues, the failure is reported via
    /// <see cref="InstallFailureReporter"/> and recorded on the instance, but
    /// <see cref="ExecuteInstall"/> still returns <see cref="CheckResult.Success"/>.
    /// </summary>
    internal class DotNet10Version : InstallRequirement
    {
        /// <summary>
        /// RuntimeVersionMeetsMinVersion also demands the same major, so this accepts any 10.x.y at
        /// or above 10.0.0 but rejects 11.0.0.
        /// </summary>
        private static readonly Version MinDotNet10Version = new Version(10, 0, 0);

        private const string NetCoreAppName = "Microsoft.NETCore.App";
        private const string WindowsDesktopAppName = "Microsoft.WindowsDesktop.App";
        private const string DotnetFileName = "dotnet.exe";

        // Exit codes we treat as a successful install (including reboot-required / reboot-initiated).
        private const int ExitCodeSuccess = 0;
        private const int ExitCodeRebootRequired = 3010;
        private const int ExitCodeRebootInitiated = 1641;

        /// <summary>
        /// Static readonly, so it is built once when the type is first used and the temp-folder log
        /// path stays fixed afterwards.
        /// </summary>
        private static readonly string InstallationArguments =
            " /repair /q /norestart /log \"" + Path.Combine(Path.GetTempPath(), "NetRuntimeInstall10.log") + "\"";

        private const int AnticipatedMaxInstallTimeInSeconds = 200;

        /// <summary>Runtime version string used when reporting a failure.</summary>
        private const string InstallRuntimeVersion = "10.0.9";

        private static string DotnetInstallPath
        {
            get
            {
                // Removing " (x86)" makes a 32-bit process, whose ProgramFiles folder is the x86
                // one, still look for the 64-bit host: C:\Program Files (x86) becomes C:\Program
                // Files\dotnet\dotnet.exe.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", string.Empty),
                    "dotnet",
                    DotnetFileName
                );
            }
        }

        private string InstallationExecutable
        {
            get { return LocalFilePath; }
        }

        /// <summary>
        /// Records the exit code + error message of the most recent install
        /// failure so they can be surfaced on the instance (logs, result).
        /// </summary>
        public int? LastInstallErrorCode { get; private set; }
        public string LastInstallErrorMessage { get; private set; }

        public override void Log(object message)
        {
            Logger.Log<DotNet10Version>(message);
        }

        public override string RelativeFilePath
        {
            get { return "prereq/DotNetVersions/windowsdesktop-runtime-10.0.9-win-x64.exe"; }
        }

        public override bool IsInstalled()
        {
            try
            {
                Log(string.Format(
                    "Checking if required .NET {0} Windows Desktop runtime (x64) is installed.",
                    MinDotNet10Version.Major
                ));

                var isInstalled = IsInstalledViaListRuntimes(MinDotNet10Version);

                Log(string.Format(
                    ".NET {0} Windows Desktop runtime installed=",
                    MinDotNet10Version.Major
                ) + isInstalled);

                return isInstalled;
            }
            catch (Exception ex)
            {
                Log(string.Format(
                    "Error during {0} of {1}: {2}",
                    nameof(IsInstalled), nameof(DotNet10Version), ex
                ));

                // Treated as "not installed" (not as a blocking error).
                return false;
            }
        }

        /// <summary>
        /// Attempts to install the .NET 10 runtime. Any failure is captured
        /// and reported but the method still returns
        /// <see cref="CheckResult.Success"/> so the overall install can
        /// continue without this runtime.
        /// </summary>
        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            // Cleared first so that error values from an earlier call never survive a later
            // successful run.
            LastInstallErrorCode = null;
            LastInstallErrorMessage = null;

            try
            {
                // SetLocalFilePath leaves LocalFilePath unset when the bundled file is missing, so
                // this check records a clear message instead of letting the process start throw.
                if (string.IsNullOrWhiteSpace(InstallationExecutable)
                    || !File.Exists(InstallationExecutable))
                {
                    RecordFailure(
                        null,
                        string.Format(
                            "The .NET {0} runtime installer was not found locally at '{1}'.",
                            MinDotNet10Version.Major,
                            InstallationExecutable
                        )
                    );

                    return NonBlockingResult();
                }

                // Unlike the other prerequisites, the exit code returned here is kept and used to
                // decide whether a failure is recorded.
                var exitCode = ExternalProcessExecutor.Install(
                    InstallationExecutable,
                    InstallationArguments,
                    AnticipatedMaxInstallTimeInSeconds,
                    reportProgress,
                    null,
                    false
                );

                // 3010 and 1641 also count as success, so a pending or already started reboot does
                // not record a failure.
                if (IsSuccessExitCode(exitCode))
                {
                    Log(string.Format(
                        "Successfully installed .NET {0} Windows Desktop runtime (exit code {1}).",
                        MinDotNet10Version.Major,
                        exitCode
                    ));
                }
                else
                {
                    RecordFailure(
                        exitCode,
                        string.Format(
                            "The .NET {0} runtime installer exited with unexpected exit code {1}.",
                            MinDotNet10Version.Major,
                            exitCode
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message goes into the recorded message; the full exception, including
                // its stack trace, is logged separately just below.
                RecordFailure(
                    null,
                    string.Format(
                        "Exception while installing the .NET {0} runtime: {1}",
                        MinDotNet10Version.Major,
                        ex.Message
                    )
                );

                Log(string.Format(
                    "Error during {0} of {1}: {2}",
                    nameof(ExecuteInstall), nameof(DotNet10Version), ex
                ));
            }

            // Non-blocking: never fail the overall install for this runtime.
            return NonBlockingResult();
        }

        /// <summary>
        /// Hook for reporting an install failure. By default it delegates to
        /// the <see cref="InstallFailureReporter"/>.
        /// </summary>
        protected virtual void OnInstallFailed(int? errorCode, string errorMessage)
        {
            // The version sent is the fixed 10.0.9 of the bundled installer, not any version found
            // on the machine.
            InstallFailureReporter.Report(
                errorCode,
                errorMessage,
                InstallRuntimeVersion
            );
        }

        /// <summary>
        /// Records the failure on the instance, logs it and delegates to
        /// <see cref="OnInstallFailed"/>.
        /// </summary>
        private void RecordFailure(int? errorCode, string errorMessage)
        {
            LastInstallErrorCode = errorCode;
            LastInstallErrorMessage = errorMessage;

            Log(string.Format(
                ".NET {0} runtime install FAILED (non-blocking). ErrorCode={1}. {2}",
                MinDotNet10Version.Major,
                errorCode.HasValue ? errorCode.Value.ToString() : "n/a",
                errorMessage
            ));

            // Wrapped so that an exception from the reporter or from an override cannot escape
            // RecordFailure and turn the non-blocking install into a thrown error.
            try
            {
                OnInstallFailed(errorCode, errorMessage);
            }
            catch (Exception ex)
            {
                Log(string.Format(
                    "Error while handling {0} for {1}: {2}",
                    nameof(OnInstallFailed), nameof(DotNet10Version), ex
                ));
            }
        }

        private static bool IsSuccessExitCode(int exitCode)
        {
            switch (exitCode)
            {
                case ExitCodeSuccess:
                case ExitCodeRebootRequired:
                case ExitCodeRebootInitiated:
                    return true;
                default:
                    return false;
            }
        }

        private static CheckResult NonBlockingResult()
        {
            // Always Success - this runtime install must not block the whole install.
            return CheckResult.Success;
        }

        private bool IsInstalledViaListRuntimes(Version minRuntimeVersion)
        {
            var dotnetPath = DotnetInstallPath;
            // Falls back to the bare name so the process start resolves dotnet through PATH. If
            // that start also fails, StartWithOutputRedirect catches the exception and the check
            // returns false.
            if (!File.Exists(dotnetPath))
            {
                Log(string.Format(
                    "DotnetFileName could not be found at {0}. Using environment",
                    dotnetPath
                ));
                dotnetPath = "dotnet";
            }

            // Each output line has the form 'Microsoft.NETCore.App 10.0.9 [C:\Program
            // Files\dotnet\shared\Microsoft.NETCore.App]', which RuntimeVersionMeetsMinVersion
            // splits on spaces.
            var info = new ProcessStartInfo(dotnetPath, "--list-runtimes")
            {
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            if (!StartWithOutputRedirect(info, out var data, out var errors))
            {
                Log(string.Format(
                    "{0} failed to determine if .NET {1} is installed.",
                    nameof(IsInstalledViaListRuntimes),
                    minRuntimeVersion.Major
                ));
                return false;
            }

            var windowsDesktopIsInstalled = false;
            var netCoreIsInstalled = false;
            // The list can hold nulls, because the final output event carries null Data; the
            // whitespace check skips those entries.
            foreach (var runtime in data)
            {
                if (string.IsNullOrWhiteSpace(runtime))
                {
                    continue;
                }

                // Lines containing (x86) are skipped so only the 64-bit install counts. Each flag
                // is set at most once, and the loop stops as soon as both runtime families are
                // satisfied.
                if (!netCoreIsInstalled
                    && runtime.StartsWith(NetCoreAppName, StringComparison.OrdinalIgnoreCase)
                    && !runtime.Contains("(x86)")
                    && RuntimeVersionMeetsMinVersion(runtime, minRuntimeVersion))
                {
                    netCoreIsInstalled = true;
                }

                if (!windowsDesktopIsInstalled
                    && runtime.StartsWith(WindowsDesktopAppName, StringComparison.OrdinalIgnoreCase)
                    && !runtime.Contains("(x86)")
                    && RuntimeVersionMeetsMinVersion(runtime, minRuntimeVersion))
                {
                    windowsDesktopIsInstalled = true;
                }

                if (netCoreIsInstalled && windowsDesktopIsInstalled)
                {
                    break;
                }
            }

            // Text on standard error is only logged; the result still comes from whatever standard
            // output lines were parsed.
            if (errors.Length > 0)
            {
                // Do NOT throw here: a non-blocking prereq should degrade gracefully.
                Log(string.Format(
                    "Errors encountered while checking .NET {0} runtime: {1}",
                    minRuntimeVersion.Major,
                    errors
                ));
            }

            return netCoreIsInstalled && windowsDesktopIsInstalled;
        }

        private bool RuntimeVersionMeetsMinVersion(string runtime, Version minVersion)
        {
            // Needs at least three space-separated parts: name, version and path. For
            // 'Microsoft.WindowsDesktop.App 10.0.9 [C:\...]', index 1 is '10.0.9'.
            var runtimeInfo = runtime?.Split(' ');
            if (runtimeInfo == null || runtimeInfo.Length < 3)
            {
                return false;
            }

            // A preview version such as 10.0.0-rc.1 fails Version.TryParse and so counts as not
            // meeting the minimum.
            if (Version.TryParse(runtimeInfo[1], out var installedVersion))
            {
                // For example, 10.0.9 passes against 10.0.0, while 9.0.5 and 11.0.0 both fail
                // because the major must equal 10.
                if (installedVersion.Major == minVersion.Major && installedVersion >= minVersion)
                {
                    return true;
                }
            }

            return false;
        }

        private bool StartWithOutputRedirect(
            ProcessStartInfo info,
            out IList<string> data,
            out StringBuilder errors
        )
        {
            data = new List<string>();
            errors = new StringBuilder();

            try
            {
                // The handlers fill these locals, which are copied to the out parameters only
                // after a normal exit. An exception leaves the caller with the empty collections
                // created above.
                var tempData = new List<string>();
                var tempErrors = new StringBuilder();
                using (var process = new Process())
                {
                    process.StartInfo = info;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardOutput = true;

                    // Trim is null-conditional because the last event has null Data; that null is
                    // still added to the list.
                    process.OutputDataReceived += (sender, args) => tempData.Add(args.Data?.Trim());
                    process.ErrorDataReceived += (sender, args) => tempErrors.Append(args.Data?.Trim());

                    process.Start();

                    // Asynchronous reading of both streams starts after Start and before
                    // WaitForExit, so neither pipe can fill up and stall the child process.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // Parameterless WaitForExit also waits until the asynchronous output is
                    // drained, so tempData is complete here. There is no timeout, so a dotnet
                    // process that never exits blocks this call.
                    process.WaitForExit();

                    data = tempData;
                    errors = tempErrors;

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("Error during {0}: {1}", nameof(StartWithOutputRedirect), ex));
            }

            return false;
        }
    }
}
