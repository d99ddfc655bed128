using System;
using System.IO;
using System.Text;

namespace MimeTec.Libraries.CryptoEngine.Factory
{
    /// <summary>
    /// Reads the header that starts every encrypted message (.venc). The body follows it: the
    /// original bytes XOR the key's pad from the header's position on.
    /// Layout, 73 bytes, integers little-endian:
    /// <code>
    /// offset size  field
    ///      0    8  format tag "VPADMSG1" (ASCII)
    ///      8   16  creator id: the id of the key whose pad encrypted the body
    ///     24    8  key position where this message's pad starts (UInt64)
    ///     32    8  body length in bytes (UInt64); header + body equals the file length
    ///     40    1  extension length in bytes, 0 to 32
    ///     41   32  original extension with its dot (UTF-8) XOR the key's message hash, then zeros
    /// </code>
    /// </summary>
    public static class MessageHeader
    {
        private static readonly byte[] Tag = Encoding.ASCII.GetBytes("VPADMSG1");

        /// <summary>
        /// Returns the length of a message header in bytes.
        /// </summary>
        public static int HeaderSize()
        {
            return 73;
        }

        /// <summary>
        /// Returns the id of the key that encrypted the message, or Guid.Empty.
        /// </summary>
        public static Guid GetCreatorId(string MessagePath)
        {
            byte[] header = Read(MessagePath);
            return header == null ? Guid.Empty : KeyHeader.ReadGuid(header, 8);
        }

        /// <summary>
        /// Returns the original file extension, unmasked with the key's message hash, or "".
        /// </summary>
        /// <param name="MessagePath">The message path</param>
        /// <param name="Hash">The message hash of the message's key</param>
        public static string GetExtension(string MessagePath, byte[] Hash)
        {
            byte[] header = Read(MessagePath);
            if (header == null || Hash == null || Hash.Length != 32 || header[40] > 32)
                return "";

            byte[] extension = new byte[header[40]];
            for (int i = 0; i < extension.Length; i++)
                extension[i] = (byte)(header[41 + i] ^ Hash[i]);
            return Encoding.UTF8.GetString(extension);
        }

        /// <summary>
        /// Tests if a file is a message.
        /// </summary>
        public static bool HasHeader(string MessagePath)
        {
            return Read(MessagePath) != null;
        }

        /// <summary>
        /// Builds a message header; an extension longer than 32 bytes is cut.
        /// </summary>
        internal static byte[] Make(Guid CreatorId, ulong Position, long Length, string Extension, byte[] Hash)
        {
            byte[] header = new byte[HeaderSize()], extension = Encoding.UTF8.GetBytes(Extension ?? "");
            Buffer.BlockCopy(Tag, 0, header, 0, Tag.Length);
            Buffer.BlockCopy(CreatorId.ToByteArray(), 0, header, 8, 16);
            Buffer.BlockCopy(BitConverter.GetBytes(Position), 0, header, 24, 8);
            Buffer.BlockCopy(BitConverter.GetBytes((ulong)Length), 0, header, 32, 8);
            header[40] = (byte)Math.Min(extension.Length, 32);
            for (int i = 0; i < header[40]; i++)
                header[41 + i] = (byte)(extension[i] ^ Hash[i]);
            return header;
        }

        /// <summary>
        /// Returns a message's header, or null when the file is not a message.
        /// </summary>
        internal static byte[] Read(string MessagePath)
        {
            try
            {
                using (var stream = new FileStream(MessagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] header = new byte[HeaderSize()];
                    if (stream.Length < header.Length || stream.Read(header, 0, header.Length) != header.Length || !KeyHeader.HasTag(header, Tag))
                        return null;

                    return BitConverter.ToUInt64(header, 32) == (ulong)(stream.Length - header.Length) ? header : null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
