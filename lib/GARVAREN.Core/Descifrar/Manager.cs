using System;
using System.Security.Cryptography;
using System.Text;

namespace GARVAREN.Descifrar
{
    /// <summary>
    /// Decrypts the VPN password the provider's API sends encrypted.
    /// </summary>
    public static class Manager
    {
        private const string Passphrase = "GARVAREN-VPN-SECRET";

        /// <summary>
        /// Decrypts Base64(IV[16 bytes] + AES-256-CBC ciphertext, PKCS7) with the key SHA-256(passphrase).
        /// Not Base64: FormatException; another key: CryptographicException.
        /// </summary>
        /// <param name="isVpnPassword">The text is the VPN password (body.password, body.Secret), the only text the API encrypts.</param>
        public static string Decrypt(string encryptedText, bool isVpnPassword)
        {
            var data = Convert.FromBase64String(encryptedText);
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Passphrase));
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
