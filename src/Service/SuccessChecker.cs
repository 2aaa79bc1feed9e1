/*
 * Decides whether the install worked. The executable must exist at the path the installer
 * requirement gives, and then the Windows service must restart. The first failing step is logged
 * and gives false. The service helper is passed in, so any implementation of the interface can be
 * used.
 */
using System.IO;
using SetupHelper.InstallRequirements;

namespace SetupHelper.Service
{
    /// <summary>
    /// Validates the install: the program is in place and its service runs.
    /// </summary>
    public class SuccessChecker
    {
        private readonly IPelvatoWindowsServiceHelper _pelvatoWindowsServiceHelper;

        public SuccessChecker(IPelvatoWindowsServiceHelper pelvatoWindowsServiceHelper)
        {
            _pelvatoWindowsServiceHelper = pelvatoWindowsServiceHelper;
        }

        public bool InstallationSuccessful()
        {
            var exePath = PelvatoInstaller.ExePath();
            if (!File.Exists(exePath))
            {
                Logger.Log<SuccessChecker>($"{exePath} was not installed.");
                return false;
            }

            if (!_pelvatoWindowsServiceHelper.RestartWindowsService())
            {
                Logger.Log<SuccessChecker>("The Pelvato Windows service does not run.");
                return false;
            }

            return true;
        }
    }
}
