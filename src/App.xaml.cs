/*
 * Starts the setup app. It first sets the flags from the command-line arguments and exits with
 * code 1 when startup reports the app as already running. It then merges the platform's resource
 * dictionary. Finally it either runs the silent bootstrapper install or shows the main window.
 */
using System.Windows;
using SetupHelper.Forms;
using SetupHelper.Platform;
using SetupHelper.Service;
using SetupHelper.Service.Shutdown;
using SetupHelper.Service.Silent;
using SetupHelper.Service.Startup;

namespace SetupHelper
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (!AppStartupService.StartupAndSetFlags(e.Args))
            {
                ShutdownWithReasonService.ShutdownWithReason(1, ExitReason.AlreadyRunning);
                return;
            }

            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ApplicationPlatform.Resources });

            // In silent mode no window is shown, and the process ends with the install's own exit
            // code and reason.
            if (InstallerService.Silent)
            {
                var result = await SilentBootstrapperService.PerformSilentBootstrapperInstallAsync();
                ShutdownWithReasonService.ShutdownWithReason(result.ExitCode, result.Reason);
                return;
            }

            new MainWindow().Show();
        }
    }
}
