/*
 * Checks that text encrypted with a key, including non-ASCII characters, decrypts only with that
 * key, and that a different key throws a CryptographicException.
 */
using P2FModels;
using Xunit;

namespace Print2Fax.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void TextEncryptedWithAKeyDecryptsWithTheSameKeyOnly()
        {
            string secret = Cryptography.Encrypt("pässword 123", "key-one");

            Assert.NotEqual("pässword 123", secret);
            Assert.Equal("pässword 123", Cryptography.Decrypt(secret, "key-one"));
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => Cryptography.Decrypt(secret, "key-two"));
        }
    }
}
