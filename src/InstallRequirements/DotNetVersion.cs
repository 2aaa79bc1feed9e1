/*
 * Handles the .NET 8 Windows Desktop runtime prerequisite with the same dotnet --list-runtimes
 * parsing as the .NET 10 requirement, but its failures count. Any text on standard error makes the
 * check throw, which IsInstalled turns into false. An exception from the installer makes
 * ExecuteInstall return a failed CheckResult. Both Microsoft.NETCore.App and
 * Microsoft.WindowsDesktop.App must be present at major 8 and at least 8.0.0, and x86 entries are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    internal class DotNetVersion : InstallRequirement
    {
        /// <summary>
        /// Acts as both floor and ceiling because of the major-version rule: 8.0.3 passes, while
        /// 9.0.0 does not.
        /// </summary>
        private static readonly Version DotNetVersionToCheck = new Version(8, 0, 0);
        private const string DotnetFileName = "dotnet.exe";
        /// <summary>
        /// Being a property, the temp-folder log path is rebuilt on every read.
        /// </summary>
        private static string InstallationArguments
        {
            get { return " /repair /q /norestart /log \"" + Path.Combine(Path.GetTempPath(), "NetRuntimeInstall.log") + "\""; }
        }

        private static string DotnetInstallPath
        {
            // Removing " (x86)" points a 32-bit process at the 64-bit Program Files\dotnet folder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", string.Empty), "dotnet", DotnetFileName); }
        }

        private string InstallationExecutable
        {
            get { return LocalFilePath; }
        }

        public override void Log(object message)
        {
            Logger.Log<DotNetVersion>(message);
        }

        public override string RelativeFilePath
        {
            get { return "prereq/DotNetVersions/windowsdesktop-runtime-8.0.3-win-x64.exe"; }
        }

        public override bool IsInstalled()
        {
            try
            {
                // The exceptions caught here include the one thrown when dotnet writes to standard
                // error. Standard error output alone therefore marks the runtime as missing and
                // leads to an install.
                return IsDotNetInstalled();
            }
            catch (Exception ex)
            {
                Log(string.Format("Error during {0} of {1}: {2}", nameof(IsInstalled), nameof(DotNetVersion), ex));
                return false;
            }
        }

        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            try
            {
                // The exit code returned by Install is ignored; only an exception produces a
                // failed CheckResult.
                ExternalProcessExecutor.Install(InstallationExecutable, InstallationArguments, AnticipatedMaxInstallTimeInSeconds, reportProgress, null, true);
            }
            catch (Exception ex)
            {
                Log(string.Format("Error during {0} of {1}: {2}", nameof(ExecuteInstall), nameof(DotNetVersion), ex));
                return new CheckResult(false, "Failed to install .NET version.");
            }
            return CheckResult.Success;
        }

        private bool IsDotNetInstalled()
        {
            Log(string.Format("Checking if required .NET {0} runtime is installed.", DotNetVersionToCheck));
            var is_installed = IsDotNetRuntimeInstalled(DotNetVersionToCheck);
            Log(string.Format(".NET {0} installed=", DotNetVersionToCheck) + is_installed);
            return is_installed;
        }

        private bool IsDotNetRuntimeInstalled(Version minRuntimeVersion)
        {
            var dotnetPath = DotnetInstallPath;
            if (!File.Exists(dotnetPath))
            {
                Log("DotnetFileName could not be found at " + dotnetPath + ".  Using environment");
                // The bare name is resolved through PATH. A start failure there is caught in
                // StartWithOutputRedirect and yields false.
                dotnetPath = "dotnet";
            }

            var info = new ProcessStartInfo(dotnetPath, "--list-runtimes")
            {
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            if (!StartWithOutputRedirect(info, out var data, out var errors))
            {
                Log(string.Format(
                    "{0} failed to determine if {1} is installed.",
                    nameof(IsDotNetRuntimeInstalled),
                    minRuntimeVersion
                ));
                return false;
            }

            var windowsDesktopIsInstalled = false;
            var netCoreIsInstalled = false;
            foreach (var runtime in data)
            {
                if (string.IsNullOrWhiteSpace(runtime))
                {
                    continue;
                }

                // The version is parsed only for lines that already match the runtime name and are
                // not x86; each flag is set at most once.
                if (!netCoreIsInstalled && runtime.StartsWith("Microsoft.NETCore.App", StringComparison.OrdinalIgnoreCase) && !runtime.Contains("(x86)"))
                {
                    if (RuntimeVersionMeetsMinVersion(runtime, minRuntimeVersion))
                    {
                        netCoreIsInstalled = true;
                    }
                }
                if (!windowsDesktopIsInstalled && runtime.StartsWith("Microsoft.WindowsDesktop.App", StringComparison.OrdinalIgnoreCase) && !runtime.Contains("(x86)"))
                {
                    if (RuntimeVersionMeetsMinVersion(runtime, minRuntimeVersion))
                    {
                        windowsDesktopIsInstalled = true;
                    }
                }

                if (netCoreIsInstalled && windowsDesktopIsInstalled)
                {
                    break;
                }
            }

            // Thrown after parsing, so any standard error text discards the result even when both
            // runtimes were found. IsInstalled catches it and reports not installed.
            if (errors.Length > 0)
                throw new Exception(string.Format("Errors encountered while checking if .NET {0} Runtime is installed: {1}", minRuntimeVersion.Major, errors));

            return netCoreIsInstalled && windowsDesktopIsInstalled;
        }

        private bool RuntimeVersionMeetsMinVersion(string runtime, Version minVersion)
        {
            // Expects 'name version [path]'. For 'Microsoft.NETCore.App 8.0.3 [C:\...]', index 1
            // is 8.0.3, which passes against 8.0.0.
            var runtimeInfo = runtime?.Split(' ');
            if (runtimeInfo == null || runtimeInfo.Length < 3)
            {
                return false;
            }
            if (Version.TryParse(runtimeInfo[1], out var installedVersion))
            {
                if (installedVersion.Major == minVersion.Major && installedVersion >= minVersion)
                {
                    return true;
                }
            }
            return false;
        }

        private bool StartWithOutputRedirect(ProcessStartInfo info, out IList<string> data, out StringBuilder errors)
        {
            data = new List<string>();
            errors = new StringBuilder();

            try
            {
                var tempData = new List<string>();
                var tempErrors = new StringBuilder();
                using (var process = new Process())
                {
                    process.StartInfo = info;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardOutput = true;

                    // Data is null on the final callback, so a null entry can reach the list; the
                    // caller's whitespace check skips it.
                    process.OutputDataReceived += (sender, args) =>
                    {
                        tempData.Add(args.Data?.Trim());
                    };
                    process.ErrorDataReceived += (sender, args) =>
                    {
                        tempErrors.Append(args.Data?.Trim());
                    };
                    process.Start();

                    // Both streams are read asynchronously before waiting, so a full pipe cannot
                    // stall the child. WaitForExit has no timeout.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    process.WaitForExit();

                    //set data and errors only if the process exited properly
                    //cant set them outside (because the EventHandler tries to access them from arbitrary thread and gets a compiler error if we directly use the local variable)
                    data = tempData;
                    errors = tempErrors;

                    return true;
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Error during {0}: {1}", nameof(StartWithOutputRedirect), ex);
                Log(message);
            }
            return false;
        }

        private int AnticipatedMaxInstallTimeInSeconds { get; } = 200; // 200 because some people may be on slow network
    }
}
