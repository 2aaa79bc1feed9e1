using System;
using System.Diagnostics;
using System.IO;
using SetupHelper.Service;
using SetupHelper.Service.Progress;

namespace SetupHelper.InstallRequirements
{
    internal class VcRedistributable2015 : InstallRequirement
    {
        // ReSharper disable once InconsistentNaming
        private const int _anticipatedMaxInstallTimeInSeconds = 60;

        private static readonly Version _minVcRedistVersion = new Version("14.28"); // Earliest possible version that could support win11 24h2.

        private static string _installationArguments =>
            $" /install /quiet /norestart /log \"{Path.Combine(Path.GetTempPath(), "VcRedist2015Install.log")}\"" ;
        
        /// <summary>
        /// Path to installer executable, to install package.
        /// </summary>
        private string InstallationExecutable => LocalFilePath;

        public override string RelativeFilePath => "prereq/vcredist_2015/vc_redist.x64.exe";

        public override void Log(object message) => Logger.Log<VcRedistributable2015>(message);

        public override bool IsInstalled()
        {
            string methodName = nameof(IsInstalled);
            try
            {
                Log($"Checking if {nameof(VcRedistributable2015)} is installed.");

                // Users may have different versions of the Microsoft Visual C++ Redistributable package installed on their computers, hence this logic.
                object registryValue = RegistryService.GetRegistryValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64\\Version");
                bool isInstalled = IsValidVcRedistVersion(registryValue?.ToString()?.Replace("v", ""));
                if (!isInstalled)
                {
                    // If not, we check the existence of the DLL file and retrieve its version.
                    try
                    {
                        string dllPath = Path.Combine(Environment.SystemDirectory, "vcruntime140.dll");
                        if (File.Exists(dllPath))
                        {
                            string dllVersion = FileVersionInfo.GetVersionInfo(dllPath)?.FileVersion;
                            isInstalled = IsValidVcRedistVersion(dllVersion);
                        }
                    }
                    catch(Exception ex)
                    {
                        Log($"Unable to perform fallback check for {nameof(VcRedistributable2015)}" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                Log($"{nameof(VcRedistributable2015)} installed = {isInstalled}");
                return isInstalled;
            }
            catch (Exception ex)
            {
                Log($"Error during {methodName} of {nameof(VcRedistributable2015)}: {ex}");
                return false;
            }
        }

        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            try
            {
                ExternalProcessExecutor.Install(InstallationExecutable, _installationArguments, expectedDurationInSeconds: _anticipatedMaxInstallTimeInSeconds, reportProgress);
            }
            catch (Exception ex)
            {
                Log($"Error during {nameof(ExecuteInstall)} of {nameof(VcRedistributable2015)}: {ex}");
                return new CheckResult(isValid: false, "Failed to install Visual C++ Redistributable.");
            }

            return CheckResult.Success;
        }

        private bool IsValidVcRedistVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return false;

            if (!Version.TryParse(version, out var result))
                return false;

            Log($"{nameof(VcRedistributable2015)} version {result} is installed.");

            // 14.28 at the time of writing this code. As we found that the package less than this is not supported on Win11 v24H2
            return result >= _minVcRedistVersion;
        }
    }
}
