/*
 * Runs .NET Framework tools (ngen.exe, regasm.exe) from the running runtime's install folder, as
 * chosen by a command-line switch and a file path. Main dispatches on the first argument; each
 * action builds the tool path with getNetDir and blocks in launchProcessAndWait until the tool
 * exits.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace setupHelper
{
    internal static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Fewer than two arguments shows a message box instead of running anything.
            if (args.Length > 1)
            {
                try
                {
                    // Unrecognised switches fall through to default and do nothing; any exception
                    // is swallowed.
                    switch (args[0])
                    {
                        case "-ngen":
                            // The app name is the file name without extension, e.g.
                            // "C:\app\Foo.exe" gives "Foo".
                            ngen(Path.GetFileNameWithoutExtension(args[1]), args[1]);
                            break;
                        case "-regasm":
                            regasmRegister(args[1]);
                            break;
                        case "-unregasm":
                            regasmUnregister(args[1]);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception)
                { }
            }
            else
            {
                MessageBox.Show("no arguments specified");
            }
        }

        static string getNetDir()
        {
            // Example: System32 under C:\Windows with runtime 4.0.30319 yields
            // C:\Windows\Microsoft.NET\Framework\v4.0.30319\.
            return Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"\Microsoft.NET\Framework\v" + Environment.Version.ToString(3) + @"\";
        }

        static void ngen(string appname, string path)
        {
            // Uninstalls by name first, then installs from the full path.
            launchProcessAndWait(getNetDir() + "ngen.exe", "uninstall " + appname + " /nologo");
            launchProcessAndWait(getNetDir() + "ngen.exe", "install \"" + path + "\" /nologo");
        }

        static void regasmRegister(string dll)
        {
            launchProcessAndWait(getNetDir() + "regasm.exe", "\"" + dll + "\" /codebase");
        }
        static void regasmUnregister(string dll)
        {
            launchProcessAndWait(getNetDir() + "regasm.exe", "\"" + dll + "\" /unregister");
        }

        static void launchProcessAndWait(string filename, string arguments, bool hidden = true)
        {
            var processInfo = new ProcessStartInfo(filename, arguments);
            if (hidden) 
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            var process = Process.Start(processInfo);

            // Polls HasExited every 200 ms, so callers block until the tool finishes.
            while (!process.HasExited)
                Thread.Sleep(200);
        }

    }
}
