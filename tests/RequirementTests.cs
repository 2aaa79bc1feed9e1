/*
 * Checks which install requirements are listed, and how each requirement decides that it is
 * already installed. The runtime, loader and registry state comes from TestMachine's scripts, temp
 * folders and registry keys.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SetupHelper.InstallRequirements;
using Xunit;

namespace SetupHelper.Tests
{
    public class RequirementTests
    {
        [Fact]
        public void MissingRequirementsAreListedInInstallOrderWithTheirBundledFileAndTheForceFlag()
        {
            // These were captured in TestMachine's static constructor, with ForcedReinstall set
            // and a VC++ 2015 installer placed in the bundled prereq folder.
            var requirements = TestMachine.FirstRequirements;

            // The order matters, because requirements are installed in the listed order.
            Assert.Equal(
                new[] { typeof(VcRedistributable), typeof(VcRedistributable2015), typeof(DotNetVersion), typeof(DotNet10Version), typeof(WebView), typeof(PelvatoInstaller), typeof(PatchInstaller) },
                requirements.Select(r => r.GetType()));
            Assert.Equal(TestMachine.BundledVcRedist2015, requirements.OfType<VcRedistributable2015>().Single().LocalFilePath);
            // Only the VC++ 2015 file was placed beside the assembly, so no local file path is
            // expected for .NET.
            Assert.Null(requirements.OfType<DotNetVersion>().Single().LocalFilePath);
            Assert.True(requirements.OfType<PelvatoInstaller>().Single().ForceReinstall);
        }

        [Fact]
        public void TheWebView2CheckLoadsTheBundledLoaderAndNotOneLeftInTemp()
        {
            var loader = Path.Combine(Path.GetTempPath(), "WebView2Loader.dll");
            // A stale text file named like the loader stands in for one left by an earlier run.
            File.WriteAllText(loader, "left by an earlier run");

            Assert.False(new WebView().IsInstalled());

            var bundled = new MemoryStream();
            typeof(WebView).Assembly.GetManifestResourceStream("SetupHelper.costura64.WebView2Loader.dll").CopyTo(bundled);
            // After the check, the temp file holds exactly the bytes of the embedded costura64
            // resource, so the check wrote its own loader over the stale one.
            Assert.Equal(bundled.ToArray(), File.ReadAllBytes(loader));
        }

        private static void ListRuntimes(string output, string errors = "")
        {
            // The dotnet script goes into BinFolder, which TestMachine put first on PATH, so it
            // runs in place of a real dotnet. The verbatim strings keep \n as text, and printf
            // turns it into line breaks.
            TestMachine.Script(TestMachine.BinFolder, "dotnet", $"printf '{output}'\nprintf '{errors}' >&2");
        }

        [Fact]
        public void DotNetRuntimesAreFoundInTheListOfDotnet()
        {
            ListRuntimes(@"Microsoft.NETCore.App 8.0.3 [/dotnet/shared/Microsoft.NETCore.App]\nMicrosoft.WindowsDesktop.App 8.0.5 [/dotnet/shared/Microsoft.WindowsDesktop.App]\n");
            Assert.True(new DotNetVersion().IsInstalled());
            // Runtimes at 8.x satisfy the .NET 8 requirement but not the .NET 10 one.
            Assert.False(new DotNet10Version().IsInstalled());

            ListRuntimes(@"Microsoft.NETCore.App 10.0.9 [/dotnet/shared/Microsoft.NETCore.App]\nMicrosoft.WindowsDesktop.App 10.0.9 (x86) [/dotnet/shared/Microsoft.WindowsDesktop.App]\n");
            // Both runtimes are at 10.0.9 here, but the desktop line is marked (x86), and the
            // check still reports .NET 10 as missing.
            Assert.False(new DotNet10Version().IsInstalled());
        }

        [Fact]
        public void ErrorsOfDotnetOnlyFailTheDotNet8Check()
        {
            ListRuntimes(@"Microsoft.NETCore.App 8.0.3 [/a]\nMicrosoft.WindowsDesktop.App 8.0.3 [/a]\nMicrosoft.NETCore.App 10.0.9 [/a]\nMicrosoft.WindowsDesktop.App 10.0.9 [/a]\n", "broken install");

            // The same listing fails the .NET 8 check because dotnet wrote to standard error,
            // while the .NET 10 check ignores that output.
            Assert.False(new DotNetVersion().IsInstalled());
            Assert.True(new DotNet10Version().IsInstalled());
        }

        [Fact]
        public void VisualCppRuntimesAreFoundInTheRegistry()
        {
            const string vcRedist2010 = @"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64";
            const string vcRedist2015 = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
            try
            {
                Assert.False(new VcRedistributable().IsInstalled());
                Registry.LocalMachine.CreateSubKey(vcRedist2010).SetValue("Version", "v10.0.40219");
                Assert.True(new VcRedistributable().IsInstalled());

                // A 2015 runtime at v14.20 counts as missing and v14.38 as installed, so the check
                // compares against a minimum above 14.20.
                Registry.LocalMachine.CreateSubKey(vcRedist2015).SetValue("Version", "v14.20.27508.01");
                Assert.False(new VcRedistributable2015().IsInstalled());
                Registry.LocalMachine.CreateSubKey(vcRedist2015).SetValue("Version", "v14.38.33135.00");
                Assert.True(new VcRedistributable2015().IsInstalled());
            }
            finally
            {
                // Passing false means a key that was never created does not throw, so cleanup
                // still works after an early failed assertion.
                Registry.LocalMachine.DeleteSubKeyTree(vcRedist2010, false);
                Registry.LocalMachine.DeleteSubKeyTree(vcRedist2015, false);
            }
        }
    }
}
