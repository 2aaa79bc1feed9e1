/*
 * Defines the contract every prerequisite implements: a log sink, a file path relative to the
 * setup executable, an installed check, and an install step that reports progress through a
 * callback. SetLocalFilePath has to run before ExecuteInstall, because the subclasses install from
 * LocalFilePath.
 */
using System;
using System.IO;
using System.Reflection;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    public abstract class InstallRequirement
    {
        public abstract void Log(object message);
        public abstract string RelativeFilePath { get; }
        public abstract bool IsInstalled();

        public abstract CheckResult ExecuteInstall(Action<int> reportProgress);

        public virtual string FileName
        {
            get { return Path.GetFileName(RelativeFilePath); }
        }

        /// <summary>
        /// The getter always returns false and the setter drops the value, so only subclasses that
        /// override both can be forced to reinstall.
        /// </summary>
        public virtual bool ForceReinstall
        {
            get { return false; }
            set {}
        }

        public string LocalFilePath { get; set; }

        /// <summary>
        /// Determine if a file exists that is needed for installation.
        /// Only the Directory of the entry assembly is used to find the file,
        /// unless overridden with whatever path is needed.
        /// Note: Only PelvatoInstaller is overridden, no other reliance on directory.
        /// </summary>
        public virtual void SetLocalFilePath()
        {
            // Resolves against the entry assembly's folder, not the working directory. When the
            // file is missing, LocalFilePath is left unchanged rather than cleared.
            var appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var pathLocal = Path.Combine(appPath, RelativeFilePath);

            Log("Checking if dependency full path '" + pathLocal + "' exists.");

            if (File.Exists(pathLocal))
            {
                Log("Dependency full path exists.");
                LocalFilePath = pathLocal;
                return;
            }
            Log("Dependency full path DOESN'T exist.");
        }

        public virtual bool RequiresDownload
        {
            get { return true; }
        }
    }
}
