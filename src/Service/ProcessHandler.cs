/*
 * Finds and ends programs that hold files the install replaces. A fixed list pairs each process
 * name with a display name. The running check keeps the entries that have at least one process of
 * that name. The kill step ends every matching process, optionally waits for each one, and logs
 * each success or failure without stopping. The list property builds new objects on every read,
 * and the running check is lazy, so processes are looked up only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SetupHelper.Platform;

namespace SetupHelper.Service
{
    /// <summary>
    /// An application that has to be closed before the install, because the install replaces files
    /// that it holds.
    /// </summary>
    public class BlockingApplication
    {
        /// <summary>
        /// The name without ".exe", as Process.GetProcessesByName expects.
        /// </summary>
        public string ProcessName { get; }

        public string DisplayName { get; }

        public BlockingApplication(string processName, string displayName)
        {
            ProcessName = processName;
            DisplayName = displayName;
        }
    }

    public static class ProcessHandler
    {
        /// <summary>
        /// The Office programs that the Pelvato toolbar loads into, the installed program and its
        /// launcher.
        /// </summary>
        private static IEnumerable<BlockingApplication> BlockingApplications => new[]
        {
            new BlockingApplication("WINWORD", "Microsoft Word"),
            new BlockingApplication("EXCEL", "Microsoft Excel"),
            new BlockingApplication("OUTLOOK", "Microsoft Outlook"),
            new BlockingApplication("POWERPNT", "Microsoft PowerPoint"),
            new BlockingApplication(ApplicationPlatform.Name, ApplicationPlatform.Name),
            new BlockingApplication("PelvatoLauncher", "PelvatoLauncher")
        };

        public static IEnumerable<BlockingApplication> GetRunningProcesses()
        {
            return BlockingApplications.Where(app => Process.GetProcessesByName(app.ProcessName).Length > 0);
        }

        public static void KillBlockingAppsSilently(bool waitForExit)
        {
            foreach (var app in BlockingApplications)
            {
                foreach (var process in Process.GetProcessesByName(app.ProcessName))
                {
                    try
                    {
                        // A failure, such as a process that has already exited, is logged, and the
                        // loop moves on to the next process.
                        process.Kill();
                        if (waitForExit)
                        {
                            // Waits with no timeout until the process has exited, so its files are
                            // released before the caller goes on.
                            process.WaitForExit();
                        }

                        Logger.Log(typeof(ProcessHandler).FullName, $"Killed {app.DisplayName} (ID: {process.Id}).");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"Could not kill {app.DisplayName} (ID: {process.Id}).", ex);
                    }
                }
            }
        }
    }
}
