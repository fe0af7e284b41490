/*
 * Checks CryptoProvider round trips: strings under a DES provider keyed by a passphrase, and bytes
 * under AES with an explicit key and IV. It also checks the size checks on the key and IV, and
 * that empty input decrypts to empty.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Cyrevik.Common;
using Xunit;

namespace PPSPrint.Tests
{
    public class CryptoProviderTests
    {
        [Fact]
        public void EncryptsAndDecryptsTextFromPassphraseAndBytesFromKeyAndIV()
        {
            var cryptor = new CryptoProvider(new DESCryptoServiceProvider(), "passphrase");
            // A one-character string and a non-ASCII string longer than one block exercise padding
            // and multibyte text.
            foreach (string text in new[] { "12/13/2026 12:00:00 AM", "x", "Ünïcode text, longer than one block" })
            {
                string encrypted = cryptor.Encrypt(text);
                Assert.NotEqual(text, encrypted);
                Assert.Equal(text, cryptor.Decrypt(encrypted));
            }

            var aes = new CryptoProvider(Aes.Create(), new byte[16], Encoding.ASCII.GetBytes("0123456789abcdef"));
            byte[] data = Encoding.UTF8.GetBytes("printer settings");
            byte[] encryptedData = aes.Encrypt(data);
            Assert.NotEqual(data, encryptedData);
            Assert.Equal(data, aes.Decrypt(encryptedData));
        }

        [Fact]
        public void RejectsBadKeyAndIVSizesAndDecryptsEmptyInputToEmpty()
        {
            // AES takes 16, 24 or 32 byte keys and a 16 byte IV, so 15 and 8 bytes must each be
            // rejected, naming the offending parameter.
            Assert.Equal("rgbKey", Assert.Throws<ArgumentException>(() => new CryptoProvider(Aes.Create(), new byte[15], new byte[16])).ParamName);
            Assert.Equal("rgbIV", Assert.Throws<ArgumentException>(() => new CryptoProvider(Aes.Create(), new byte[16], new byte[8])).ParamName);

            var cryptor = new CryptoProvider(new DESCryptoServiceProvider(), "passphrase");
            Assert.Equal("", cryptor.Decrypt(""));
            Assert.Empty(cryptor.Decrypt(new byte[0]));
        }
    }
}
