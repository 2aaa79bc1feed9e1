/*
 * Installs the main Pelvato MSI through msiexec. The MSI is looked up in the setup folder by
 * FileName first and RelativeFilePath second. The command line adds a verbose log in a timestamped
 * temp file, product properties from ApplicationPlatform, and REINSTALL=ALL when ForceReinstall is
 * set. When InstallerService.UseRandomCodes is true, the package file itself is first edited to
 * carry a new revision number and ProductCode.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using SetupHelper.Forms;
using SetupHelper.Platform;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    internal class PelvatoInstaller : InstallRequirement
    {
        /// <summary>
        /// Fixed at construction, so every install run by one instance writes to the same log file.
        /// </summary>
        public readonly string InstallerLogPath;

        private readonly string _osArchitectureSuffix = OsArchitecture.Is64Bit ? "x64" : "x86"; 
        private int AnticipatedMaxInstallTimeInSeconds { get; } = 60;

        public PelvatoInstaller()
        {
            InstallerLogPath = GetInstallerLogPath();
        }

        public static string ExePath()
        {
            return Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Pelvato\binaries\" + ApplicationPlatform.Name + ".exe");
        }
        public static string ShortcutPath()
        {
            return Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Pelvato\" + ApplicationPlatform.Name + ".lnk");
        }

        public override void Log(object message)
        {
            Logger.Log<PelvatoInstaller>(message);
        }

        public override string RelativeFilePath
        {
            get { return "PelvatoToolbarNet8Installer-x64.msi"; }
        }

        public override string FileName
        {
            get { return "PelvatoOfficeInstaller-x64.msi"; }
        }

        public override bool IsInstalled()
        {
            return false;
        }

        /// <summary>
        /// Overrides both accessors with an auto-property so that, unlike in the base class, the
        /// flag can actually be set.
        /// </summary>
        public override bool ForceReinstall { get; set; }

        /// <summary>
        /// Since the installer filenames should not have their name changed during the dependecny resource generation
        /// step (see install_deps.sh), the MainWindow will use the filename in accordance with FileName instead of RelativeFilePath  
        /// </summary>
        public override void SetLocalFilePath()
        {
            var appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            var pathLocal = Path.Combine(appPath, FileName);
            Log("Checking if dependency full path '" + pathLocal + "' exists.");

            if (File.Exists(pathLocal))
            {
                Log("Dependency full path " + pathLocal + " exists.");
                LocalFilePath = pathLocal;
                return;
            }
            // Falls back to RelativeFilePath, which here is also a bare file name in the setup
            // folder. If neither file exists, LocalFilePath stays as it was.
            if (File.Exists(Path.Combine(appPath, RelativeFilePath)))
            {
                Log("Dependency full path " + Path.Combine(appPath, RelativeFilePath) + " exists.");
                LocalFilePath = Path.Combine(appPath, RelativeFilePath);
                return;
            }
            Log("Dependency full path DOESN'T exist.");
        }


        private string InstallationArguments()
        {
            // /l*v writes a verbose log to InstallerLogPath. REINSTALLMODE=emus works together
            // with the REINSTALL=ALL that ExecuteInstall may append, letting msiexec re-apply
            // files, registry entries and shortcuts of an installed product.
            return " /quiet /i \"" + LocalFilePath + "\" /l*v \"" + InstallerLogPath + "\" REINSTALLMODE=emus PRODUCT=" + ApplicationPlatform.Id + " PRODUCTNAME=" + ApplicationPlatform.Name + " ENVIRONMENT=live REGION=AU";
        }

        private static string GetInstallerLogPath()
        {
            // The timestamp has one-second resolution, so a clash happens only for instances
            // created in the same second. In that case the existing log is moved to .old,
            // replacing any earlier .old, and any error is swallowed.
            var defaultFilePath = Path.Combine(Path.GetTempPath(), $"PelvatoOfficeInstallation-{DateTime.Now:yy.MM.dd-HH.mm.ss}.log");
            try
            {
                if (File.Exists(defaultFilePath))
                {
                    var newPath = defaultFilePath + ".old";
                    if (File.Exists(newPath))
                    {
                        File.Delete(newPath);
                    }
                    File.Move(defaultFilePath, newPath);
                    Logger.Log<PelvatoInstaller>("Installer log file with default naming convention already existed. Renamed it as as [" + newPath + "]");
                }
            }
            catch
            {
            }
            Logger.Log<PelvatoInstaller>("Installer log path is - [" + defaultFilePath + "]");
            return defaultFilePath;
        }

        /// <summary>
        /// Opens the MSI in Direct mode, so the package file on disk is rewritten. The summary
        /// RevisionNumber is the package code, and a new ProductCode makes Windows Installer treat
        /// each run as a different product.
        /// </summary>
        private void RandomCodes()
        {
            using (var db = new Database(LocalFilePath, DatabaseOpenMode.Direct))
            {
                using (var summaryInfo = db.SummaryInfo)
                {
                    //Required for when an incremental update patch is used
                    var revisionNumber = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                    summaryInfo.RevisionNumber = revisionNumber;
                    summaryInfo.Persist();
                }

                using (var view = db.OpenView("SELECT * FROM Property WHERE Property= 'ProductCode'"))
                {
                    view.Execute();
                    using (Record r = view.Fetch())
                    {
                        var productCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                        r.SetString("Value", productCode);
                        view.Modify(ViewModifyMode.Update, r);
                    }
                }
            }
        }

        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            string extraInstallationArguments;
            if (ForceReinstall)
            {
                extraInstallationArguments = " REINSTALL=ALL";
            }
            else
            {
                extraInstallationArguments = "";
            }
            var arguments = InstallationArguments() + extraInstallationArguments;
            // Must run before msiexec starts, because it rewrites the very file msiexec is about
            // to open.
            if (InstallerService.UseRandomCodes) 
            {
                RandomCodes();
            }
            // The executable is msiexec.exe and the MSI path travels inside the arguments. Only
            // success and the two restart codes (3010, 1641) count as installed.
            var exitCode = ExternalProcessExecutor.Install(InstallationExecutable, arguments, AnticipatedMaxInstallTimeInSeconds, reportProgress, null, true);
            if (exitCode != 0 && exitCode != 3010 && exitCode != 1641)
            {
                return new CheckResult(false, $"Failed to install {ApplicationPlatform.Name}: msiexec exited with code {exitCode}. See {InstallerLogPath}.");
            }
            return CheckResult.Success;
        }

        private static string InstallationExecutable
        {
            get { return "msiexec.exe"; }
        }
    }
}
