using System;
using System.Security.Cryptography;

namespace MimeTec.Libraries.CryptoEngine.Crypto
{
    /// <summary>
    /// AES with a 256-bit key and 128-bit IV in CBC mode with zero padding; callers strip the
    /// trailing zeros after decryption.
    /// </summary>
    public sealed class Rijndael256 : IDisposable
    {
        private readonly Aes Cipher = Aes.Create();

        /// <summary>
        /// Initializes the cipher.
        /// </summary>
        public Rijndael256()
        {
            Cipher.Mode = CipherMode.CBC;
            Cipher.Padding = PaddingMode.Zeros;
        }

        /// <summary>
        /// Encrypts data, padded with zeros to a whole block.
        /// </summary>
        /// <param name="Data">The plain data</param>
        /// <param name="Key">The 32-byte key</param>
        /// <param name="IV">The 16-byte initialization vector</param>
        /// <returns>The encrypted data</returns>
        public byte[] Encrypt(byte[] Data, byte[] Key, byte[] IV)
        {
            return Run(true, Data, Key, IV);
        }

        /// <summary>
        /// Decrypts data; the zero padding stays on the result.
        /// </summary>
        /// <param name="Data">The encrypted data, a whole number of blocks</param>
        /// <param name="Key">The 32-byte key</param>
        /// <param name="IV">The 16-byte initialization vector</param>
        /// <returns>The decrypted data</returns>
        public byte[] Decrypt(byte[] Data, byte[] Key, byte[] IV)
        {
            return Run(false, Data, Key, IV);
        }

        private byte[] Run(bool Encrypting, byte[] Data, byte[] Key, byte[] IV)
        {
            if (Key == null || Key.Length != 32 || IV == null || IV.Length != 16)
                throw new ArgumentException("A 32-byte key and a 16-byte IV are required.");

            using (ICryptoTransform transform = Encrypting ? Cipher.CreateEncryptor(Key, IV) : Cipher.CreateDecryptor(Key, IV))
            {
                return transform.TransformFinalBlock(Data, 0, Data.Length);
            }
        }

        /// <summary>
        /// Releases the cipher.
        /// </summary>
        public void Dispose()
        {
            Cipher.Dispose();
        }
    }
}
