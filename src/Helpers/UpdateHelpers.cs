using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

namespace KneeboardBuilder.Helpers
{
    /// <summary>
    /// Reads the update files (version, changelog, prior version) from the update location.
    /// </summary>
    public class UpdateHelpers
    {
        // the downloaded version text; deleted again when an update is declined or none is found
        private readonly string _versionFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.txt");

        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// True when the version at url is newer than currentVersion; the version text is saved
        /// to version.txt beside the program.
        /// </summary>
        public bool checkversion(string url, string currentVersion)
        {
            return Getversion(url, currentVersion) != currentVersion;
        }

        /// <summary>
        /// The newer version's text, else currentVersion.
        /// </summary>
        public string Getversion(string url, string currentVersion)
        {
            string remoteVersion = Download(url, _versionFilePath);
            return new Version(remoteVersion) > new Version(currentVersion) ? remoteVersion : currentVersion;
        }

        public string getChangelog(string url, string savePath)
        {
            return Download(url, savePath);
        }

        public void downloadpriorversion(string url, string savePath)
        {
            Download(url, savePath);
        }

        private static string Download(string url, string savePath)
        {
            using (var client = new WebClient())
            {
                string text = client.DownloadString(url).Trim();
                File.WriteAllText(savePath, text);
                return text;
            }
        }
    }
}
