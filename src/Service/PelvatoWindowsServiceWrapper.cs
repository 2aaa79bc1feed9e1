/*
 * Controls the product's Windows service through ServiceController. Restart stops the service
 * first and starts it only when the stop succeeded. Each step waits up to one minute for the
 * target status. Any exception, a timeout included, is logged and turned into false.
 */
using System;
using System.ServiceProcess;

namespace SetupHelper.Service
{
    /// <summary>
    /// Stops and starts the Pelvato Windows service, waiting a bounded time for each status.
    /// </summary>
    public class PelvatoWindowsServiceWrapper : IPelvatoWindowsServiceHelper
    {
        /// <summary>
        /// The service that runs binaries\Pelvato.WindowsService.Host.exe.
        /// </summary>
        public const string ServiceName = "Pelvato.WindowsService.Host";

        private static readonly TimeSpan StatusTimeout = TimeSpan.FromMinutes(1);

        public bool StopWindowsService()
        {
            try
            {
                using (var service = new ServiceController(ServiceName))
                {
                    // A service that is already stopped needs no call, so the method returns true
                    // at once.
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Could not stop the {ServiceName} service.", ex);
                return false;
            }
        }

        public bool RestartWindowsService()
        {
            if (!StopWindowsService())
            {
                return false;
            }

            try
            {
                // A new controller reads the current status instead of the one cached by the stop
                // step.
                using (var service = new ServiceController(ServiceName))
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Could not start the {ServiceName} service.", ex);
                return false;
            }
        }
    }
}
