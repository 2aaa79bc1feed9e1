/*
 * Checks the machine before an install and removes stale uninstall entries. The disk and drive
 * checks both start from the drive root of the expanded %ProgramFiles% path and return a
 * CheckResult. The disk check fails below 1024 MB free and passes with a message below 4096 MB.
 * The drive check fails when that root is not the system drive. The cleanup walks the machine-wide
 * uninstall key and deletes each entry whose display name matches the platform name and whose
 * install folder is gone.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SetupHelper.Platform;

namespace SetupHelper.Service
{
    /// <summary>
    /// Checks the machine before the install. The folders come from the environment, as the
    /// install requirements read them.
    /// </summary>
    public static class EnvironmentChecker
    {
        /// <summary>
        /// Megabytes here are binary, so the 1024 MB requirement is 1073741824 bytes.
        /// </summary>
        private const long BytesPerMegabyte = 1024 * 1024;
        private const long RequiredFreeSpaceInBytes = 1024 * BytesPerMegabyte;
        private const long LowFreeSpaceInBytes = 4096 * BytesPerMegabyte;
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private static string ProgramFilesFolder => Environment.ExpandEnvironmentVariables("%ProgramFiles%");

        public static CheckResult CheckDiskSpace()
        {
            var drive = new DriveInfo(Path.GetPathRoot(ProgramFilesFolder));
            // Integer division truncates: 1073741823 bytes free shows as 1023 MB, and the check
            // fails.
            var freeMegabytes = drive.AvailableFreeSpace / BytesPerMegabyte;
            if (drive.AvailableFreeSpace < RequiredFreeSpaceInBytes)
            {
                return new CheckResult(false,
                    $"Not enough disk space on drive {drive.Name}: the install needs {RequiredFreeSpaceInBytes / BytesPerMegabyte} MB and {freeMegabytes} MB are free.");
            }

            // This result is still valid, so only its message sets it apart from a clean pass.
            if (drive.AvailableFreeSpace < LowFreeSpaceInBytes)
            {
                return new CheckResult(true, $"Drive {drive.Name} is low on disk space: {freeMegabytes} MB are free.");
            }

            return new CheckResult(true, string.Empty);
        }

        public static CheckResult CheckProgramFilesPath()
        {
            // Trailing separators are trimmed on both sides, so a root of "C:\" and a system drive
            // of "C:" compare equal.
            var programFilesDrive = Path.GetPathRoot(ProgramFilesFolder).TrimEnd('\\', '/');
            var systemDrive = Environment.ExpandEnvironmentVariables("%SystemDrive%").TrimEnd('\\', '/');
            if (string.Equals(programFilesDrive, systemDrive, StringComparison.OrdinalIgnoreCase))
            {
                return CheckResult.Success;
            }

            return new CheckResult(false, $"The Program Files folder {ProgramFilesFolder} is not on the system drive {systemDrive}.");
        }

        /// <summary>
        /// Deletes the uninstall entries of the product whose install folder no longer exists;
        /// installs with random codes leave them behind.
        /// </summary>
        public static void CheckAndRemoveInvalidProductKeys()
        {
            using (var uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallKeyPath, true))
            {
                if (uninstallKey == null)
                {
                    return;
                }

                foreach (var productCode in uninstallKey.GetSubKeyNames())
                {
                    string installLocation;
                    // Opened read-only; deletion goes through the parent key, which was opened
                    // writable.
                    using (var productKey = uninstallKey.OpenSubKey(productCode))
                    {
                        // A sub-key that cannot be opened gives null here and is skipped, as a
                        // foreign product is.
                        if (!string.Equals(productKey?.GetValue("DisplayName") as string, ApplicationPlatform.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        installLocation = productKey.GetValue("InstallLocation") as string;
                    }

                    // With no recorded location, the default folder under Program Files decides
                    // whether the entry is kept.
                    if (string.IsNullOrEmpty(installLocation))
                    {
                        installLocation = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Pelvato");
                    }

                    if (Directory.Exists(installLocation))
                    {
                        continue;
                    }

                    Logger.Log(typeof(EnvironmentChecker).FullName, $"Removing product key {productCode}: its install folder {installLocation} no longer exists.");
                    // Deleting inside the loop is possible because GetSubKeyNames returned an
                    // array, not a live view of the key.
                    uninstallKey.DeleteSubKeyTree(productCode);
                }
            }
        }
    }
}
