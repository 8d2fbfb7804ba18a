using System.IO;
using System.IO.Compression;

namespace Helpers
{
    /// <summary>
    /// Unpacks the program's zip archives (the .resc files are zips) into a folder, keeping the
    /// archive's folders.
    /// </summary>
    public class Compression
    {
        public enum Overwrite
        {
            // replace every file
            Always,
            // replace a file only when the archive's entry is newer than it
            IfNewer
        }

        /// <summary>
        /// True when the archive was unpacked; false when it cannot be read, so callers keep it.
        /// </summary>
        public bool ImprovedExtractToDirectory(string archive, string destinationDirectory, Overwrite overwrite)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(archive))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(destinationDirectory, entry.FullName);
                        // entries without a name are folders
                        if (entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (overwrite == Overwrite.Always || !File.Exists(target) || entry.LastWriteTime.DateTime > File.GetLastWriteTime(target))
                        {
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
