/*
 * Runs the crypto library end to end on files in a private temp folder: creating keys through
 * KeyFactory, encrypting and decrypting against a key's pad, the header readers, the AES wrapper,
 * secure deletion and the size converter. Each test makes its keys with NewKey and checks the
 * outcome through the KeyHeader and MessageHeader readers as well as through the factory's return
 * values.
 */
using System;
using System.IO;
using System.Linq;
using MimeTec.Libraries.CryptoEngine;
using MimeTec.Libraries.CryptoEngine.Crypto;
using MimeTec.Libraries.CryptoEngine.Factory;
using MimeTec.Libraries.CryptoEngine.Utilities;
using Xunit;

namespace VPad.Tests
{
    public class CryptoEngineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder, and
        /// Dispose deletes it with everything in it.
        /// </summary>
        private readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(Dir, true);

        private string PathOf(string name) => Path.Combine(Dir, name);

        private string Write(string name, byte[] data) { File.WriteAllBytes(PathOf(name), data); return PathOf(name); }

        /// <summary>
        /// A Random with a fixed seed gives the same bytes on every run, and different seeds give
        /// different buffers, as the AES test needs for its data, key and IV.
        /// </summary>
        private static byte[] Bytes(int count, int seed = 1) { var b = new byte[count]; new Random(seed).NextBytes(b); return b; }

        private string NewKey(string name, Guid id, long pad = 4096)
        {
            string path = PathOf(name);
            // The factory size counts the header as well, so adding GetHeaderSize leaves exactly
            // pad bytes of key material.
            Assert.True(new KeyFactory(pad + KeyHeader.GetHeaderSize).Create(Ciphers.Rijndael, id, path));
            return path;
        }

