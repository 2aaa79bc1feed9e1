/*
 * File checks, folder creation and file copying; creation and copying report their outcome as a
 * CheckResult.
 */
namespace SetupHelper.Service
{
    public interface IFileAndDirectoryHelper
    {
        bool FileExists(string filePath);

        CheckResult CreateDirectory(string directoryToCreate);

        CheckResult CopyFiles(string[] filesToCopy, string sourceDirectory, string destinationDirectory);
    }
}
