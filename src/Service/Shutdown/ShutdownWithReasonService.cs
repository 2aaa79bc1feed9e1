using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Threading;
using SetupHelper.Service.Silent;

namespace SetupHelper.Service.Shutdown
{
    // Pass error code back to UpdaterApp
    public static class ShutdownWithReasonService
    {
        private const string PelvatoUpdateServiceName = "Pelvato-Update-Service";
        private const string UpdaterFolder = @"C:\Program Files\Pelvato\Updater";
        private const string RunLocalBootStrapperFileName = "runLocalBootStrapperResult.txt";
        
        /// <summary>
        /// Logs the exit reason and writes the exit code to the file and exits the application.
        /// If exit reason is that there's already another instance of the bootstrapper running,
        /// it will not attempt to start the Pelvato-Update-Service or to write to the file.
        /// </summary>
        /// <param name="exitCode">The exit code to return to the calling application.</param>
        /// <param name="reason">The reason for closing setup helper.</param>
        public static void ShutdownWithReason(int exitCode, string reason)
        {
            Logger.Log(typeof(ShutdownWithReasonService).FullName, $"Exiting with exit code {exitCode}. Reason: {reason}");

            if (reason != ExitReason.AlreadyRunning)
            {
                var resultFile = Path.Combine(UpdaterFolder, RunLocalBootStrapperFileName);

                try
                {
                    var writeResultFile = true;
                    var startupTimeout = TimeSpan.FromMinutes(3);
                    using var updateService = new ServiceController(PelvatoUpdateServiceName);

                    // Refresh and check status
                    updateService.Refresh();
                    if (updateService.Status != ServiceControllerStatus.Running)
                    {
                        Logger.Log<string>($"{PelvatoUpdateServiceName} is not running. Attempting to start it.");
                        try
                        {
                            if (updateService.Status == ServiceControllerStatus.Stopped)
                            {
                                updateService.Start();
                            }

                            // Good enough for service start, give it a timeout to start.
                            updateService.WaitForStatus(ServiceControllerStatus.Running, startupTimeout);
                            Logger.Log<string>($"{PelvatoUpdateServiceName} started successfully.");
                        }
                        catch (System.ServiceProcess.TimeoutException timeoutEx)
                        {
                            // Service might take some time to start, try to start it manually.
                            // https://stackoverflow.com/questions/32993120/cant-start-service-maximum-wait-time-exceeded
                            Logger.Log(
                                $"{PelvatoUpdateServiceName} didn't start within timeout. Attempting to start it manually.",
                                timeoutEx);

                            try
                            {
                                updateService.Start();
                                updateService.WaitForStatus(ServiceControllerStatus.Running, startupTimeout);
                                Logger.Log<string>($"{PelvatoUpdateServiceName} started successfully after manual start.");
                            }
                            catch (Exception startEx)
                            {
                                Logger.Log($"Could not start the {PelvatoUpdateServiceName}.", startEx);
                                KillPelvatoLauncherProcess();
                                writeResultFile = false;
                            }
                        }
                        catch (Exception startEx)
                        {
                            Logger.Log($"Could not start the {PelvatoUpdateServiceName}.", startEx);
                            KillPelvatoLauncherProcess();
                            writeResultFile = false;
                        }
                    }

                    if (writeResultFile)
                    {
                        File.WriteAllText(resultFile, exitCode.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log($"bootstrapper failed to write or delete file :{resultFile} .", ex);

                    KillPelvatoLauncherProcess();
                }
            }

            var dispatcher = Application.Current?.Dispatcher;

            if (dispatcher == null)
            {                
                // most likely dispatcher is null because app was force closed from the dialog
                Logger.Log(typeof(ShutdownWithReasonService).FullName, $"Using Environment.Exit as dispatcher is null.");
                Environment.Exit(exitCode);

                return;
            }

            if (dispatcher.CheckAccess())
            {
                Application.Current.Shutdown(exitCode);
            }
            else
            {
                dispatcher.Invoke(() => { Application.Current.Shutdown(exitCode); }, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Kills any PelvatoLauncher processes running on the system.
        /// </summary>
        /// <remarks>
        /// If the PelvatoLauncher process is killed, the Pelvato-Update-Service can be restarted.
        /// This method ensures that any PelvatoLauncher processes are closed before attempting to
        /// restart the Pelvato-Update-Service.
        /// </remarks>
        private static void KillPelvatoLauncherProcess()
        {
            try
            {
                var processes = Process.GetProcessesByName("PelvatoLauncher");

                // If there are no existing processes, don't go any further.
                if (processes.Length == 0)
                {
                    return;
                }

                // Windows API docs guarantee the array won't be null.
                // https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.process.getprocessesbyname#system-diagnostics-process-getprocessesbyname(system-string)
                // ReSharper disable once PossibleNullReferenceException
                foreach (var process in processes)
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit();
                        Logger.Log<string>($"killed process PelvatoLauncher (ID: {process.Id})");
                    }
                    catch (Exception killEx)
                    {
                        Logger.Log($"Failed to kill process PelvatoLauncher (ID: {process.Id})", killEx);
                    }
                    finally
                    {
                        process.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, ex);
            }
        }
    }
}
