/*
 * Checks that EncryptStringAES output differs from its input and decrypts back to it with the same
 * secret, and that null passes through both methods unchanged.
 */
using Xunit;

namespace TordaZo.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void PasswordSurvivesEncryptionAndIsNotStoredPlain()
        {
            string stored = Crypto.EncryptStringAES("pass word 1", "YOUR_STORAGE_KEY");

            Assert.NotEqual("pass word 1", stored);
            Assert.Equal("pass word 1", Crypto.DecryptStringAES(stored, "YOUR_STORAGE_KEY"));
        }

        [Fact]
        public void NullPasswordPassesThrough()
        {
            Assert.Null(Crypto.DecryptStringAES(Crypto.EncryptStringAES(null, "YOUR_STORAGE_KEY"), "YOUR_STORAGE_KEY"));
        }
    }
}
