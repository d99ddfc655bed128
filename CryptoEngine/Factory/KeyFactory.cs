using System;
using System.IO;
using MimeTec.Libraries.CryptoEngine.Pads;

namespace MimeTec.Libraries.CryptoEngine.Factory
{
    /// <summary>
    /// Makes, copies and reads keys, and encrypts and decrypts messages with them. Work goes in
    /// blocks of 102400 bytes; after each block <see cref="ProgressCounter"/> reports the bytes done
    /// so far and the bytes of the whole job. Key and message formats: see <see cref="KeyHeader"/>
    /// and <see cref="MessageHeader"/>.
    /// </summary>
    public class KeyFactory
    {
        private const int BlockSize = 102400;
        private const int SeedSize = 96;
        private readonly long Size;

        /// <summary>
        /// Initializes a factory for work that does not make a key of a given size.
        /// </summary>
        public KeyFactory() : this(0) { }

        /// <summary>
        /// Initializes a factory for a key of the given size.
        /// </summary>
        /// <param name="Size">The key's total size in bytes, header included</param>
        public KeyFactory(long Size)
        {
            this.Size = Size;
        }

        /// <summary>
        /// Raised after each block with (bytes done, bytes of the whole job).
        /// </summary>
        public event Action<long, long> ProgressCounter;

        /// <summary>
        /// Gets the progress reached when a key of the factory's size is complete: its size in bytes.
        /// </summary>
        public long ProgressMaximum
        {
            get { return Size; }
        }

        /// <summary>
        /// Returns the progress reached when a message of the given file size is decrypted: its body length.
        /// </summary>
        public long CalculateProgressMaximum(long FileSize)
        {
            return Math.Max(0, FileSize - MessageHeader.HeaderSize());
        }

