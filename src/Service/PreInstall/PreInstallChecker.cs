/*
 * Runs the pre-install checks in a fixed order (disk space, Program Files location, blocking
 * processes) and returns the first failure as its own result type, or Success if all pass. The
 * interactive path turns that result into the next screen, while the silent bootstrapper calls
 * PerformPreInstallerCheck directly and tells the outcomes apart by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SetupHelper.Views;

namespace SetupHelper.Service.PreInstall
{
    public static class PreInstallChecker
    {
        /// <summary>
        /// Maps each result type to the next screen: the two environment failures become a Warning
        /// with Cancel, blocking processes open CloseApplications, and Success leads to Downloader.
        /// </summary>
        public static UserControl PerformPreInstallerCheckAndReturnNextControl()
        {
            var preInstallCheckerResult = PerformPreInstallerCheck();

            switch (preInstallCheckerResult)
            {
                case NotEnoughDiskSpace notEnoughDiskSpace:
                    // If disk space check failed, cancel installation.
                    return new Warning(notEnoughDiskSpace.ErrorMessage, NextStepType.Cancel);
                case ProgramFilesOnIncorrectDrive programFilesOnIncorrectDrive:
                    // If Program Files check failed, cancel installation.
                    return new Warning(programFilesOnIncorrectDrive.ErrorMessage, NextStepType.Cancel);
                case BlockingProcessesRunning blockingProcessesRunning:
                    // If blocking process check failed, close applications.
                    return new CloseApplications(blockingProcessesRunning.BlockingProcessesNames);
                case Success success:
                    // If we have succeeded in all pre-install checks, everything is good.
                    UserControl downloaderControl = new Downloader();
                    // Downloader is created first so the Warning can hold it as the screen to show
                    // after Continue; an empty warning skips that extra screen.
                    return string.IsNullOrEmpty(success.Warning) ? downloaderControl : new Warning(success.Warning, NextStepType.Continue, downloaderControl);
                // PerformPreInstallerCheck returns only the four types handled above, so this
                // branch is reached only by another PreInstallCheckerResult subclass.
                default:
                    return new Warning("An unknown error occured. Please contact support for help.", NextStepType.Cancel);
            }
        }

        /// <summary>
        /// Stops at the first failing check, so later ones don't run: low disk space returns
        /// NotEnoughDiskSpace without enumerating processes.
        /// </summary>
        public static PreInstallCheckerResult PerformPreInstallerCheck()
        {
            var diskSpaceCheckResult = EnvironmentChecker.CheckDiskSpace();
            // A valid disk-space result can still carry text in ErrorMessage; that text becomes
            // the Success warning at the end.
            if (!diskSpaceCheckResult.IsValid)
            {
                // If disk space check failed, cancel installation.
                return new NotEnoughDiskSpace(diskSpaceCheckResult.ErrorMessage);
            }

            var programFilesCheckResult = EnvironmentChecker.CheckProgramFilesPath();
            if (!programFilesCheckResult.IsValid)
            {
                // If Program Files check failed, cancel installation.
                return new ProgramFilesOnIncorrectDrive(programFilesCheckResult.ErrorMessage);
            }

            // ToList takes one snapshot so the count test and the name conversion see the same
            // processes.
            var blockingProcesses = ProcessHandler.GetRunningProcesses().ToList();
            if (blockingProcesses.Count > 0)
            {
                // There are apps that should be closed, wait for pass-check or force install.
                var blockingProcessesNames = blockingProcesses.ConvertAll(b => b.DisplayName);
                return new BlockingProcessesRunning(blockingProcessesNames);
            }

            // If we have succeeded in all pre-install checks, everything is good.
            return new Success(diskSpaceCheckResult.ErrorMessage);
        }
    }

    /// <summary>
    /// The constructor is protected, so results exist only as the sealed subclasses below and
    /// callers branch on type rather than on a flag.
    /// </summary>
    public abstract class PreInstallCheckerResult
    {
        protected PreInstallCheckerResult()
        {
        }
    }

    public sealed class Success : PreInstallCheckerResult
    {
        public string Warning { get; }

        public Success(string warning)
        {
            // Null becomes empty, so emptiness tests and ToString never have to handle null.
            Warning = warning ?? string.Empty;
        }

        public override string ToString()
        {
            return Warning;
        }
    }

    public sealed class NotEnoughDiskSpace : PreInstallCheckerResult
    {
        public string ErrorMessage { get; }

        public NotEnoughDiskSpace(string errorMessage)
        {
            // Falls back to a default message when the check supplied none.
            ErrorMessage = errorMessage ?? "Not enough disk space available.";
        }

        public override string ToString()
        {
            return ErrorMessage;
        }
    }

    public sealed class ProgramFilesOnIncorrectDrive : PreInstallCheckerResult
    {
        public string ErrorMessage { get; }

        public ProgramFilesOnIncorrectDrive(string errorMessage)
        {
            ErrorMessage = errorMessage ?? "Program Files directory on incorrect drive.";
        }

        public override string ToString()
        {
            return ErrorMessage;
        }
    }

    public sealed class BlockingProcessesRunning : PreInstallCheckerResult
    {
        public IReadOnlyCollection<string> BlockingProcessesNames { get; }

        public BlockingProcessesRunning(IReadOnlyCollection<string> blockingProcessesNames)
        {
            // A null or empty list is replaced by a single "Unknown" entry, so the
            // CloseApplications screen and ToString always have at least one name to show.
            if (blockingProcessesNames == null || blockingProcessesNames.Count == 0)
            {
                BlockingProcessesNames = Array.AsReadOnly(new[] {"Unknown"});
                return;
            }

            BlockingProcessesNames = blockingProcessesNames;
        }

        public override string ToString()
        {
            // For names "A" and "B" this yields "Blocking processes:" followed by A and B, each on
            // its own line; the silent path puts this text into its exit reason.
            return $"Blocking processes:{Environment.NewLine}{string.Join(Environment.NewLine, BlockingProcessesNames)}";
        }
    }
}
