using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SetupHelper.InstallRequirements;
using SetupHelper.Service;
using SetupHelper.Service.Progress;

namespace SetupHelper.Tests
{
    /// <summary>
    /// Puts the test run in the place of the setup program: this assembly becomes the entry
    /// assembly, so bundled files are looked up beside it; the folders that the code reads from the
    /// environment point at a temp folder; and the scripts written to <see cref="BinFolder"/> come
    /// first on PATH.
    /// </summary>
    internal static class TestMachine
    {
        public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SetupHelper.Tests", Guid.NewGuid().ToString())).FullName;
        public static readonly string ProgramFiles = Directory.CreateDirectory(Path.Combine(Folder, "ProgramFiles")).FullName;
        public static readonly string BinFolder = Directory.CreateDirectory(Path.Combine(Folder, "bin")).FullName;
        public static readonly string BundledVcRedist2015 = Path.Combine(Path.GetDirectoryName(typeof(TestMachine).Assembly.Location), "prereq", "vcredist_2015", "vc_redist.x64.exe");

        /// <summary>
        /// The requirements as the run's first EnsureInitializationComplete lists them, started with
        /// /force and with the VC++ 2015 installer bundled.
        /// </summary>
        public static readonly List<InstallRequirement> FirstRequirements;

        static TestMachine()
        {
            // The test host runs tests in an application domain without an entry assembly.
            if (Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestMachine).Assembly.Location);
            }

            Environment.SetEnvironmentVariable("ProgramFiles", ProgramFiles);
            Environment.SetEnvironmentVariable("SystemDrive", "/");
            Environment.SetEnvironmentVariable("PATH", BinFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            Directory.CreateDirectory(Path.GetDirectoryName(BundledVcRedist2015));
            File.WriteAllText(BundledVcRedist2015, "bundled");
            InstallerService.ForcedReinstall = true;
            InstallerService.EnsureInitializationComplete();
            InstallerService.ForcedReinstall = false;
            FirstRequirements = InstallerService.InstallRequirements.ToList();
        }

        /// <summary>
        /// Makes sure that the set-up above has run.
        /// </summary>
        public static void Prepare()
        {
        }

        public static void UseRequirements(params InstallRequirement[] requirements)
        {
            InstallerService.InstallRequirements.Clear();
            InstallerService.InstallRequirements.AddRange(requirements);
        }

        /// <summary>
        /// Writes an executable shell script; its arguments go to <paramref name="name"/>.args.
        /// </summary>
        public static string Script(string folder, string name, string body)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, $"#!/bin/sh\necho \"$@\" > \"{ArgumentsFile(name)}\"\n{body}\n");
            Process.Start(new ProcessStartInfo("chmod", $"+x \"{path}\"") { UseShellExecute = false }).WaitForExit();
            return path;
        }

        public static string ArgumentsFile(string name) => Path.Combine(Folder, name + ".args");

        /// <summary>
        /// Starts a copy of sleep under the name of a blocking application.
        /// </summary>
        public static Process StartBlockingApp(string processName)
        {
            var path = Path.Combine(Folder, processName);
            File.Copy("/bin/sleep", path, true);
            return Process.Start(new ProcessStartInfo(path, "60") { UseShellExecute = false });
        }
    }

    internal class RecordedProgress : IProgress<SetupProgress>
    {
        public readonly List<SetupProgress> Reports = new List<SetupProgress>();

        public void Report(SetupProgress value)
        {
            lock (Reports)
            {
                Reports.Add(value);
            }
        }
    }

    internal static class Program
    {
        /// <summary>
        /// Lets the test assembly be executed, which makes it the entry assembly.
        /// </summary>
        private static void Main()
        {
        }
    }
}
