/*
 * Wraps the file-system steps of the install and turns their exceptions into CheckResult values
 * instead of letting them propagate. Access-denied errors get a message that points to IT
 * permissions. All other errors get a message naming the ApplicationPlatform support desk. Both
 * kinds log the exception message and stack trace.
 */
using System;
using System.IO;
using SetupHelper.Platform;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    public class FileAndDirectoryHelper : IFileAndDirectoryHelper
    {
        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public CheckResult CreateDirectory(string directoryToCreate)
        {
            // An existing directory returns Success at once without being touched, so calling this
            // again for the same path just succeeds.
            if (Directory.Exists(directoryToCreate))
            {
                return CheckResult.Success;
            }

            try
            {
                Directory.CreateDirectory(directoryToCreate);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Log<FileAndDirectoryHelper>("Error creating folder: [" + directoryToCreate + "]. UnauthorizedAccessException message: [" + ex.Message + "], stacktrace: [" + ex.StackTrace + "]");
                return new CheckResult(false, "Unauthorized Access Error when creating folder: [" + directoryToCreate + "]." + Environment.NewLine + "Please contact IT support to add appropriate permissions before re-trying install.");
            }
            catch (Exception ex)
            {
                Logger.Log<FileAndDirectoryHelper>("Error when creating folder: [" + directoryToCreate + "]. Exception message: [" + ex.Message + "], stacktrace: [" + ex.StackTrace + "]");
                return new CheckResult(false, "Error creating folder: [" + directoryToCreate + "]." + Environment.NewLine + "Please contact " + ApplicationPlatform.Name + " Support Helpdesk.");
            }
            return CheckResult.Success;
        }

        public CheckResult CopyFiles(string[] filesToCopy, string sourceDirectory, string destinationDirectory)
        {
            try
            {
                // A failure on any file ends the loop. Files copied before it stay in place, the
                // rest are skipped, and the result does not say which file failed.
                foreach (var f in filesToCopy)
                {
                    string src;
                    string dest;
                    // With no source directory, each entry is a full path copied flat by file
                    // name, e.g. C:\a\b.dll goes to destinationDirectory\b.dll. Entries with no
                    // file name, such as a path ending in a separator, are skipped.
                    if (string.IsNullOrEmpty(sourceDirectory))
                    {
                        src = f;
                        var fileName = Path.GetFileName(f);
                        if (string.IsNullOrEmpty(fileName)) continue;
                        dest = Path.Combine(destinationDirectory, fileName);
                    }
                    else
                    {
                        // With a source directory, each entry is relative and keeps its subpath,
                        // e.g. sub\x.dll goes to destinationDirectory\sub\x.dll. The destination
                        // subfolder is not created here, so it must already exist.
                        src = Path.Combine(sourceDirectory, f);
                        dest = Path.Combine(destinationDirectory, f);
                    }
                    // Overwrite is true, so existing destination files are replaced.
                    File.Copy(src, dest, true);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Log<FileAndDirectoryHelper>("Error copying files to folder: [" + destinationDirectory + "]. UnauthorizedAccessException message: [" + ex.Message + "], stacktrace: [" + ex.StackTrace + "]");
                return new CheckResult(false, "Unauthorized Access Error when copying files to folder: [" + destinationDirectory + "]." + Environment.NewLine + "Please contact IT support to add appropriate permissions before re-trying install.");
            }
            catch (Exception ex)
            {
                Logger.Log<FileAndDirectoryHelper>("Error when copying files to folder: [" + destinationDirectory + "]. Exception message: [" + ex.Message + "], stacktrace: [" + ex.StackTrace + "]");
                return new CheckResult(false, "Error copying files to folder: [" + destinationDirectory + "]." + Environment.NewLine + "Please contact " + ApplicationPlatform.Name + " Support Helpdesk.");
            }
            return CheckResult.Success;
        }
    }
}
