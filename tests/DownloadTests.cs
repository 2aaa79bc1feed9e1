/*
 * Tests downloading install requirements on the test machine. A file already present locally is
 * copied to temp, and the requirement then points to the copy. A file served by a local HTTP
 * listener arrives byte for byte with partial progress, while a second failing requirement makes
 * the run return false. A path with a ".." segment is refused.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SetupHelper.InstallRequirements;
using SetupHelper.Service.Download;
using Xunit;

namespace SetupHelper.Tests
{
    public class DownloadTests
    {
        private static readonly string VcRedistInTemp = Path.Combine(Path.GetTempPath(), "vc_redist.x64.exe");

        [Fact]
        public async Task ABundledFileIsCopiedToTemp()
        {
            // Deleted first, so a copy left by an earlier test cannot make the assertions pass.
            File.Delete(VcRedistInTemp);
            var bundled = Path.Combine(TestMachine.Folder, "vc_redist.x64.exe");
            File.WriteAllText(bundled, "bundled installer");
            var requirement = new VcRedistributable2015 { LocalFilePath = bundled };
            TestMachine.UseRequirements(requirement);
            var progress = new RecordedProgress();

            Assert.True(await DownloadService.DownloadAllInstallRequirementsAsync(progress: progress));

            Assert.Equal(VcRedistInTemp, requirement.LocalFilePath);
            Assert.Equal("bundled installer", File.ReadAllText(VcRedistInTemp));
            Assert.Equal(100, progress.Reports.Last().Percentage);
        }

        [Fact]
        public async Task AFileThatIsNotBundledIsFetchedFromTheDownloadAddress()
        {
            File.Delete(VcRedistInTemp);
            // 200000 bytes cycling through 0 to 255, so a wrong offset or a lost chunk changes the
            // content.
            var served = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:47251/");
            listener.Start();
            // Answers requests on a background thread until the listener stops; only the vc_redist
            // path gets content, and every other path gets 404.
            _ = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    if (context.Request.Url.AbsolutePath == "/OfficeInstaller/prereq/vcredist_2015/vc_redist.x64.exe")
                    {
                        context.Response.ContentLength64 = served.Length;
                        context.Response.OutputStream.Write(served, 0, served.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }

                    context.Response.Close();
                }
            });
            try
            {
                var vcRedist = new VcRedistributable2015();
                TestMachine.UseRequirements(vcRedist, new WebView());
                var progress = new RecordedProgress();

                Assert.False(await DownloadService.DownloadAllInstallRequirementsAsync(progress: progress));

                Assert.Equal(VcRedistInTemp, vcRedist.LocalFilePath);
                Assert.Equal(served, File.ReadAllBytes(VcRedistInTemp));
                // Rank 1 of 2 is the first requirement; a percentage strictly between 0 and 100
                // shows progress during the transfer, not only at its end.
                Assert.Contains(progress.Reports, p => p.Rank == 1 && p.Total == 2 && p.Percentage > 0 && p.Percentage < 100);
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "MicrosoftEdgeWebview2Setup.exe")));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task APathThatLeavesItsFolderIsRefused()
        {
            File.Delete(VcRedistInTemp);
            // The folder name a..b holds two dots inside a segment, but no segment is exactly
            // "..", so the path is allowed.
            Directory.CreateDirectory(Path.Combine(TestMachine.Folder, "a..b"));
            var allowed = Path.Combine(TestMachine.Folder, "a..b", "vc_redist.x64.exe");
            File.WriteAllText(allowed, "bundled installer");

            // The segments a..b, .., a..b resolve to the same file, yet the ".." segment alone
            // makes the download fail, and nothing is copied.
            TestMachine.UseRequirements(new VcRedistributable2015 { LocalFilePath = Path.Combine(TestMachine.Folder, "a..b", "..", "a..b", "vc_redist.x64.exe") });
            Assert.False(await DownloadService.DownloadAllInstallRequirementsAsync());
            Assert.False(File.Exists(VcRedistInTemp));

            TestMachine.UseRequirements(new VcRedistributable2015 { LocalFilePath = allowed });
            Assert.True(await DownloadService.DownloadAllInstallRequirementsAsync());
        }
    }
}
