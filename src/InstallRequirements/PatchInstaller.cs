/*
 * Applies update patches to an existing Pelvato install. ExecuteInstall copies the bundled updater
 * into the Tools folder and reads the file version of the Windows service host. It then stops the
 * service, runs the updater with that version as its only argument, and restarts the service.
 * Finally it deletes or renames the updater according to its exit code. Every path returns
 * Success, so patch problems appear only in the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    public class PatchInstaller : InstallRequirement
    {
        private readonly string _windowsServiceFilePath;
        private readonly string _toolsFolder;
        private readonly string _binariesFolder;
        private readonly IPelvatoWindowsServiceHelper _pelvatoWindowsServiceHelper;

        private int AnticipatedMaxInstallTimeInSeconds { get; } = 20;

        public const string Filename = "ItOps.ApplicationUpdates.Desktop.Standalone.exe";

        public PatchInstaller()
        {
            // %ProgramFiles% is expanded for the current process, so a 32-bit process gets the x86
            // Program Files folder.
            var pelvatoFolder = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Pelvato");
            _binariesFolder = Path.Combine(pelvatoFolder, "binaries");
            _toolsFolder = Path.Combine(pelvatoFolder, "Tools");
            _windowsServiceFilePath = Path.Combine(_binariesFolder, "Pelvato.WindowsService.Host.exe");
            _pelvatoWindowsServiceHelper = new PelvatoWindowsServiceWrapper();
        }

        public override void Log(object message)
        {
            Logger.Log<PatchInstaller>(message);
        }

        public override string RelativeFilePath
        {
            get { return "prereq/ApplicationUpdates/9.17/ItOps.ApplicationUpdates.Desktop.Standalone.exe"; }
        }

        public override bool RequiresDownload
        {
            get { return true; }
        }

        public override bool IsInstalled()
        {
            // Always false, so the patch step is never reported as already present.
            return false;
        }

        /// <summary>
        /// Determines which application updates have to be applied and executes the patch installer
        /// </summary>
        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            try
            {
                var pathInTools = Path.Combine(_toolsFolder, Filename);
                // A failed copy is only logged and does not stop the patch run.
                File.Copy(LocalFilePath, pathInTools, true);
                Log($"Saved a copy in tools for use outside installer - {Filename}");
            }
            catch (Exception ex)
            {
                Log($"Unable to save a copy in tools for use outside installer - {Filename} - {ex.Message}");
            }

            // If the service host is missing, nothing is patched and the service is never stopped.
            var serviceVersion = GetVersionOfAssembly(_windowsServiceFilePath);
            if (serviceVersion == null)
            {
                Log("Unable to determine Pelvato version. Cannot automatically apply updates.");
                return CheckResult.Success;
            }

            if (!_pelvatoWindowsServiceHelper.StopWindowsService())
            {
                Log("Unable to stop windows service. Cannot automatically apply updates.");
                return CheckResult.Success;
            }

            var exitCode = ExternalProcessExecutor.Install(LocalFilePath, serviceVersion.ToString(),
                AnticipatedMaxInstallTimeInSeconds, reportProgress, startInfo =>
                {
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }, false);

            if (exitCode == 1)
            {
                Log("Application updates were applied, going to restart windows service");
            }
            else
            {
                Log("Application updates were NOT applied, going to restart windows service");
            }

            _pelvatoWindowsServiceHelper.RestartWindowsService();

            try
            {
                var configFilePath = LocalFilePath + ".config";

                // Codes 0 and 1 delete the updater and its .config. Any other code renames both
                // with a tick-count suffix so they are kept. If the .config is missing, the
                // updater may already be renamed when the exception is logged.
                if (exitCode == 0 || exitCode == 1) //success or restart service needed
                {
                    File.Delete(LocalFilePath);
                    File.Delete(configFilePath);
                }
                else //needs some other intervention
                {
                    File.Move(LocalFilePath, LocalFilePath + "_" + DateTime.Now.Ticks);
                    File.Move(configFilePath, configFilePath + "_" + DateTime.Now.Ticks);
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }

            return CheckResult.Success;
        }

        private static Version GetVersionOfAssembly(string path)
        {
            if (File.Exists(path))
            {
                // Uses the Win32 file version resource, not the assembly version.
                return new Version(FileVersionInfo.GetVersionInfo(path).FileVersion);
            }

            return null;
        }
    }
}
