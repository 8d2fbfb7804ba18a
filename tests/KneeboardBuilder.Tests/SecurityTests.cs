/*
 * Checks Security.Encrypt with the key values the program itself uses: the same input always gives
 * the same text, a change to any one of the four inputs changes the result, and the plain address
 * cannot be read in the decoded Base64 bytes.
 */
using System;
using System.Text;
using KneeboardBuilder.Helpers;
using Xunit;

namespace KneeboardBuilder.Tests
{
    public class SecurityTests
    {
        // the key values the program passes (MainViewModel.GroupAndProfileEdits.cs); the IV text is 18 characters
        private const string PasswordHash = "PASSWORD_HASH_PLACEHOLDER";
        private const string SaltKey = "SALT_KEY_PLACEHOLDER";
        private const string VIKey = "IV_KEY_PLACEHOLDER";

        [Fact]
        public void EncryptsTheUpdateLocationsWithTheProgramsKeys()
        {
            const string url = "https://updates.example/updates/version.txt?alt=media";

            string first = Security.Encrypt(url, PasswordHash, SaltKey, VIKey);

            Assert.Equal(first, Security.Encrypt(url, PasswordHash, SaltKey, VIKey));
            Assert.NotEqual(first, Security.Encrypt(url + "x", PasswordHash, SaltKey, VIKey));
            Assert.NotEqual(first, Security.Encrypt(url, PasswordHash + "x", SaltKey, VIKey));
            Assert.NotEqual(first, Security.Encrypt(url, PasswordHash, SaltKey + "x", VIKey));
            // The IV is changed at its first character, while the other keys get a character added
            // at the end.
            Assert.NotEqual(first, Security.Encrypt(url, PasswordHash, SaltKey, "X" + VIKey));
            Assert.DoesNotContain("updates.example", Encoding.UTF8.GetString(Convert.FromBase64String(first)));
        }
    }
}