        /// <summary>
        /// Writes a new key of the factory's size, its pad drawn from the engine.
        /// </summary>
        /// <returns>False when the size leaves no pad bytes or the engine is unknown</returns>
        public bool Create(Ciphers Cipher, Guid KeyId, string KeyPath)
        {
            if (Cipher != Ciphers.Rijndael || Size <= KeyHeader.GetHeaderSize)
                return false;

            using (CounterEngine engine = CounterEngine.FromSystem())
            using (FileStream output = OpenWrite(KeyPath))
            {
                output.Write(KeyHeader.Make(KeyId, Size, false), 0, KeyHeader.GetHeaderSize);
                for (long done = KeyHeader.GetHeaderSize; done < Size; )
                {
                    int count = (int)Math.Min(BlockSize, Size - done);
                    output.Write(engine.Next(count), 0, count);
                    Report(done += count, Size);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a one-time pad: a key header, OTP flag set, then the bytes of a data file.
        /// </summary>
        /// <returns>False when the data file is missing or empty</returns>
        public bool CreateOtp(Guid KeyId, string DataPath, string KeyPath)
        {
            if (!File.Exists(DataPath) || new FileInfo(DataPath).Length == 0)
                return false;

            using (FileStream input = File.OpenRead(DataPath))
            using (FileStream output = OpenWrite(KeyPath))
            {
                long size = input.Length + KeyHeader.GetHeaderSize;
                output.Write(KeyHeader.Make(KeyId, size, true), 0, KeyHeader.GetHeaderSize);
                Copy(input, output, input.Length, KeyHeader.GetHeaderSize, size);
            }
            return true;
        }

        /// <summary>
        /// Writes a key grown from a random file: each whole 96-byte block of it seeds the engine,
        /// which yields 102400 pad bytes; a partial last block is left out.
        /// </summary>
        /// <returns>False when the random file holds no whole block or the engine is unknown</returns>
        public bool CreateFromFile(Ciphers Cipher, Guid KeyId, string RandomPath, string KeyPath)
        {
            long blocks = File.Exists(RandomPath) ? new FileInfo(RandomPath).Length / SeedSize : 0;
            if (Cipher != Ciphers.Rijndael || blocks < 1)
                return false;

            long size = blocks * BlockSize + KeyHeader.GetHeaderSize;
            using (FileStream input = File.OpenRead(RandomPath))
            using (FileStream output = OpenWrite(KeyPath))
            {
                output.Write(KeyHeader.Make(KeyId, size, false), 0, KeyHeader.GetHeaderSize);
                byte[] seed = new byte[SeedSize];
                for (long block = 1; block <= blocks; block++)
                {
                    ReadFully(input, seed, SeedSize);
                    using (CounterEngine engine = CounterEngine.FromBlock(seed))
                        output.Write(engine.Next(BlockSize), 0, BlockSize);
                    Report(KeyHeader.GetHeaderSize + block * BlockSize, size);
                }
                Array.Clear(seed, 0, SeedSize);
            }
            return true;
        }

        /// <summary>
        /// Copies a key file, header and position unchanged.
        /// </summary>
        /// <returns>False when the source is not a key</returns>
        public bool Import(string SourcePath, string KeyPath)
        {
            if (!KeyHeader.HasHeader(SourcePath))
                return false;

            using (FileStream input = File.OpenRead(SourcePath))
            using (FileStream output = OpenWrite(KeyPath))
            {
                Copy(input, output, input.Length, 0, input.Length);
            }
            return true;
        }

        /// <summary>
        /// Encrypts a file: writes a message header, then the file XOR the key's pad from the key's
        /// position, and moves the key's position past the pad bytes used.
        /// </summary>
        /// <returns>False when the key is not a key, the file is empty, or the key's remaining pad is shorter than the file</returns>
        public bool Encrypt(string FilePath, string OutputPath, string KeyPath)
        {
            byte[] key = KeyHeader.Read(KeyPath);
            long length = File.Exists(FilePath) ? new FileInfo(FilePath).Length : 0;
            if (key == null || length < 1 || (ulong)length > KeyHeader.GetRemaining(KeyPath))
                return false;

            ulong position = BitConverter.ToUInt64(key, 32);
            using (FileStream input = File.OpenRead(FilePath))
            using (FileStream pad = File.OpenRead(KeyPath))
            using (FileStream output = OpenWrite(OutputPath))
            {
                output.Write(MessageHeader.Make(KeyHeader.ReadGuid(key, 8), position, length, Path.GetExtension(FilePath), KeyHeader.GetMessageHash(KeyPath)), 0, MessageHeader.HeaderSize());
                pad.Position = (long)position;
                Transform(input, pad, output, length);
            }
            KeyHeader.SetPosition(KeyPath, position + (ulong)length);
            return true;
        }

        /// <summary>
        /// Decrypts a message: its body XOR the key's pad at the position the message names. The
        /// key file is not changed.
        /// </summary>
        /// <returns>False, writing nothing, when either file is not what it should be, the key is
        /// not the message's creator, or the key is too short for the message</returns>
        public bool Decrypt(string MessagePath, string OutputPath, string KeyPath)
        {
            byte[] message = MessageHeader.Read(MessagePath), key = KeyHeader.Read(KeyPath);
            if (message == null || key == null || KeyHeader.ReadGuid(message, 8) != KeyHeader.ReadGuid(key, 8))
                return false;

            ulong position = BitConverter.ToUInt64(message, 24), length = BitConverter.ToUInt64(message, 32), size = BitConverter.ToUInt64(key, 24);
            if (position < (ulong)KeyHeader.GetHeaderSize || position > size || length > size - position)
                return false;

            using (FileStream input = File.OpenRead(MessagePath))
            using (FileStream pad = File.OpenRead(KeyPath))
            using (FileStream output = OpenWrite(OutputPath))
            {
                input.Position = MessageHeader.HeaderSize();
                pad.Position = (long)position;
                Transform(input, pad, output, (long)length);
            }
            return true;
        }

        /// <summary>
        /// Returns the key file's bytes from an offset; fewer than asked at the file's end, none on failure.
        /// </summary>
        public byte[] UnPack(string KeyPath, int Offset, int Length)
        {
            try
            {
                using (FileStream input = File.OpenRead(KeyPath))
                {
                    byte[] data = new byte[Math.Max(0, Math.Min(Length, input.Length - Offset))];
                    input.Position = Offset;
                    ReadFully(input, data, data.Length);
                    return data;
                }
            }
            catch
            {
                return new byte[0];
            }
        }

        private void Copy(Stream Input, Stream Output, long Length, long Done, long Total)
        {
            byte[] buffer = new byte[BlockSize];
            for (long left = Length; left > 0; )
            {
                int count = (int)Math.Min(BlockSize, left);
                ReadFully(Input, buffer, count);
                Output.Write(buffer, 0, count);
                left -= count;
                Report(Done += count, Total);
            }
        }

        private void Transform(Stream Input, Stream Pad, Stream Output, long Length)
        {
            byte[] data = new byte[BlockSize], pad = new byte[BlockSize];
            for (long done = 0; done < Length; )
            {
                int count = (int)Math.Min(BlockSize, Length - done);
                ReadFully(Input, data, count);
                ReadFully(Pad, pad, count);
                for (int i = 0; i < count; i++)
                    data[i] ^= pad[i];
                Output.Write(data, 0, count);
                Report(done += count, Length);
            }
        }

        private void Report(long Count, long Total)
        {
            ProgressCounter?.Invoke(Count, Total);
        }

        private static FileStream OpenWrite(string FilePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            return new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        private static void ReadFully(Stream Input, byte[] Buffer, int Count)
        {
            for (int read = 0, n; read < Count; read += n)
            {
                if ((n = Input.Read(Buffer, read, Count - read)) == 0)
                    throw new EndOfStreamException();
            }
        }
    }
}
