/*
 * Downloads, then installs, the requirements the machine lacks, showing each step's rank and
 * percentage. It starts on a click, or on load when the immediate-start flag is set. A failed step
 * swaps in a cancelling warning; success shuts down with code 2 when a restart is needed,
 * otherwise 0.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SetupHelper.Service;
using SetupHelper.Service.Download;
using SetupHelper.Service.Install;
using SetupHelper.Service.Progress;
using SetupHelper.Service.Shutdown;

namespace SetupHelper.Views
{
    public partial class Downloader : UserControl
    {
        public Downloader()
        {
            InitializeComponent();
            // Collects the missing requirements before any install can start; later calls return
            // at once.
            InstallerService.EnsureInitializationComplete();
            Loaded += (sender, e) =>
            {
                if (InstallerService.StartInstallImmediately)
                {
                    StartInstall();
                }
            };
        }

        private void OnInstallClick(object sender, RoutedEventArgs e)
        {
            StartInstall();
        }

        private async void StartInstall()
        {
            // Disabled first, so a second click cannot start a second run.
            InstallButton.IsEnabled = false;

            // Progress<T> is created here on the UI thread, so reports from the worker thread
            // update the controls on that thread.
            var downloadProgress = ProgressShownAs("Downloading");
            if (!await Task.Run(() => DownloadService.DownloadAllInstallRequirementsAsync(progress: downloadProgress)))
            {
                Window.GetWindow(this).Content = new Warning("Failed to download all install requirements.", NextStepType.Cancel);
                return;
            }

            var installProgress = ProgressShownAs("Installing");
            var installResult = await Task.Run(() => InstallService.InstallAllRequirements(installProgress));
            if (!installResult.IsValid)
            {
                Window.GetWindow(this).Content = new Warning(installResult.ErrorMessage, NextStepType.Cancel);
                return;
            }

            ShutdownWithReasonService.ShutdownWithReason(InstallerService.RestartRequired ? 2 : 0, "Successfully installed!");
        }

        private IProgress<SetupProgress> ProgressShownAs(string step)
        {
            return new Progress<SetupProgress>(progress =>
            {
                StatusText.Text = $"{step} {progress.Rank} of {progress.Total}…";
                ProgressBar.Value = progress.Percentage;
            });
        }
    }
}
