using System;
using System.IO;
using System.Security.Cryptography;

namespace MimeTec.Libraries.CryptoEngine.Utilities
{
    /// <summary>
    /// Deletes files after overwriting their bytes with random data.
    /// </summary>
    public sealed class SecureDelete : IDisposable
    {
        private readonly RNGCryptoServiceProvider Random = new RNGCryptoServiceProvider();

        /// <summary>
        /// Overwrites the file with random bytes, flushes them to the disk, then deletes it.
        /// </summary>
        /// <param name="FilePath">The file path</param>
        /// <returns>True when the file is gone; false when it was missing or could not be erased</returns>
        public bool Delete(string FilePath)
        {
            try
            {
                if (!File.Exists(FilePath))
                    return false;

                File.SetAttributes(FilePath, FileAttributes.Normal);
                using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[65536];
                    for (long left = stream.Length; left > 0; left -= buffer.Length)
                    {
                        Random.GetBytes(buffer);
                        stream.Write(buffer, 0, (int)Math.Min(buffer.Length, left));
                    }
                    stream.Flush(true);
                }
                File.Delete(FilePath);
                return !File.Exists(FilePath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Releases the random generator.
        /// </summary>
        public void Dispose()
        {
            Random.Dispose();
        }
    }
}
