/*
 * Runs the built setupHelper tool under mono with -regasm for a dll that does not exist. The run
 * must still exit with code 0 and write nothing to standard error.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetupHelper.Tests
{
    public class SetupHelperToolTests
    {
        [Fact]
        public void AFailingToolIsSwallowed()
        {
            // The tool's output folder mirrors this one: bin/<configuration>/net48.
            var output = new DirectoryInfo(Path.GetDirectoryName(typeof(SetupHelperToolTests).Assembly.Location));
            // Four Parent steps climb from bin/<configuration>/net48 to the repository root, and
            // the tool's path reuses the configuration and framework folder names.
            var tool = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "src", "setupHelper", "bin", output.Parent.Name, output.Name, "setupHelper.exe");
            var run = Process.Start(new ProcessStartInfo("mono", $"\"{tool}\" -regasm missing.dll") { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to the end before waiting, so a full pipe cannot block the
            // child while the test waits for it.
            var errors = run.StandardError.ReadToEnd();
            run.WaitForExit();

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("", errors);
        }
    }
}
