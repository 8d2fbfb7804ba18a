/*
 * Tests Compression.ImprovedExtractToDirectory against files in a temporary folder. Each test
 * writes a one-entry zip whose entry has a chosen date and, where needed, a file already on disk
 * at the entry's target path with its own write time. The test then checks the method's return
 * value and which content ends up in that file. The cases are Overwrite.Always, Overwrite.IfNewer
 * and an input that is not a zip.
 */
using System;
using System.IO;
using System.IO.Compression;
using Helpers;
using Xunit;

namespace KneeboardBuilder.Tests
{
    public class CompressionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder, and
        /// Dispose removes it with everything extracted into it.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // a zip holding "pages/page1.png" with the given text, its entry dated entryTime
        private string MakeZip(string text, DateTime entryTime)
        {
            string zipPath = Path.Combine(_dir, "content.resc");
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                ZipArchiveEntry entry = zip.CreateEntry("pages/page1.png");
                // Zip entries store time in two-second steps; midnight dates like the ones used
                // here survive that rounding unchanged.
                entry.LastWriteTime = entryTime;
                using (var writer = new StreamWriter(entry.Open()))
                {
                    writer.Write(text);
                }
            }
            return zipPath;
        }

        private string ExistingFile(DateTime writeTime)
        {
            string target = Path.Combine(_dir, "out", "pages", "page1.png");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(target, "on disk");
            File.SetLastWriteTime(target, writeTime);
            return target;
        }

        [Fact]
        public void AlwaysCreatesTheArchiveFoldersAndReplacesFiles()
        {
            string zip = MakeZip("from archive", new DateTime(2020, 1, 1));
            // The archive entry (2020) is older than the file on disk (2024), so only the Always
            // mode explains the replacement checked below.
            string target = ExistingFile(new DateTime(2024, 1, 1));

            Assert.True(new Compression().ImprovedExtractToDirectory(zip, Path.Combine(_dir, "out"), Compression.Overwrite.Always));
            Assert.Equal("from archive", File.ReadAllText(target));

            string fresh = Path.Combine(_dir, "fresh");
            // A target folder that does not exist yet must be created, along with the entry's
            // "pages" subfolder.
            Assert.True(new Compression().ImprovedExtractToDirectory(zip, fresh, Compression.Overwrite.Always));
            Assert.Equal("from archive", File.ReadAllText(Path.Combine(fresh, "pages", "page1.png")));
        }

        [Fact]
        public void IfNewerKeepsNewerFilesAndReplacesOlderOnes()
        {
            string zip = MakeZip("from archive", new DateTime(2022, 1, 1));
            string target = ExistingFile(new DateTime(2024, 1, 1));

            Assert.True(new Compression().ImprovedExtractToDirectory(zip, Path.Combine(_dir, "out"), Compression.Overwrite.IfNewer));
            // The entry (2022) is older than the file on disk (2024), so IfNewer keeps the file on
            // disk.
            Assert.Equal("on disk", File.ReadAllText(target));

            File.SetLastWriteTime(target, new DateTime(2020, 1, 1));
            Assert.True(new Compression().ImprovedExtractToDirectory(zip, Path.Combine(_dir, "out"), Compression.Overwrite.IfNewer));
            // With the file on disk now dated 2020, the 2022 entry is newer and replaces it.
            Assert.Equal("from archive", File.ReadAllText(target));
        }

        [Fact]
        public void AFileThatIsNotAZipGivesFalseAndLeavesTheTargetAlone()
        {
            string notZip = Path.Combine(_dir, "broken.resc");
            File.WriteAllText(notZip, "not a zip");
            string target = ExistingFile(new DateTime(2020, 1, 1));

            // The failure must be reported as false, not as an exception, before anything in the
            // target folder is written.
            Assert.False(new Compression().ImprovedExtractToDirectory(notZip, Path.Combine(_dir, "out"), Compression.Overwrite.Always));
            Assert.Equal("on disk", File.ReadAllText(target));
        }
    }
}
