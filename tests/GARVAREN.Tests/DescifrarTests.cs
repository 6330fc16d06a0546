using System.Security.Cryptography;
using System.Text;
using GARVAREN.Descifrar;
using Xunit;

namespace GARVAREN.Tests
{
    public class DescifrarTests
    {
        /// <summary>
        /// The VPN password as the provider's API sends it: Base64(IV + AES-256-CBC/PKCS7 ciphertext),
        /// key = SHA-256 of the passphrase.
        /// </summary>
        private static string Encrypt(string plain, string passphrase)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(passphrase));
            aes.IV = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV, PaddingMode.PKCS7);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        [Fact]
        public void Decrypt_ReturnsThePasswordTheApiEncrypted()
        {
            Assert.Equal("vpn-Pässword-42", Manager.Decrypt(Encrypt("vpn-Pässword-42", "GARVAREN-VPN-SECRET"), true));
        }

        [Fact]
        public void Decrypt_RefusesATextNotEncryptedWithTheSharedKey()
        {
            Assert.Throws<FormatException>(() => Manager.Decrypt("not base64!", true));
            Assert.ThrowsAny<CryptographicException>(() => Manager.Decrypt(Encrypt("vpn-password", "another key"), true));
        }
    }
}
