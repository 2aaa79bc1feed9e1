using System;
using System.Net;
using System.Threading;
using SetupHelper.Extensions;

namespace SetupHelper.Service.Startup
{
    public static class AppStartupService
    {
        /// <summary>
        /// Thread safe semaphore indicating whether this bootstrapper exe instance is running.
        /// There can only be one running at any one time.
        /// </summary>
        /// <remarks>
        /// Name must match Wix variable EXE_TO_RUN.
        /// </remarks>
        private static readonly Semaphore PelvatoBootstrapperSingleInstanceSemaphore =
            new Semaphore(1, 1, "PELVATO_BOOTSTRAPPER_EXE");

        /// <summary>
        /// Initializes the setup helper feature and sets the flags based on the arguments passed.
        /// </summary>
        /// <param name="args">Specific feature arguments.</param>
        /// <returns>True if successful initialization, and false if failed.</returns>
        public static bool StartupAndSetFlags(string[] args)
        {
            if (!PelvatoBootstrapperSingleInstanceSemaphore.WaitOne(TimeSpan.FromMilliseconds(0)))
            {
                // Only a single instance of the bootstrapper can run at a time.
                //
                Logger.Log(typeof(AppStartupService).FullName, $"Only a single instance of the bootstrapper can run at once.");

                return false;
            }

            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

            // The proxy needs to be set to DefaultWebProxy before the HttpClient is used.
            if (WebRequest.DefaultWebProxy == null)
            {
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }

            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;

            if (args.Length > 0)
            {
                foreach (var arg in args)
                {
                    if (arg.EqualsIgnoreCase("silent", "/silent", "/s"))
                    {
                        InstallerService.Silent = true;
                    }
                    else if (arg.EqualsIgnoreCase("force", "/force", "/f"))
                    {
                        InstallerService.ForcedReinstall = true;
                    }
                    else if (arg.EqualsIgnoreCase("immediate", "/immediate", "/i"))
                    {
                        InstallerService.StartInstallImmediately = true;
                    }
                    else if (arg.EqualsIgnoreCase("force-immediate", "/force-immediate", "/fi"))
                    {
                        InstallerService.ForcedReinstall = true;
                        InstallerService.StartInstallImmediately = true;
                    }
                    else if (arg.EqualsIgnoreCase("random-codes", "/random-codes", "/r"))
                    {
                        InstallerService.UseRandomCodes = true;
                    }
                }
            }

            return true;
        }
    }
}
