/*
 * Tests the file helper on a source folder holding a.dll and sub\b.dll. Each test instance copies
 * into a new GUID-named destination, so runs do not see each other's files. One test covers
 * creating a folder twice, copying relative names under a source folder, and copying full paths
 * into a flat folder. The other checks the messages for a missing file and for a folder under a
 * file.
 */
using System;
using System.IO;
using SetupHelper.InstallRequirements;
using Xunit;

namespace SetupHelper.Tests
{
    public class FileAndDirectoryHelperTests
    {
        private readonly FileAndDirectoryHelper _helper = new FileAndDirectoryHelper();
        private readonly string _source = Path.Combine(TestMachine.Folder, "copy-source");
        private readonly string _destination = Path.Combine(TestMachine.Folder, "copy-destination", Guid.NewGuid().ToString());

        public FileAndDirectoryHelperTests()
        {
            Directory.CreateDirectory(Path.Combine(_source, "sub"));
            File.WriteAllText(Path.Combine(_source, "a.dll"), "a");
            File.WriteAllText(Path.Combine(_source, "sub", "b.dll"), "b");
        }

        [Fact]
        public void FilesAreCopiedKeepingTheirSubfolderOrFlat()
        {
            Assert.True(_helper.CreateDirectory(Path.Combine(_destination, "sub")).IsValid);
            // Creating the same folder a second time must still be valid.
            Assert.True(_helper.CreateDirectory(Path.Combine(_destination, "sub")).IsValid);

            Assert.True(_helper.CopyFiles(new[] { "a.dll", Path.Combine("sub", "b.dll") }, _source, _destination).IsValid);
            Assert.True(_helper.FileExists(Path.Combine(_destination, "sub", "b.dll")));

            var flat = Path.Combine(_destination, "flat");
            _helper.CreateDirectory(flat);
            // With no source folder, each name is used as given and lands flat. The entry that is
            // only the source path ending in a separator adds no file, so only b.dll arrives.
            Assert.True(_helper.CopyFiles(new[] { Path.Combine(_source, "sub", "b.dll"), _source + Path.DirectorySeparatorChar }, null, flat).IsValid);
            Assert.Equal(new[] { Path.Combine(flat, "b.dll") }, Directory.GetFiles(flat));
        }

        [Fact]
        public void FailuresComeBackAsMessages()
        {
            var copy = _helper.CopyFiles(new[] { "missing.dll" }, _source, _destination);
            Assert.False(copy.IsValid);
            Assert.Equal($"Error copying files to folder: [{_destination}].{Environment.NewLine}Please contact drasaTec Support Helpdesk.", copy.ErrorMessage);

            // a.dll is a file, so a folder cannot be created beneath it.
            var underAFile = Path.Combine(_source, "a.dll", "folder");
            var create = _helper.CreateDirectory(underAFile);
            Assert.False(create.IsValid);
            Assert.StartsWith($"Error creating folder: [{underAFile}].", create.ErrorMessage);
        }
    }
}