        [Fact]
        public void EncryptDecryptRoundTripAdvancesKeyAndUsesFreshPad()
        {
            Guid id = Guid.NewGuid();
            string key = NewKey("a.vkey", id), plain = Write("doc.txt", Bytes(1000));
            long counted = 0;
            var factory = new KeyFactory();
            // The handler keeps only the last count reported, which must equal the 1000-byte input
            // after one encryption.
            factory.ProgressCounter += (count, size) => counted = count;

            Assert.True(factory.Encrypt(plain, PathOf("1.venc"), key));
            Assert.Equal(1000, counted);
            // An unused key starts at position 283, right after the header; the OTP test shows
            // such a file is pad plus 283 bytes long. Each encryption moves the position on and
            // lowers the remaining pad by the message length.
            Assert.Equal(283UL + 1000, KeyHeader.GetPosition(key));
            Assert.Equal(4096UL - 1000, KeyHeader.GetRemaining(key));
            Assert.True(factory.Encrypt(plain, PathOf("2.venc"), key));
            Assert.Equal(283UL + 2000, KeyHeader.GetPosition(key));
            Assert.Equal(id, MessageHeader.GetCreatorId(PathOf("1.venc")));

            byte[] body1 = File.ReadAllBytes(PathOf("1.venc")).Skip(MessageHeader.HeaderSize()).ToArray();
            byte[] body2 = File.ReadAllBytes(PathOf("2.venc")).Skip(MessageHeader.HeaderSize()).ToArray();
            // The plaintext is the same but the ciphertext differs, because the second message
            // used the next 1000 pad bytes and not the first ones again.
            Assert.NotEqual(body1, body2);
            Assert.NotEqual(File.ReadAllBytes(plain), body1);

            string copy = PathOf("imported.vkey");
            // Decrypting with the imported copy must not move the original key, whose position is
            // still 283 + 2000 at the end.
            Assert.True(factory.Import(key, copy));
            foreach (string message in new[] { "1.venc", "2.venc" })
            {
                Assert.True(factory.Decrypt(PathOf(message), PathOf(message + ".out"), copy));
                Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(PathOf(message + ".out")));
                Assert.Equal(".txt", MessageHeader.GetExtension(PathOf(message), KeyHeader.GetMessageHash(key)));
            }
            Assert.Equal(283UL + 2000, KeyHeader.GetPosition(key));
        }

        [Fact]
        public void RefusesWrongKeyAndOverlongMessage()
        {
            // Key a has 500 pad bytes. After the 300-byte message 200 remain, so the 201-byte
            // message is refused.
            string key = NewKey("a.vkey", Guid.NewGuid(), 500), other = NewKey("b.vkey", Guid.NewGuid());
            var factory = new KeyFactory();
            Assert.True(factory.Encrypt(Write("m.bin", Bytes(300)), PathOf("m.venc"), key));

            // A key with another id can't decrypt the message, and no output file is left behind.
            Assert.False(factory.Decrypt(PathOf("m.venc"), PathOf("out.bin"), other));
            Assert.False(File.Exists(PathOf("out.bin")));

            Assert.False(factory.Encrypt(Write("big.bin", Bytes(201)), PathOf("big.venc"), key));
            Assert.False(File.Exists(PathOf("big.venc")));
            // The refused encryption leaves neither an output file nor a moved position.
            Assert.Equal(283UL + 300, KeyHeader.GetPosition(key));
        }

        [Fact]
        public void OtpHoldsDataAndFileKeyHasFormulaSize()
        {
            byte[] data = Bytes(5000);
            string otp = PathOf("otp.vkey");
            Assert.True(new KeyFactory().CreateOtp(Guid.NewGuid(), Write("data.bin", data), otp));
            Assert.True(KeyHeader.IsOTP(otp));
            // The pad of an OTP key is the source file itself, read back from just past the
            // header.
            Assert.Equal(data, new KeyFactory().UnPack(otp, KeyHeader.GetHeaderSize, 9999));

            string grown = PathOf("grown.vkey");
            // A source of three whole 96-byte blocks plus 50 bytes gives 3 × 102400 pad bytes; the
            // 50 leftover bytes add nothing.
            Assert.True(new KeyFactory().CreateFromFile(Ciphers.Rijndael, Guid.NewGuid(), Write("random.bin", Bytes(96 * 3 + 50)), grown));
            Assert.Equal(3UL * 102400, KeyHeader.GetRemaining(grown));
            Assert.Equal(3L * 102400 + 283, new FileInfo(grown).Length);
            Assert.False(KeyHeader.IsOTP(grown));
        }

        [Fact]
        public void HeaderReadersRejectOtherFiles()
        {
            string other = Write("plain.txt", Bytes(400)), missing = PathOf("none");
            foreach (string path in new[] { other, missing })
            {
                // A file without a header and a missing path are handled the same way: every check
                // is false and every reader returns Guid.Empty or zero rather than throwing.
                Assert.False(KeyHeader.HasHeader(path) || KeyHeader.IsOTP(path) || MessageHeader.HasHeader(path));
                Assert.Equal(Guid.Empty, KeyHeader.GetKeyId(path));
                Assert.Equal(Guid.Empty, MessageHeader.GetCreatorId(path));
                Assert.Equal(0UL, KeyHeader.GetSize(path) + KeyHeader.GetPosition(path) + KeyHeader.GetRemaining(path));
            }
            // A key file is not taken for a message, and Import refuses a file that is not a key.
            Assert.False(MessageHeader.HasHeader(NewKey("k.vkey", Guid.NewGuid())));
            Assert.False(new KeyFactory().Import(other, PathOf("copy.vkey")));
        }

        [Fact]
        public void AesRoundTripAndSecureDelete()
        {
            byte[] data = Bytes(100), key = Bytes(32, 2), iv = Bytes(16, 3);
            using (var cipher = new Rijndael256())
            {
                byte[] sealedData = cipher.Encrypt(data, key, iv);
                // 100 bytes round up to seven 16-byte blocks, which is 112 bytes. Decryption
                // returns all 112, and the 12 bytes after the data are zero.
                Assert.Equal(112, sealedData.Length);
                byte[] opened = cipher.Decrypt(sealedData, key, iv);
                Assert.Equal(data, opened.Take(100));
                Assert.All(opened.Skip(100), b => Assert.Equal(0, b));
            }

            string file = Write("secret.bin", data);
            using (var eraser = new SecureDelete())
                Assert.True(eraser.Delete(file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ConvertsMegabytesAndBytes()
        {
            // 2 MB is 2 × 1024 × 1024 bytes, and 1572864 bytes is 1.5 MB. With
            // Differential.Default and StorageBase.Byte the value comes back unchanged.
            Assert.Equal(2097152, StorageConverter.Convert(Differential.MB, 2, StorageBase.B));
            Assert.Equal(1.5, StorageConverter.Convert(Differential.None, 1572864, StorageBase.MB));
            Assert.Equal(10, StorageConverter.Convert(Differential.Default, 10, StorageBase.Byte));
        }
    }
}
