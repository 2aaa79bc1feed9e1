using System.Windows;
using SetupHelper.Platform;
using SetupHelper.Service.PreInstall;

namespace SetupHelper.Forms
{
    /// <summary>
    /// Shows one screen at a time; a screen moves on by putting the next one in the content.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = ApplicationPlatform.Name;
            Content = PreInstallChecker.PerformPreInstallerCheckAndReturnNextControl();
        }
    }
}
