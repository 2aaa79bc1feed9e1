/*
 * Describes the WebView2 runtime prerequisite. The presence check is delegated to
 * WebViewInstallationChecker. When the runtime is absent, the bundled bootstrapper runs silently
 * through ExternalProcessExecutor. Any exception from the check is logged and counted as not
 * installed, so both IsInstalled and RequiresDownload then ask for an install.
 */
using System;
using System.Windows;
using SetupHelper.Forms;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    internal class WebView : InstallRequirement
    {
        public override void Log(object message)
        {
            Logger.Log<WebView>(message);
        }

        public override string RelativeFilePath
        {
            get { return "prereq/WebView/MicrosoftEdgeWebview2Setup.exe"; }
        }

        public override bool IsInstalled()
        {
            Log("Checking if required WebView is installed.");
            var is_installed = IsWebViewVersionInstalled();
            Log("WebView installed=" + is_installed);
            return is_installed;
        }

        private bool IsWebViewVersionInstalled()
        {
            try
            {
                // check if it was previously installed
                if (WebViewInstallationChecker.IsWebViewVersionInstalled())
                {
                    Log("WebView2 installation found.");
                    return true;
                }

                Log("WebView installation not detected.");
                return false;
            }
            catch (Exception ex)
            {
                // If there is no file -> was never installed
                Log("Cannot get the webview version " + ex.Message);
                return false;
            }
        }

        public override bool RequiresDownload
        {
            // Re-runs the full check on every read instead of caching, so each access logs again
            // and can give a new answer once the install has run.
            get { return !IsWebViewVersionInstalled(); }
        }

        private static string InstallationArguments
        {
            get { return " /silent /install"; }
        }

        private string InstallationExecutable
        {
            get { return LocalFilePath; }
        }

        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            // Whatever exit code Install returns is discarded, so this method always reports
            // Success.
            ExternalProcessExecutor.Install(
                InstallationExecutable, InstallationArguments, AnticipatedMaxInstallTimeInSeconds, reportProgress, null, true
            );
            return CheckResult.Success;
        }

        int AnticipatedMaxInstallTimeInSeconds { get; } = 5000;
    }
}
