/*
 * Checks that Encrypt changes the text and TryDecrypt restores it, and that other values pass
 * through with false.
 */
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void TryDecrypt_GivesBackWhatEncryptProtected()
        {
            var encrypted = "s3cret".Encrypt();

            Assert.NotEqual("s3cret", encrypted);
            Assert.True(encrypted.TryDecrypt(out var decrypted));
            Assert.Equal("s3cret", decrypted);
        }

        [Theory]
        [InlineData("yourpassword")]
        [InlineData("not base64!")]
        [InlineData(null)]
        public void TryDecrypt_PassesPlainValuesThrough(string value)
        {
            Assert.False(value.TryDecrypt(out var decrypted));
            Assert.Equal(value, decrypted);
        }
    }
}
