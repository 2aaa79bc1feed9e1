using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;

namespace SetupHelper.Service
{
    /// <summary>
    /// Provides methods to check for the installation of Microsoft Edge WebView.
    /// </summary>
    public static class WebViewInstallationChecker
    {
        // Import LoadLibrary from kernel32.dll
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LoadLibrary(string dllToLoad);

        // Set once this process has loaded the loader it extracted; the loaded file can't be rewritten.
        private static bool _loaderLoaded;

        private static void LoadWebView2Loader()
        {
            try
            {
                string dllName = "WebView2Loader.dll";
                string tempPath = Path.Combine(Path.GetTempPath(), dllName);

                if (!_loaderLoaded)
                {
                    // Extract DLL from embedded resource, replacing any file already in temp, unless this process loaded it.
                    Assembly assembly = Assembly.GetExecutingAssembly();

                    // Use the correct Costura prefix based on the process architecture
                    // We don't do AnyCPU builds for SetupHelperExe so this shouldn't cause any issues.
                    string platformFolder = Environment.Is64BitProcess ? "costura64" : "costura32";
                    string resourceName = $"SetupHelper.{platformFolder}.{dllName}";

                    using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
                    {
                        if (resourceStream == null)
                        {
                            throw new Exception($"Could not find embedded resource: {resourceName}");
                        }

                        using (FileStream fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                        {
                            resourceStream.CopyTo(fileStream);
                        }
                    }
                }

                // Load the DLL
                IntPtr hModule = LoadLibrary(tempPath);
                if (hModule == IntPtr.Zero)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Exception($"Failed to load {tempPath}, error code: {errorCode}");
                }
                _loaderLoaded = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if the Microsoft Edge WebView2 runtime is installed on the system.
        /// </summary>
        /// <returns>True if WebView2 is installed, false otherwise.</returns>
        /// <exception cref="Exception">Throws an exception if there's an error during the check.</exception>
        public static bool IsWebViewVersionInstalled()
        {
            try
            {
                LoadWebView2Loader();

                CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);

                return true; // WebView2 is installed
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return false; // WebView2 is not installed
            }
            catch (Exception ex)
            {
                throw ex; // Unexpected exception
            }
        }
    }
}
