using System;
using System.IO;
using KneeboardBuilder.Helpers;
using Xunit;

namespace KneeboardBuilder.Tests
{
    public class UpdateHelpersTests
    {
        [Theory]
        [InlineData("2.1.0.0", true)]
        [InlineData("2.0.0.0", false)]
        [InlineData("1.9.5.0", false)]
        public void CheckversionIsTrueOnlyForANewerVersion(string published, bool newer)
        {
            string versionFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "version.txt");
            // The trailing newline must not prevent the version from being parsed.
            File.WriteAllText(versionFile, published + Environment.NewLine);

            Assert.Equal(newer, new UpdateHelpers().checkversion(new Uri(versionFile).AbsoluteUri, "2.0.0.0"));
        }
    }
}
