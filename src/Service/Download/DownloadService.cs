using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SetupHelper.InstallRequirements;
using SetupHelper.Service.Progress;

namespace SetupHelper.Service.Download
{
    /// <summary>
    /// Provides methods for downloading the required installation requirements.
    /// </summary>
    public static class DownloadService
    {
        private static readonly HttpClient _httpClient = new HttpClient {Timeout = TimeSpan.FromHours(1)};
        
        /// <summary>
        /// Downloads all of the required installation requirements.
        /// </summary>
        /// <param name="cancellationToken">An optional cancellation token for cancelling the download.</param>
        /// <param name="progress">An optional progress reporter for tracking the download progress.</param>
        /// <returns>
        /// <br/>Boolean value that indicates whether the download of all requirements was successful or not.
        /// <br/>false if the download was cancelled or failed.
        /// </returns>
        public static async Task<bool> DownloadAllInstallRequirementsAsync(CancellationToken cancellationToken = default, IProgress<SetupProgress> progress = null)
        {
            InstallRequirement currentInstallRequirement = null;
            try
            {
                var downloadRank = 1;
                var requirementsToDownload = InstallerService.InstallRequirements.Where(x => x.RequiresDownload).ToList();
                foreach (var downloadRequirement in requirementsToDownload)
                {
                    currentInstallRequirement = downloadRequirement;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    var progressReporter = new SetupProgressReporter(downloadRank, requirementsToDownload.Count, progress);
                    if (!await DownloadSingleInstallRequirementAsync(downloadRequirement, cancellationToken, progressReporter)
                        .ConfigureAwait(false))
                    {
                        return false;
                    }

                    ++downloadRank;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log($"Error occurred while downloading install requirement: {currentInstallRequirement?.GetType().FullName}. Exception: {ex}.");
                return false;
            }
        }

        /// <summary>
        /// Downloads a single installation requirement.
        /// </summary>
        /// <param name="installRequirement">The installation requirement to download.</param>
        /// <param name="cancellationToken">An optional cancellation token for cancelling the download.</param>
        /// <param name="downloadProgressReporter">An optional progress reporter for tracking the download progress.</param>
        /// <returns>
        /// A boolean value that indicates whether the download of the installation requirement was successful or not.
        /// </returns>
        private static async Task<bool> DownloadSingleInstallRequirementAsync(InstallRequirement installRequirement, 
            CancellationToken cancellationToken, SetupProgressReporter downloadProgressReporter)
        {
            PathTraversalHelper.ThrowIfContainsVulnerability(installRequirement.LocalFilePath, nameof(installRequirement.LocalFilePath));
            PathTraversalHelper.ThrowIfContainsVulnerability(installRequirement.RelativeFilePath, nameof(installRequirement.RelativeFilePath));

            
            downloadProgressReporter.ReportProgress(0);

            if (installRequirement.FileName == null)
            {
                Log($"RelativeFilePath exists but FileName is null. RelativeFilePath is '{installRequirement.RelativeFilePath}'");
                return false;
            }

            if (PathTraversalHelper.ContainsVulnerability(installRequirement.FileName))
            {
                Log($"FileName is '{installRequirement.FileName}' and it contains vulnerability.");
                return false;
            }

            if (PathTraversalHelper.ContainsVulnerability(installRequirement.LocalFilePath))
            {
                Log($"LocalFilePath is '{installRequirement.LocalFilePath}' and it contains vulnerability.");
                return false;
            }

            var destination = Path.Combine(Path.GetTempPath(), installRequirement.FileName);
            PathTraversalHelper.ThrowIfContainsVulnerability(destination, nameof(destination));
            
            if (!string.IsNullOrEmpty(installRequirement.LocalFilePath))
            {
                // Path exists, copy from local file to temp location with correct file name.
                try
                {
                    downloadProgressReporter.ReportProgress(30);

                    // Only copy, if the source file is not already in the destination directory.
                    if (!string.Equals(installRequirement.LocalFilePath, destination, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(installRequirement.LocalFilePath, destination, true);
                        Log($"Successfully copied {installRequirement.LocalFilePath} to {destination}.");
                    }
                    else
                    {
                        Log($"{destination} already exists, no need to copy.");
                    }

                    installRequirement.LocalFilePath = destination;

                    downloadProgressReporter.ReportProgress(100);

                    return true;
                }
                catch (Exception ex)
                {
                    TryDeleteFile(destination);
                    Log($"Error occurred while copying {installRequirement.LocalFilePath} to {destination}. Exception:{ex}.");
                    return false;
                }
            }
            else
            {
                // LocalFile doesn't exist locally, Download from backend to temp location.
                var downloadUrl = GetDownloadUrl(installRequirement);
                try
                {
                    await DownloadAsync(downloadUrl, destination, cancellationToken, downloadProgressReporter)
                        .ConfigureAwait(false);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        TryDeleteFile(destination);
                        Log($"URL [{downloadUrl}] download was cancelled.");
                        return false;
                    }

                    Log($"URL [{downloadUrl}] download completed.");
                    installRequirement.LocalFilePath = destination;

                    return true;
                }
                catch (Exception ex)
                {
                    TryDeleteFile(destination);
                    Log($"Error occurred while downloading URL [{downloadUrl}]. Exception: {ex}.");
                    return false;
                }
            }
        }

        /// <summary>
        /// Asynchronously downloads a file from a given URL and saves it to a specified destination.
        /// </summary>
        /// <param name="requestUri">The URI of the file to download.</param>
        /// <param name="destination">The destination path to save the downloaded file.</param>
        /// <param name="cancellationToken">A CancellationToken to cancel the download operation.</param>
        /// <param name="downloadProgressReporter">An optional SetupProgressReporter to report the download progress.</param>
        /// <returns>A Task representing the asynchronous download operation.</returns>
        private static async Task DownloadAsync(Uri requestUri, string destination, CancellationToken cancellationToken, SetupProgressReporter downloadProgressReporter)
        {
            PathTraversalHelper.ThrowIfContainsVulnerability(destination, nameof(destination));
            using (var response = await _httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                // Check if the response status is successful, throw an exception if not.
                response.EnsureSuccessStatusCode();
                
                var contentLength = response.Content.Headers.ContentLength;
                
                using (var downloadStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
                using (var destinationStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
                {                    
                    // If content length is not known, copy the stream directly without reporting progress.
                    if (!contentLength.HasValue)
                    {
                        await downloadStream.CopyToAsync(destinationStream, bufferSize: 81920, cancellationToken: cancellationToken);
                        downloadProgressReporter.ReportProgress(100);
                        return;
                    }

                    // Create a buffer to hold the downloaded data chunks.
                    var totalBytesRead = 0L;
                    var buffer = new byte[81920]; // Size is 80KB.
                    var bytesRead = 0;
                    while ((bytesRead = await downloadStream.ReadAsync(buffer, offset: 0, buffer.Length, cancellationToken)
                               .ConfigureAwait(continueOnCapturedContext: false)) > 0)
                    {
                        // Write the downloaded data chunk to the destination file stream.
                        await destinationStream.WriteAsync(buffer, 0, bytesRead, cancellationToken)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        totalBytesRead += bytesRead;
                                                
                        var percentage = (int)((float)totalBytesRead / contentLength.Value * 100f);
                        downloadProgressReporter.ReportProgress(percentage);
                    }
                    
                    downloadProgressReporter.ReportProgress(100);
                }
            }
        }
        
        /// <summary>
        /// Returns the download URL for a given install requirement.
        /// </summary>
        /// <param name="installRequirement">The install requirement to get the download URL for.</param>
        /// <returns>The URL where the install requirement can be downloaded.</returns>
        private static Uri GetDownloadUrl(InstallRequirement installRequirement)
        {
            PathTraversalHelper.ThrowIfContainsVulnerability(installRequirement.RelativeFilePath, nameof(installRequirement.RelativeFilePath));
            var downloadUrl = $"{ConfigurationManager.AppSettings["DownloadBaseUrl"]}{installRequirement.RelativeFilePath}";
            Log($"GetDownloadUrl returning=>{downloadUrl}");

            return new Uri(downloadUrl);
        }

        /// <summary>
        /// Attempts to delete the file from storage.
        /// </summary>
        /// <param name="destination">The file path to delete.</param>
        private static void TryDeleteFile(string destination)
        {
            try
            {
                PathTraversalHelper.ThrowIfContainsVulnerability(destination, nameof(destination));
                File.Delete(destination);
            }
            catch (Exception ex)
            {
                Log($"Failed to delete {destination}. Exception: {ex}");
            }
        }
        
        // Target type is DownloadService, for any Logger.Log.
        private static void Log(object message) => Logger.Log(typeof(DownloadService).FullName, message);
    }
}
