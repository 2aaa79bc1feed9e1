/*
 * Lists the running programs that block the install. The user can retry the pre-install check, or
 * end those programs first and then retry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SetupHelper.Service;
using SetupHelper.Service.PreInstall;

namespace SetupHelper.Views
{
    public partial class CloseApplications : UserControl
    {
        public CloseApplications(IReadOnlyCollection<string> names)
        {
            InitializeComponent();
            ApplicationList.ItemsSource = names;
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Content = PreInstallChecker.PerformPreInstallerCheckAndReturnNextControl();
        }

        private void OnCloseAndContinueClick(object sender, RoutedEventArgs e)
        {
            // Waits for each killed process to exit, so the rerun check no longer finds it
            // running.
            ProcessHandler.KillBlockingAppsSilently(true);
            OnRetryClick(sender, e);
        }
    }
}
