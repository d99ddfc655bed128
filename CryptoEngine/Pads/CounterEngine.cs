using System;
using System.Security.Cryptography;

namespace MimeTec.Libraries.CryptoEngine.Pads
{
    /// <summary>
    /// The <see cref="Ciphers.Rijndael"/> engine: AES-256 in counter mode. The pad is the AES
    /// encryption of a 128-bit big-endian counter that starts at the seed's counter block.
    /// </summary>
    internal sealed class CounterEngine : IDisposable
    {
        private readonly Aes Cipher = Aes.Create();
        private readonly ICryptoTransform Transform;
        private readonly byte[] Counter = new byte[16];

        /// <summary>
        /// Starts an engine from a 48-byte seed: the 32-byte AES key, then the first counter block.
        /// </summary>
        internal CounterEngine(byte[] Seed)
        {
            byte[] key = new byte[32];
            Buffer.BlockCopy(Seed, 0, key, 0, 32);
            Buffer.BlockCopy(Seed, 32, Counter, 0, 16);
            Cipher.Mode = CipherMode.ECB;
            Cipher.Padding = PaddingMode.None;
            Transform = Cipher.CreateEncryptor(key, new byte[16]);
            Array.Clear(key, 0, key.Length);
            Array.Clear(Seed, 0, Seed.Length);
        }

        /// <summary>
        /// Starts an engine seeded from the system CSPRNG.
        /// </summary>
        internal static CounterEngine FromSystem()
        {
            return new CounterEngine(RandomBytes(48));
        }

        /// <summary>
        /// Returns bytes from the system CSPRNG.
        /// </summary>
        internal static byte[] RandomBytes(int Count)
        {
            byte[] data = new byte[Count];
            using (var random = new RNGCryptoServiceProvider())
                random.GetBytes(data);
            return data;
        }

        /// <summary>
        /// Starts an engine from 96 source bytes: their two 48-byte halves XORed give the seed.
        /// </summary>
        internal static CounterEngine FromBlock(byte[] Block)
        {
            byte[] seed = new byte[48];
            for (int i = 0; i < 48; i++)
                seed[i] = (byte)(Block[i] ^ Block[i + 48]);
            return new CounterEngine(seed);
        }

        /// <summary>
        /// Returns the next Count pad bytes. A partial last block's unused bytes are discarded.
        /// </summary>
        internal byte[] Next(int Count)
        {
            int blocks = (Count + 15) / 16;
            byte[] input = new byte[blocks * 16], output = new byte[blocks * 16];
            for (int i = 0; i < blocks; i++)
            {
                Buffer.BlockCopy(Counter, 0, input, i * 16, 16);
                for (int j = 15; j >= 0 && ++Counter[j] == 0; j--) { }
            }
            Transform.TransformBlock(input, 0, input.Length, output, 0);
            if (output.Length != Count)
                Array.Resize(ref output, Count);
            return output;
        }

        /// <summary>
        /// Releases the cipher.
        /// </summary>
        public void Dispose()
        {
            Transform.Dispose();
            Cipher.Dispose();
        }
    }
}
