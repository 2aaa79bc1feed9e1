/*
 * Handles the Visual C++ redistributable prerequisite, choosing the x64 or x86 installer by OS
 * architecture. IsInstalled reads the version string stored under the VisualStudio\10.0 VCRedist
 * registry key, and on 64-bit systems also tries the Wow6432Node path. ExecuteInstall runs the
 * bundled installer quietly and logs to the temp folder.
 */
using System;
using System.IO;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    internal class VcRedistributable : InstallRequirement
    {
        private static readonly bool Is64BitOs = OsArchitecture.Is64Bit;
        /// <summary>
        /// Selects both the installer folder and the registry key, e.g.
        /// prereq/vcredist_x64/vcredist_x64.exe on 64-bit Windows.
        /// </summary>
        private static readonly string OsArchitectureSuffix = Is64BitOs ? "x64" : "x86";
        private static string InstallationArguments
        {
            get { return " /q /log \"" + Path.Combine(Path.GetTempPath(), "vcredistInstall.log") + "\""; }
        }

        private string InstallationExecutable
        {
            get { return LocalFilePath; }
        }

        public override void Log(object message)
        {
            Logger.Log<VcRedistributable>(message);
        }

        public override string RelativeFilePath
        {
            get { return "prereq/vcredist_" + OsArchitectureSuffix + "/vcredist_" + OsArchitectureSuffix + ".exe"; }
        }

        public override bool IsInstalled()
        {
            Log("Checking if VcRedistributable is installed.");
            // registry paths are not consistent between versions
            var vcredistVersion = RegistryService.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\" + OsArchitectureSuffix + @"\Version");

            // 64 bit apps seem to find the keys anyway, but to be sure we'll explicitly check the wow6432node path
            if (Is64BitOs && !IsValidVcRedistVersion(vcredistVersion))
            {
                vcredistVersion = RegistryService.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\VisualStudio\10.0\VC\VCRedist\x64\Version");
            }

            var is_installed = IsValidVcRedistVersion(vcredistVersion);

            Log("VcRedistributable installed=" + is_installed);
            return is_installed;
        }

        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            // The installer's exit code is ignored, so this returns Success even if the install
            // failed.
            ExternalProcessExecutor.Install(InstallationExecutable, InstallationArguments, AnticipatedMaxInstallTimeInSeconds, reportProgress, null, true);
            return CheckResult.Success;
        }

        private static bool IsValidVcRedistVersion(object vcredistVersion)
        {
            var vcredistVersionString = vcredistVersion?.ToString();

            if (string.IsNullOrEmpty(vcredistVersionString))
            {
                return false;
            }

            // Compares text with the invariant culture, not numbers: 'v10.0.40219' passes because
            // '4' sorts after '3' at the first difference. A null or empty value already returned
            // false above.
            return string.Compare(vcredistVersionString, "v10.0.30319.01", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        int AnticipatedMaxInstallTimeInSeconds { get; } = 20;
    }
}
