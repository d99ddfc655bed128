using System;
using System.IO;
using System.Text;
using MimeTec.Libraries.CryptoEngine.Pads;

namespace MimeTec.Libraries.CryptoEngine.Factory
{
    /// <summary>
    /// Reads the header that starts every key file. The pad bytes follow it to the end of the file.
    /// Layout, 283 bytes, integers little-endian:
    /// <code>
    /// offset size  field
    ///      0    8  format tag "VPADKEY1" (ASCII)
    ///      8   16  key id (Guid.ToByteArray)
    ///     24    8  key size in bytes, header included (UInt64); equals the file length
    ///     32    8  position: file offset of the next unused pad byte, 283 in a new key (UInt64)
    ///     40    1  flags: bit 0 set for a one-time pad made from a data file
    ///     41   32  message hash: random per key, masks the extension in message headers
    ///     73  210  reserved, zero
    /// </code>
    /// A file whose tag, size or position does not fit is not a key: the readers give
    /// Guid.Empty, 0, null or false for it.
    /// </summary>
    public static class KeyHeader
    {
        private static readonly byte[] Tag = Encoding.ASCII.GetBytes("VPADKEY1");

        /// <summary>
        /// Gets the length of a key header in bytes.
        /// </summary>
        public static int GetHeaderSize
        {
            get { return 283; }
        }

        /// <summary>
        /// Returns the key's id, or Guid.Empty.
        /// </summary>
        public static Guid GetKeyId(string KeyPath)
        {
            byte[] header = Read(KeyPath);
            return header == null ? Guid.Empty : ReadGuid(header, 8);
        }

        /// <summary>
        /// Returns the random per-key value that masks message extensions, or null.
        /// </summary>
        public static byte[] GetMessageHash(string KeyPath)
        {
            byte[] header = Read(KeyPath), hash = null;
            if (header != null)
            {
                hash = new byte[32];
                Buffer.BlockCopy(header, 41, hash, 0, 32);
            }
            return hash;
        }

        /// <summary>
        /// Returns the file offset of the key's next unused pad byte, or 0.
        /// </summary>
        public static ulong GetPosition(string KeyPath)
        {
            byte[] header = Read(KeyPath);
            return header == null ? 0 : BitConverter.ToUInt64(header, 32);
        }

        /// <summary>
        /// Returns the number of unused pad bytes (size - position), or 0.
        /// </summary>
        public static ulong GetRemaining(string KeyPath)
        {
            byte[] header = Read(KeyPath);
            return header == null ? 0 : BitConverter.ToUInt64(header, 24) - BitConverter.ToUInt64(header, 32);
        }

        /// <summary>
        /// Returns the key's size in bytes, header included, or 0.
        /// </summary>
        public static ulong GetSize(string KeyPath)
        {
            byte[] header = Read(KeyPath);
            return header == null ? 0 : BitConverter.ToUInt64(header, 24);
        }

        /// <summary>
        /// Tests if a file is a key.
        /// </summary>
        public static bool HasHeader(string KeyPath)
        {
            return Read(KeyPath) != null;
        }

        /// <summary>
        /// Tests if a key is a one-time pad made from a data file.
        /// </summary>
        public static bool IsOTP(string KeyPath)
        {
            byte[] header = Read(KeyPath);
            return header != null && (header[40] & 1) != 0;
        }

        /// <summary>
        /// Builds the header of a new key, with position at the first pad byte and a fresh message hash.
        /// </summary>
        internal static byte[] Make(Guid KeyId, long Size, bool Otp)
        {
            byte[] header = new byte[GetHeaderSize];
            Buffer.BlockCopy(Tag, 0, header, 0, Tag.Length);
            Buffer.BlockCopy(KeyId.ToByteArray(), 0, header, 8, 16);
            Buffer.BlockCopy(BitConverter.GetBytes((ulong)Size), 0, header, 24, 8);
            Buffer.BlockCopy(BitConverter.GetBytes((ulong)GetHeaderSize), 0, header, 32, 8);
            header[40] = (byte)(Otp ? 1 : 0);
            Buffer.BlockCopy(CounterEngine.RandomBytes(32), 0, header, 41, 32);
            return header;
        }

        /// <summary>
        /// Returns a key's header, or null when the file is not a key.
        /// </summary>
        internal static byte[] Read(string KeyPath)
        {
            try
            {
                using (var stream = new FileStream(KeyPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] header = new byte[GetHeaderSize];
                    if (stream.Length < header.Length || stream.Read(header, 0, header.Length) != header.Length || !HasTag(header, Tag))
                        return null;

                    ulong size = BitConverter.ToUInt64(header, 24), position = BitConverter.ToUInt64(header, 32);
                    return size == (ulong)stream.Length && position >= (ulong)GetHeaderSize && position <= size ? header : null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a new position into a key's header.
        /// </summary>
        internal static void SetPosition(string KeyPath, ulong Position)
        {
            using (var stream = new FileStream(KeyPath, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                stream.Position = 32;
                stream.Write(BitConverter.GetBytes(Position), 0, 8);
            }
        }

        internal static bool HasTag(byte[] Header, byte[] FormatTag)
        {
            for (int i = 0; i < FormatTag.Length; i++)
            {
                if (Header[i] != FormatTag[i])
                    return false;
            }
            return true;
        }

        internal static Guid ReadGuid(byte[] Header, int Offset)
        {
            byte[] id = new byte[16];
            Buffer.BlockCopy(Header, Offset, id, 0, 16);
            return new Guid(id);
        }
    }
}
