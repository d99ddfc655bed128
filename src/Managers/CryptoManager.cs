using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Utilities;
using MimeTec.Libraries.CryptoEngine.Crypto;
using MimeTec.Libraries.CryptoEngine.Factory;
using MimeTec.Libraries.CryptoEngine.Utilities;

namespace MimeTec.Applications.VPad.Managers
{
    /// <summary>
    /// Static holder for the key, message and storage-file operations. The shared Progress and
    /// StartTime state assumes one operation runs at a time.
    /// </summary>
    internal static class CryptoManager
    {
        //Public Properties     
        internal static Result EntResult { get; set; } = new Result();
        internal static ProgressData Progress { get; set; } = new ProgressData();

        //Private Properties
        private static DateTime StartTime { get; set; } = new DateTime();

        // Key Methods
        /// <summary>
        /// Create a new vernam encryption key 
        /// </summary>
        /// <param name="KeySize">The size of the pad</param>
        /// <param name="KeyId">The key GUID</param>
        /// <param name="LocalPath">The path to the local context storage</param>
        /// <param name="ExportPath">The output file path or directory</param>
        /// <returns>True on success</returns>
        internal static bool Create(long KeySize, Guid KeyId, string LocalPath, string ExportPath)
        {
            // KeySize, in bytes, is converted to megabytes for the range check. Out-of-range sizes are
            // rejected before any progress state or files are touched.
            int size = (int)Libraries.CryptoEngine.Utilities.StorageConverter.Convert(Libraries.CryptoEngine.Utilities.Differential.B,
                KeySize, Libraries.CryptoEngine.Utilities.StorageBase.MB);
            // The allowed range is inclusive, 1 to 16384.
            if (size < 1 || size > 16384)
            {
                return false;
            }

            var factory = new KeyFactory(KeySize);

            // Progress must be set up before the factory starts, because progress events fire from
            // inside Create.
            Progress.ProgressMaximum = factory.ProgressMaximum;
            StartTime = DateTime.Now;
            factory.ProgressCounter += OnKeyProgress;

            try
            {
                // The factory runs through OnThread.PopOnNewTask. The progress handlers pump the
                // dispatcher through DoEvents while it runs.
                if (CreateTask(factory, StorageManager.RandomEngine, KeyId, ExportPath))
                {
                    // The local copy is made only after the export file has been written, because
                    // Import reads from ExportPath.
                    if (StorageManager.UseLocalExport && IsValidExportPath(LocalPath))
                    {
                        factory.Import(ExportPath, LocalPath);
                    }

                    Progress.ProgressHeader = LanguageManager.GetMessage(Messages.ProgressSaved);
                    Progress.ProgressValue = Progress.ProgressMaximum;
                    Logger.Message(LanguageManager.GetMessage(Messages.KeyCreated) + " [" + KeyId.ToString() + "]");

                    return true;
                }
                else
                {
                    // On failure, both the registered key and any partial files at either path are
                    // removed, so no half-made key remains.
                    ExportRollBack(KeyId, LocalPath, ExportPath);
                    Logger.Message(LanguageManager.GetMessage(Messages.KeyCreateFail));

                    return false;
                }
            }
            catch (Exception ex)
            {
                ExportRollBack(KeyId, LocalPath, ExportPath);
                Logger.Message(ex, LanguageManager.GetMessage(Messages.KeyCreateFail));
                
                return false;
            }
        }
        private static bool CreateTask(KeyFactory Factory, MimeTec.Libraries.CryptoEngine.Ciphers Cipher, Guid KeyId, string ExportPath)
        {
            return OnThread.PopOnNewTask<bool>(new Func<MimeTec.Libraries.CryptoEngine.Ciphers, Guid, string, bool>(Factory.Create), Cipher, KeyId, ExportPath);
        }

        /// <summary>
        /// Create a new vernam encryption one time pad
        /// </summary>
        /// <param name="KeyId">The key GUID</param>
        /// <param name="RandomDataPath">The random data file path</param>
        /// <param name="LocalPath">The path to the local context storage</param>
        /// <param name="ExportPath">The output file path or directory</param>
        /// <returns>True on success</returns>
        internal static bool CreateOtp(Guid KeyId, string RandomDataPath, string LocalPath, string ExportPath)
        {
            // The factory size is the random data length plus one key header.
            long RandomSize = FileGetSize(RandomDataPath) + KeyHeader.GetHeaderSize;
            var Factory = new KeyFactory(RandomSize);

            Progress.ProgressMaximum = Factory.ProgressMaximum;
            StartTime = DateTime.Now;
            Factory.ProgressCounter += OnImportProgress;

            try
            {
                if (CreateOtpTask(Factory, KeyId, RandomDataPath, ExportPath))
                {
                    // With no local path, success is returned without the saved message, the final
                    // progress value or the log entry.
                    if (!string.IsNullOrEmpty(LocalPath))
                    {
                        if (StorageManager.UseLocalExport && IsValidExportPath(LocalPath))
                        {
                            Factory.Import(ExportPath, LocalPath);
                        }

                        Progress.ProgressHeader = LanguageManager.GetMessage(Messages.ProgressSaved);
                        Progress.ProgressValue = Progress.ProgressMaximum;
                        Logger.Message(LanguageManager.GetMessage(Messages.KeyCreated) + " [" + KeyId.ToString() + "]");
                    }

                    return true;
                }
                else
                {
                    ExportRollBack(KeyId, LocalPath, ExportPath);
                    Logger.Message(LanguageManager.GetMessage(Messages.KeyCreateFail));

                    return false;
                }
            }
            catch (Exception ex)
            {
                ExportRollBack(KeyId, LocalPath, ExportPath);
                Logger.Message(ex, LanguageManager.GetMessage(Messages.KeyCreateFail));
                
                return false;
            }
        }
        private static bool CreateOtpTask(KeyFactory Factory, Guid KeyId, string RandomDataPath, string ExportPath)
        {
            return OnThread.PopOnNewTask<bool>(new Func<Guid, string, string, bool>(Factory.CreateOtp), KeyId, RandomDataPath, ExportPath);
        }

        /// <summary>
        /// Create a one time pad from a random file.
        /// The extracted length is calculated as the floor of (sourceLength / 96) * 102400.
        /// </summary>
        /// <param name="RandomPath">The random source file path</param>
        /// <param name="KeyName">The name of the key to create</param>
        /// <returns>True on success</returns>
        internal static bool CreateFromFile(string RandomPath, string KeyName)
        {
            // Integer division floors before the multiply. For example, 960 bytes gives 10 ×
            // 102400 = 1,024,000. Sources under 96 bytes, or a missing file (size −1), give 0 and
            // are rejected below.
            long ks = ((FileGetSize(RandomPath) / 96L) * 102400L);
            if (ks < 1L)
            {
                return false;
            }

            // Register with key manager and generate a unique GUID for this key.
            KeyData key = KeyManager.Create(KeyName, (ulong)ks);

            // Derive local key path in same folder as random file.
            string dir = Path.GetDirectoryName(RandomPath);
            // The import copy and the key file get separate names. Each is made unique if a file
            // of that name already exists, so no existing file is overwritten.
            string imp = Path.Combine(StorageManager.ExportDirectory, KeyName + ".vkey");
            if (File.Exists(imp))
            {
                imp = FileUtilities.FileGetUniqueName(imp);
            }

            string keyPath = Path.Combine(dir, KeyName + ".vkey");
            if (File.Exists(keyPath))
            {
                keyPath = FileUtilities.FileGetUniqueName(keyPath);
            }
            
            try
            {
                // Call crypto factory.
                KeyFactory Factory = new KeyFactory();                
                // This runs on the calling thread, unlike the other factory calls, and it raises
                // no progress events here. Any exception it throws is logged and rolled back.
                Factory.CreateFromFile(StorageManager.RandomEngine, key.KeyId, RandomPath, keyPath);

                if (StorageManager.UseLocalExport && IsValidExportPath(keyPath))
                {
                    Factory.Import(keyPath, imp);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The record registered above and any partial key files are removed.
                KeyManager.Remove(key);
                Delete(imp, false);
                Delete(keyPath, false);
                Logger.Message(ex, LanguageManager.GetMessage(Messages.KeyCreateFail));
                return false;
            }
        }

        /// <summary>
        /// Decrypt a file tranformed from a vernam encrypted message
        /// </summary>
        /// <param name="KeyPath">The vernam key path</param>
        /// <param name="MessagePath">The encrypted file path</param>
        /// <param name="ExportPath">The output file path or directory</param>
        /// <returns>True if success</returns>
        internal static bool Decrypt(string KeyPath, string MessagePath, string ExportPath)
        {
            // All checks run before any output is written. Each failed check returns false without
            // rollback, because nothing has been created yet.
            if (!IsValidMessage(MessagePath))
            {
                return false;
            }

            if (!FileUtilities.DirectoryCanCreate(FileUtilities.DirectoryGetPath(ExportPath)))
            {
                return false;
            }

            if (!FileUtilities.FileExists(KeyPath))
            {
                return false;
            }

            if (!IsValidExportPath(ExportPath))
            {
                return false;
            }

            long FileSize = FileUtilities.FileGetSize(MessagePath);

            // Messages under 8 bytes are rejected as too short to hold data.
            if (FileSize < 8)
            {
                return false;
            }

            StartTime = DateTime.Now;

            try
            {
                KeyFactory Factory = new KeyFactory();
                // The decrypt progress range comes from the factory's own calculation for this
                // file size. Encrypt instead uses the raw file size.
                Progress.ProgressMaximum = Factory.CalculateProgressMaximum(FileSize);
                Factory.ProgressCounter += OnVernamProgress;

                if (DecryptTask(Factory, MessagePath, ExportPath, KeyPath))
                {
                    // The encrypted message is erased only after a successful decrypt, so a
                    // failure leaves it in place.
                    if (StorageManager.DeleteEncryptedMessage)
                    {
                        SecurityManager.Erase(MessagePath, false);
                    }

                    Progress.ProgressValue = Progress.ProgressMaximum;
                    Logger.Message(LanguageManager.GetMessage(Messages.DecryptSuccess) + " [" + FileUtilities.FileGetFullName(MessagePath) + "]");

                    return true;
                }
                else
                {
                    // Any partial plaintext output is erased on failure.
                    TransformRollback(ExportPath);
                    Logger.Message(LanguageManager.GetMessage(Messages.DecryptFail) + " [" + FileUtilities.FileGetFullName(MessagePath) + "]");

                    return false;
                }
            }
            catch (Exception ex)
            {
                TransformRollback(ExportPath);
                Logger.Message(ex, LanguageManager.GetMessage(Messages.DecryptFail) + " [" + FileUtilities.FileGetFullName(MessagePath) + "]");

                return false;
            }
        }
        private static bool DecryptTask(KeyFactory Factory, string MessagePath, string ExportPath, string KeyPath)
        {
            return OnThread.PopOnNewTask<bool>(new Func<string, string, string, bool>(Factory.Decrypt), MessagePath, ExportPath, KeyPath);
        }

        /// <summary>
        /// Erase a file
        /// </summary>
        /// <param name="FilePath">The file path</param>
        /// <param name="ForceSecure">Force a secure erase</param>
        /// <returns>True on success</returns>
        internal static bool Delete(string FilePath, bool ForceSecure = false)
        {
            return SecurityManager.Erase(FilePath, ForceSecure);
        }

        /// <summary>
        /// Delete a key properly zeroing its bytes before deletion
        /// </summary>
        /// <param name="KeyId">The storage KeyData identity number</param>
        /// <returns>True on success</returns>
        internal static bool DeleteKey(Guid KeyId)
        {
            string filePath = KeyManager.GetExportPathFromId(KeyId);
            // Returns false without erasing when no export file exists for the id.
            return FileUtilities.FileExists(filePath) && Delete(filePath);
        }

        /// <summary>
        /// Encrypt a file
        /// </summary>
        /// <param name="KeyPath">The key path</param>
        /// <param name="FilePath">The input file path</param>
        /// <param name="ExportPath">The output file path or directory</param>
        /// <returns>True on success</returns> 
        internal static bool Encrypt(string KeyPath, string FilePath, string ExportPath)
        {
            if (!FileUtilities.FileExists(KeyPath))
            {
                return false;
            }

            // The size is read before the path check. A missing file yields the −1 failure value,
            // and IsValidInputPath rejects the path next.
            long FileSize = FileUtilities.FileGetSize(FilePath);

            if (!IsValidInputPath(FilePath))
            {
                return false;
            }

            if (!IsValidExportPath(ExportPath))
            {
                return false;
            }

            // Inputs under 16 bytes are already rejected by IsValidInputPath, so this check adds
            // nothing further.
            if (FileSize < 8)
            {
                return false;
            }

            StartTime = DateTime.Now;

            try
            {
                KeyFactory Factory = new KeyFactory();
                Progress.ProgressMaximum = FileSize;
                Factory.ProgressCounter += OnVernamProgress;

                if (EncryptTask(Factory, FilePath, ExportPath, KeyPath))
                {
                    Progress.ProgressHeader = LanguageManager.GetMessage(Messages.ProgressEncrypted);
                    Progress.ProgressValue = Progress.ProgressMaximum;
                    Logger.Message(LanguageManager.GetMessage(Messages.EncryptSuccess) + " [" + (FilePath) + "]");

                    return true;
                }
                else
                {
                    Logger.Message(LanguageManager.GetMessage(Messages.EncryptFail));

                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Message(ex, LanguageManager.GetMessage(Messages.EncryptFail));

                return false;
            }
        }
        private static bool EncryptTask(KeyFactory Factory, string FilePath, string ExportPath, string KeyPath)
        {
            return OnThread.PopOnNewTask<bool>(new Func<string, string, string, bool>(Factory.Encrypt), FilePath, ExportPath, KeyPath);
        }
        
        /// <summary>
        /// Import an existing vernam key into the system context store
        /// </summary>
        /// <param name="ImportPath">The new key path</param>
        /// <returns>True on success</returns>
        internal static bool Import(string ImportPath)
        {
            // Initialize new KeyData and transfer key
            string date = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            // Size, position and id are read from the header of the file being imported.
            // The stored key keeps its original GUID.
            ulong size = KeyHeader.GetSize(ImportPath); // Get the key's total size
            ulong pos = KeyHeader.GetPosition(ImportPath); // Get the bytes already used from the key
            Guid keyId = KeyHeader.GetKeyId(ImportPath); // Get the original key guid
            string name = Path.GetFileNameWithoutExtension(ImportPath);
            KeyData Key = new KeyData(keyId, date, pos, keyId, name, size, DateTime.Now.ToString("d", CultureInfo.InvariantCulture));
            string LocalPath = KeyManager.GetImportPath(name);
            var Factory = new KeyFactory((long)size);

            Progress.ProgressMaximum = Factory.ProgressMaximum;
            StartTime = DateTime.Now;
            Factory.ProgressCounter += OnKeyProgress;

            try
            {
                bool Result = ImportTask(Factory, ImportPath, LocalPath);

                if (Result)
                {
                    // The key is registered only after the file copy succeeds, so a failed copy
                    // never leaves a registry entry.
                    Result = KeyManager.Add(Key);
                }

                if (Result)
                {
                    // The source copy is erased only when both the copy and the registration have
                    // succeeded.
                    if (StorageManager.ImportDeleteCopy)
                    {
                        SecurityManager.Erase(ImportPath, false);
                    }
                    
                    Logger.Message(LanguageManager.GetMessage(Messages.KeyImported) + " [" + Key.KeyName + "]");
                    Progress.ProgressHeader = LanguageManager.GetMessage(Messages.ProgressImported);
                    Progress.ProgressValue = Progress.ProgressMaximum;

                    return true;
                }
                else
                {
                    // Rollback removes the key by name and deletes the local copy.
                    ImportRollBack(Key, LocalPath);
                    Logger.Message(LanguageManager.GetMessage(Messages.KeyImportFail));

                    return false;
                }
            }
            catch (Exception ex)
            {
                ImportRollBack(Key, LocalPath);
                Logger.Message(ex, LanguageManager.GetMessage(Messages.KeyImportFail));

                return false;
            }
        }
        private static bool ImportTask(KeyFactory Factory, string ImportPath, string LocalPath)
        {
            return OnThread.PopOnNewTask<bool>(new Func<string, string, bool>(Factory.Import), ImportPath, LocalPath);
        }

        // Transform Methods
        /// <summary>
        /// Decrypt data using the Rijndael-256 cipher
        /// </summary>
        /// <param name="Data">The data to decrypt</param>
        /// <param name="Key">The 256-bit key</param>
        /// <param name="IV">The 128-bit initialization vector</param>
        /// <returns>The decrypted data</returns>
        private static byte[] AesDecrypt(byte[] Data, byte[] Key, byte[] IV)
        {
            if (Data == null || Key == null || IV == null)
            {
                return null;
            }

            // The key must be 32 bytes (256 bits) and the IV 16 bytes (128 bits). Inputs shorter
            // than 4 bytes are rejected.
            if (Data.Length < 4 || Key.Length != 32 || IV.Length != 16) // 256/8=32, 128/8=16
            {
                return null;
            }

            byte[] Buffer = new byte[Data.Length];
            byte[] Output;

            try
            {
                using (var Cipher = new Rijndael256())
                {
                    Buffer = Cipher.Decrypt(Data, Key, IV);
                }

                // Remove trailing null bytes used for padding scheme.
                int bufferLen = Buffer.Length - 1;
                // Strips trailing zero bytes added as padding. Plaintext that really ends in zero
                // bytes loses them as well.
                while (Buffer[bufferLen] == 0)
                {
                    bufferLen--;
                }

                Output = new byte[bufferLen + 1];
                Array.Copy(Buffer, Output, bufferLen + 1);
            }
            catch
            {
                return null;
            }

            return Output;
        }
        internal static bool AesDecryptFile(string FilePath)
        {
            if (!FileExists(FilePath))
            {
                return false;
            }

            if (FileGetSize(FilePath) < 4)
            {
                return false;
            }

            if (StorageManager.StorageKey == null || StorageManager.StorageIV == null)
            {
                return false;
            }

            if (StorageManager.StorageKey.Length != 32 || StorageManager.StorageIV.Length != 16)
            {
                return false;
            }

            // The whole file is read into one buffer, so its size must fit in an int.
            int size = (int)FileGetSize(FilePath);
            byte[] OutBuffer = new byte[size];

            try
            {
                // Read the database file into a buffer
                using (FileStream fReader = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    fReader.Read(OutBuffer, 0, size);
                }

                // Decrypt the database buffer
                byte[] InBuffer = AesDecrypt(OutBuffer, StorageManager.StorageKey, StorageManager.StorageIV);

                if (InBuffer == null)
                {
                    return false;
                }
                else
                {
                    // Shred and delete the database file.
                    if (!Delete(FilePath))
                    {
                        return false;
                    }

                    // Write the decrypted buffer
                    using (FileStream fWriter = new FileStream(FilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        fWriter.Write(InBuffer, 0, InBuffer.Length);
                    }

                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypt data using the Rijndael-256 cipher.
        /// </summary>
        /// <param name="Data">The data to encrypt</param>
        /// <param name="Key">The 256-bit key</param>
        /// <param name="IV">The 128-bit initialization vector</param>
        /// <returns>The encrypted data</returns>
        private static byte[] AesEncrypt(byte[] Data, byte[] Key, byte[] IV)
        {
            if (Data == null || Key == null || IV == null)
            {
                return null;
            }

            if (Data.Length < 4 || Key.Length != 32 || IV.Length != 16) // 256/8=32, 128/8=16
            {
                return null;
            }

            byte[] Output = new byte[Data.Length];

            try
            {
                using (var Cipher = new Rijndael256())
                {
                    Output = Cipher.Encrypt(Data, Key, IV);
                }
            }
            catch
            {
                return null;
            }

            return Output;
        }
        internal static bool AesEncryptFile(string FilePath)
        {
            if (!FileExists(FilePath))
            {
                return false;
            }

            if (FileGetSize(FilePath) < 4)
            {
                return false;
            }

            if (StorageManager.StorageKey == null || StorageManager.StorageIV == null)
            {
                return false;
            }

            if (StorageManager.StorageKey.Length != 32 || StorageManager.StorageIV.Length != 16)
            {
                return false;
            }

            int size = (int)FileGetSize(FilePath);
            byte[] InBuffer = new byte[size];

            try
            {
                // Read the database file into a buffer.
                using (FileStream fReader = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    fReader.Read(InBuffer, 0, size);
                }

                // Crypto transform the buffer.
                byte[] OutBuffer = AesEncrypt(InBuffer, StorageManager.StorageKey, StorageManager.StorageIV);

                if (OutBuffer == null)
                {
                    return false;
                }

                // Shred and delete the original file.
                if (!Delete(FilePath, false))
                {
                    return false;
                }

                // Write the new file.
                using (FileStream fWriter = new FileStream(FilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    fWriter.Write(OutBuffer, 0, OutBuffer.Length);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        // Query Methods
        /// <summary>
        /// Returns the message extension for the input ciphertext file
        /// </summary>
        /// <param name="MessagePath">The message path</param>
        /// <param name="KeyPath">The key path</param>
        /// <returns>The file extension</returns>
        internal static string GetMessageExtension(string MessagePath, string KeyPath)
        {
            if (IsValidMessage(MessagePath))
            {
                // The header extension is read with the message hash taken from the key. An
                // invalid message yields an empty string.
                return MessageHeader.GetExtension(MessagePath, KeyHeader.GetMessageHash(KeyPath));
            }

            return "";
        }

        /// <summary>
        /// Test if the input key used to create a message is valid for import
        /// </summary>
        /// <param name="KeyPath">The vernam key path</param>
        /// <returns>True if key is valid for import</returns>
        internal static bool IsImportMinimum(string KeyPath)
        {
            if (FileExists(KeyPath))
            {
                long FileLength = CryptoManager.FileGetSize(KeyPath);
                // A key must be at least 1 MB (1,048,576 bytes) to be importable.
                if (FileLength > 0 && FileLength >= (1024L * 1024L))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Test if the input key is an export key
        /// </summary>
        /// <param name="KeyPath">The vernam key path</param>
        /// <returns>True if key is export</returns>
        internal static bool IsKeyExport(string KeyPath)
        {
            if (FileExists(KeyPath))
            {
                KeyData Key = KeyManager.GetKeyFromFile(KeyPath);

                if (Key != null)
                {
                    // A key counts as an export key when its creator id matches this
                    // installation's CreatorID.
                    return Key.CreatorID.Equals(StorageManager.CreatorID);
                }
            }

            return false;
        }

        /// <summary>
        /// Test if the input key is an export key using the keymanager
        /// </summary>
        /// <param name="Key">The vernam key</param>
        /// <returns>True if key is export</returns>
        internal static bool IsKeyExport(KeyData Key)
        {
            // This overload relies on the key manager's export list instead of the creator id.
            return KeyManager.GetExportKey(Key.KeyId) != null;
        }

        /// <summary>
        /// Test if the input message was created with a users's export key
        /// </summary>
        /// <param name="MessagePath">The message path</param>
        /// <returns>True if message is export</returns>
        internal static bool IsMessageExport(string MessagePath)
        {
            if (MessageHeader.HasHeader(MessagePath))
            {
                KeyData Key = KeyManager.GetKeyFromMessage(MessagePath);

                if (Key != null)
                {
                    return Key.CreatorID.Equals(StorageManager.CreatorID);
                }
            }

            return false;
        }

        /// <summary>
        /// Test if the message headers key matches the input key header key
        /// </summary>
        /// <param name="MessagePath">The input message path</param>
        /// <param name="KeyPath">The key path</param>    
        /// <returns>True if match found</returns>
        internal static bool IsMatchingKey(string MessagePath, string KeyPath)
        {
            if (MessageHeader.HasHeader(MessagePath))
            {
                // The message's creator id is compared with the key's GUID, so a message matches
                // the key that produced it.
                Guid MessageId = MessageHeader.GetCreatorId(MessagePath);

                if (KeyHeader.HasHeader(KeyPath))
                {
                    Guid KeyId = KeyHeader.GetKeyId(KeyPath);

                    return MessageId.Equals(KeyId);
                }
            }

            return false;
        }

        /// <summary>
        /// Test if the input export path is valid
        /// </summary>
        /// <param name="ExportPath">The export file path or directory</param>
        /// <returns>True if input path is valid</returns>
        internal static bool IsValidExportPath(string ExportPath)
        {
            return FileUtilities.DirectoryExists(FileUtilities.DirectoryGetPath(ExportPath)) &&
                FileUtilities.DirectoryCanCreate(FileUtilities.DirectoryGetPath(ExportPath));
        }

        /// <summary>
        /// Test if the input key path points to a valid key header file
        /// </summary>
        /// <param name="KeyPath">The key file path</param>
        /// <returns>True if the input path is valid</returns>
        internal static bool IsValidKeyHeader(string KeyPath)
        {
            return KeyHeader.HasHeader(KeyPath);
        }

        /// <summary>
        /// Test if the input size is a valid encryption key size
        /// </summary>
        /// <param name="KeySize">The key size in megabytes</param>
        /// <returns>True if the key size is valid for encryption</returns>
        internal static bool IsValidKeySize(long KeySize)
        {
            // The bounds are inclusive: 1 MB to 16384 MB.
            long minimum = ConvertToBytes(1); // (1 MB)
            long maximum = ConvertToBytes(16384); // (16 GB)
            long proposed = ConvertToBytes(KeySize);

            return proposed >= minimum && proposed <= maximum;
        }

        /// <summary>
        /// Test if the input key file is a valid encryption key size
        /// </summary>
        /// <param name="KeyPath">The key file path</param>
        /// <returns>True if the key file is valid for encryption</returns>
        internal static bool IsValidKeySize(string KeyPath)
        {
            // The file size is in bytes; the range check takes megabytes.
            return IsValidKeySize((long)Libraries.CryptoEngine.Utilities.StorageConverter.Convert(Libraries.CryptoEngine.Utilities.Differential.B,
                FileUtilities.FileGetSize(KeyPath), Libraries.CryptoEngine.Utilities.StorageBase.MB));
        }

        /// <summary>
        /// Test if an input file has a valid path for encryption
        /// </summary>
        /// <param name="FilePath">The path to the input file</param>
        /// <returns>True if the path is valid</returns>
        internal static bool IsValidInputPath(string FilePath)
        {
            // An input must exist and hold at least 16 bytes.
            if (!string.IsNullOrEmpty(FilePath) && FileUtilities.FileExists(FilePath) &&
                FileUtilities.FileGetSize(FilePath) > 15) // At least 16 bytes or header length
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Test if the input message path is a valid VPad message
        /// </summary>
        /// <param name="MessagePath">The input message path</param>
        /// <returns>True if input path is valid</returns>
        internal static bool IsValidMessage(string MessagePath)
        {
            return MessageHeader.HasHeader(MessagePath);
        }

        /// <summary>
        /// Test for an existing key using the key file
        /// </summary>
        /// <param name="KeyPath">The key path</param>
        /// <returns>True key exists</returns>
        internal static bool KeyExists(string KeyPath)
        {
            if (FileExists(KeyPath))
            {
                KeyData Key = KeyManager.GetKeyFromFile(KeyPath);

                if (Key != null)
                {
                    return KeyManager.Exists(Key.KeyId);
                }
            }
            return false;
        }

        /// <summary>
        /// Test for an existing key using the message creator id
        /// </summary>
        /// <param name="MessagePath">The message path</param>
        /// <returns>True key exists</returns>
        internal static bool MessageKeyExists(string MessagePath)
        {
            if (IsValidMessage(MessagePath))
            {
                Guid MessageId = MessageHeader.GetCreatorId(MessagePath);

                return KeyManager.Exists(MessageId);
            }

            return false;
        }

        /// <summary>
        /// Test if the input key data has enough remaining space using the file length to compare
        /// </summary>
        /// <param name="Key">The key data</param>
        /// <param name="MessagePath">The input message path</param>
        /// <returns>True if the key has enough space</returns>
        internal static bool KeyHasSpace(KeyData Key, string MessagePath)
        {
            ulong space = Key.KeyRemaining;
            long size = FileUtilities.FileGetSize(MessagePath);

            // The key needs strictly more remaining bytes than the message length. A size of 0 or
            // −1 (failure) returns false.
            if (size > 0 && space > (ulong)size)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Test Methods
        /// <summary>
        /// Calculates the entropy of a key file by examining a specified number of entropy blocks.
        /// </summary>
        /// <param name="KeyPath">The key file</param>
        /// <param name="SampleSize">The number of Mb to use in sampling</param>
        /// <returns>True on success</returns>
        internal static bool CalculateEntropy(string KeyPath, int SampleSize)
        {
            if (!FileExists(KeyPath))
            {
                return false;
            }

            // Retrieve data
            int head = KeyHeader.GetHeaderSize; // Get key header size
            ulong size = (ulong)FileGetSize(KeyPath); // Get file size
            // Files smaller than the header plus 1 KB have too little data to score.
            if (size < (ulong)(head + 1024))
            {
                return false;
            }

            // Determine the sample block size (aligned to Ent processing block).
            ulong sampleLength = (ulong)SampleSize * (1024L * 1024L);
            if (sampleLength > KeyHeader.GetRemaining(KeyPath))
            {
                sampleLength = KeyHeader.GetRemaining(KeyPath);
            }

            if (sampleLength < (1024L * 1024L))
            {
                sampleLength = (1024L * 1024L);
            }

            // Align to 4096-byte block boundary and include header length
            ulong blocks = sampleLength / 4096;
            sampleLength = blocks * 4096 + (ulong)head;
           
            byte[] RandomData = new byte[0];
            Progress.ProgressMaximum = 100;

            // OTP keys are read as raw bytes starting after the header. Other keys are unpacked by
            // the factory.
            if (KeyHeader.IsOTP(KeyPath))
            {
                if (sampleLength > size)
                {
                    // Not enough bytes for the requested sample; use as many as available (aligned to block size).
                    sampleLength = (uint)size;

                    blocks = sampleLength / 4096;
                    sampleLength = blocks * 4096 + (ulong)head;
                }

                using (FileStream fReader = new FileStream(KeyPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    RandomData = new byte[sampleLength];
                    fReader.Seek(head, SeekOrigin.Begin);
                    // only the bytes read are scored, as UnPack gives fewer at the file's end
                    Array.Resize(ref RandomData, fReader.Read(RandomData, 0, (int)sampleLength));
                }
            }
            else
            {
                KeyFactory Factory = new KeyFactory();

                RandomData = Factory.UnPack(KeyPath, head, (int)sampleLength);
            }

            try
            {
                Ent Report = new Ent();
                Report.ProgressCounter += EntReport_ProgressCounter;
                Utilities.EntResult Result = EntropyTask(Report, RandomData);

                EntResult.EntropyScore = "Entropy Score: ";

                // Entropy is in bits per byte, with a maximum of 8, so it is scaled to a
                // percentage. Values above 100 are folded back, for example 105 → 95, so that
                // overshoot scores like undershoot.
                double ent = (Result.Entropy / 8) * 100;
                if (ent > 100)
                {
                    ent = 100 - (ent - 100);
                }

                EntResult.EntropyScore = Math.Round(ent, 5).ToString(CultureInfo.InvariantCulture) + "%";
                EntResult.ChiExceeded = Math.Round(Result.ChiProbability, 3);
                EntResult.ChiSquare = Math.Round(Result.ChiSquare, 3);
                EntResult.Coefficient = Math.Round(Result.SerialCorrelation, 3);
                EntResult.Compression = Math.Round(Result.OptimumCompressionReductionPct, 3);
                EntResult.EntropyBytes = Math.Round(Result.Entropy, 5);
                // 127.5 is the expected mean of uniformly random byte values in the range 0 to
                // 255.
                EntResult.MeanMax = 127.5;
                EntResult.MeanValue = Math.Round(Result.Mean, 3);

                // Same fold as the entropy score. A mean of 130 gives 101.96%, which is folded to
                // 98.04%.
                double mean = EntResult.MeanValue / EntResult.MeanMax * 100;
                if (mean > 100)
                {
                    mean = 100 - (mean - 100);
                }

                EntResult.MeanScore = Math.Round(mean, 2).ToString(CultureInfo.InvariantCulture) + "%";
                EntResult.MeanValues = Result.MeanSamples;
                EntResult.MonteCarloError = Math.Round(Result.MonteCarloErrorPct, 3);
                EntResult.MonteCarloMax = 3.1415;
                EntResult.MonteCarloPi = Math.Round(Result.MonteCarloPiCalc, 4);
                EntResult.MonteCarloValue = Math.Round(Result.MonteCarloPiCalc, 4);
                EntResult.MonteCarloValues = Result.PiSamples;

                // The Monte Carlo estimate is scored against pi, folding overshoot back below 100
                // in the same way.
                double monte = Result.MonteCarloPiCalc / 3.141 * 100;
                if (monte > 100)
                {
                    monte = 100 - (monte - 100);
                }

                EntResult.MonteCarloScore = Math.Round(monte, 1).ToString(CultureInfo.InvariantCulture) + "%";
                EntResult.Samples = Result.NumberOfSamples;

                // The key name is taken from the file only for the log entry. A null key here
                // throws and is reported as EntFailed.
                KeyData key = KeyManager.GetKeyFromFile(KeyPath);

                Logger.Message(key.KeyName, Result);
            }
            catch (Exception ex)
            {
                Logger.Message(ex, LanguageManager.GetMessage(Messages.EntFailed));
                return false;
            }

            return true;
        }
        private static Utilities.EntResult EntropyTask(Ent Report, byte[] RandomData)
        {
            return OnThread.PopOnNewTask<Utilities.EntResult>(new Func<byte[], Utilities.EntResult>(Report.Calculate), RandomData);
        }

        /// <summary>
        /// Test if raw data is random; greater than 99.8% score (0.2% threshold)
        /// </summary>
        /// <param name="FilePath">The file path to random data</param>
        /// <returns>True if the input file is random data</returns>
        internal static bool IsRandomData(string FilePath)
        {
            double score = 0;

            using (Ent ent = new Ent())
            {
                score = ent.CalculateSummary(FilePath);
            }

            // Only a summary score strictly above 99.8 counts as random.
            return score > 99.8;
        }
        /// <summary>
        /// Ent reports progress as a percentage, matching the ProgressMaximum of 100 set before the
        /// run.
        /// </summary>
        private static void EntReport_ProgressCounter(long percent)
        {
            // Update progress UI on dispatcher thread.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                Progress.ProgressValue = percent;
            }));

            DoEvents();
        }

        // File Methods
        /// <summary>
        /// Checks if the directory has write-access permission
        /// </summary>
        /// <param name="DirectoryPath">The input directory path</param>
        /// <returns>True if the directory is writable</returns>
        internal static bool DirectoryCanCreate(string DirectoryPath)
        {
            return FileUtilities.DirectoryIsWritable(DirectoryPath);
        }

        /// <summary>
        /// Checks if the directory exists
        /// </summary>
        /// <param name="DirectoryPath">The input directory path</param>
        /// <returns>True if the directory exists</returns>
        internal static bool DirectoryExists(string DirectoryPath)
        {
            return FileUtilities.DirectoryExists(DirectoryPath);
        }

        /// <summary>
        /// Returns the parent directory path for the input file path
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>The parent directory path</returns>
        internal static string DirectoryGetPath(string FilePath)
        {
            return FileUtilities.DirectoryGetPath(FilePath);
        }

        /// <summary>
        /// Returns the directory size in bytes, or -1 on failure. Adds 1024 to size for drive block overhead.
        /// </summary>
        /// <param name="DirectoryPath">The input directory path</param>
        /// <returns>The size of the directory</returns>
        internal static long DirectoryGetSize(string DirectoryPath)
        {
            // A −1 failure is passed through unchanged. Otherwise 1024 bytes are added for block
            // overhead.
            if (FileUtilities.DirectoryGetSize(DirectoryPath) == -1)
            {
                return -1;
            }
            else
            {
                return FileUtilities.DirectoryGetSize(DirectoryPath) + 1024;
            }
        }

        /// <summary>
        /// Test if a drive has the available free space for a key size
        /// </summary>
        /// <param name="DrivePath">The drive path</param>
        /// <param name="KeySize">Sum of capacity size of all vernam keys</param>
        /// <returns>True if there is enough space</returns>
        internal static bool DriveHasSpace(string DrivePath, long KeySize)
        {
            long DriveSpace = FileUtilities.DriveGetFreeSpace(FileUtilities.DriveGetPath(DrivePath));
            // KeySize is in megabytes, so it is converted to bytes before comparing with the
            // drive's free space.
            long ByteStore = ConvertToBytes(KeySize);

            if (DriveSpace > 0 && ByteStore > -1 && DriveSpace > ByteStore)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Test if a drive has the available free space for a message
        /// </summary>
        /// <param name="DrivePath">The drive path</param>
        /// <param name="FilePath">The input file path</param>
        /// <returns>True if there is enough space</returns>
        internal static bool DriveHasSpace(string DrivePath, string FilePath)
        {
            long DriveSpace = FileUtilities.DriveGetFreeSpace(FileUtilities.DriveGetPath(DrivePath));
            long SourceLength = FileUtilities.FileGetSize(FilePath);

            // Add block size cluster length to file length.
            if (DriveSpace > 0 && SourceLength > 0 && DriveSpace > SourceLength + 1024)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tests if an input file has deletion permission
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>True if the file is deletable</returns>
        internal static bool FileCanDelete(string FilePath)
        {
            return FileUtilities.FileHasPermission(FilePath, FileSystemRights.Delete);
        }

        /// <summary>
        /// Tests if an input file has read permission
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>True if the file is readable</returns>
        internal static bool FileCanRead(string FilePath)
        {
            return FileUtilities.FileHasPermission(FilePath, FileSystemRights.Read);
        }

        /// <summary>
        /// Tests if an input file has write permission
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>True if the file is writable</returns>
        internal static bool FileCanWrite(string FilePath)
        {
            return FileUtilities.FileHasPermission(FilePath, FileSystemRights.Write);
        }

        /// <summary>
        /// Tests if an input file exists
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>True if the file exists</returns>
        internal static bool FileExists(string FilePath)
        {
            // Null and empty paths count as not existing, without reaching File.Exists.
            return !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath);
        }

        /// <summary>
        /// Returns the unique file name for the input file path
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>The unique file name</returns>
        internal static string FileGetName(string FilePath)
        {
            return FileUtilities.FileGetName(FilePath);
        }

        /// <summary>
        /// Returns the file length in bytes, or -1 on failure
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>The size of the file</returns>
        internal static long FileGetSize(string FilePath)
        {
            // Null or empty paths return −1, the same as a failure.
            if (!string.IsNullOrEmpty(FilePath))
            {
                return FileUtilities.FileGetSize(FilePath);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns a unique file path for the full input file path
        /// </summary>
        /// <param name="FullPath">The full input file path</param>
        /// <returns>The unique file path</returns>
        internal static string FileGetUniqueName(string FullPath)
        {
            return FileUtilities.FileGetUniqueName(FullPath);
        }

        /// <summary>
        /// Combines two strings into one path
        /// </summary>
        /// <param name="DirectoryPath">The input parent directory path</param>
        /// <param name="FileName">The input file name</param>
        /// <returns>The joined directory and file name path</returns>
        internal static string FileJoinPaths(string DirectoryPath, string FileName)
        {
            return FileUtilities.FileJoinPaths(DirectoryPath, FileName);
        }

        /// <summary>
        /// Test if the input file has read-only attibutes
        /// </summary>
        /// <param name="FilePath">The input file path</param>
        /// <returns>True if the file is read-only</returns>
        internal static bool FileReadOnly(string FilePath)
        {
            return FileUtilities.FileIsReadOnly(FilePath);
        }

        /// <summary>
        /// Convert Megabytes to bytes
        /// </summary>
        /// <param name="MegaBytes">The input size in MB</param>
        /// <returns>Size in bytes</returns>
        internal static long ConvertToBytes(long MegaBytes)
        {
            return (long)Libraries.CryptoEngine.Utilities.StorageConverter.Convert(Libraries.CryptoEngine.Utilities.Differential.MB,
                MegaBytes, Libraries.CryptoEngine.Utilities.StorageBase.B);
        }

        // Local Methods
        /// <summary>
        /// Allows current-step events to finalize before next job step.
        /// </summary>
        private static void DoEvents()
        {
            // Pushes a nested dispatcher frame. The Render-priority callback below ends it, so
            // work queued ahead of it, such as the progress updates, runs before the caller
            // continues.
            DispatcherFrame frame = new DispatcherFrame(true);

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new SendOrPostCallback(delegate (Object arg)
            {
                var f = arg as DispatcherFrame;
                f.Continue = false;
            }), frame);

            // This blocks until the queued callback sets Continue to false.
            Dispatcher.PushFrame(frame);
        }
        private static string EstimateCompletionTime()
        {
            // Once the operation is complete there is no time left to estimate, so a fixed zero is
            // returned.
            if (Progress.ProgressValue >= Progress.ProgressMaximum)
            {
                return "00:00";
            }

            TimeSpan Elapsed = DateTime.Now.Subtract(StartTime);

            // Remaining time is elapsed × (max − (value + 1)) / (value + 1). For example, with 10
            // s elapsed, value 24 and max 100, that is 10 × 75 / 25 = 30 s, shown as "00:30". The
            // +1 prevents division by zero at the first tick. The "mm:ss" format drops any whole
            // hours.
            return TimeSpan.FromTicks(Elapsed.Ticks * (Progress.ProgressMaximum - (Progress.ProgressValue + 1)) / (Progress.ProgressValue + 1)).ToString(@"mm\:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copy a local key to the user file system.
        /// </summary>
        /// <param name="LocalPath">The local directory path</param>
        /// <param name="ExportPath">The export file path</param>
        /// <returns>True on success</returns>
        private static bool ExportKey(string LocalPath, string ExportPath)
        {
            if (FileUtilities.FileExists(LocalPath) && FileUtilities.DirectoryCanCreate(FileUtilities.DirectoryGetPath(ExportPath)))
            {
                if (FileUtilities.FileCopy(LocalPath, ExportPath))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Roll back export and local data stores in upon create export failure
        /// </summary>
        /// <param name="KeyId">KeyData GUID id for key to rollback</param>
        /// <param name="LocalPath">The local directory path</param>
        /// <param name="ExportPath">The export file path</param>
        private static void ExportRollBack(Guid KeyId, string LocalPath, string ExportPath)
        {
            // The registry entry is removed before the files, and only if it exists.
            if (KeyManager.Exists(KeyId))
            {
                KeyManager.Remove(KeyId);
            }

            // Both paths are deleted unconditionally. The result is ignored, so a missing file
            // does not stop the rollback.
            Delete(LocalPath, false);
            Delete(ExportPath, false);
        }

        /// <summary>
        /// Returns the unique file path and name of the input directory key name
        /// </summary>
        /// <param name="ExportPath">The storage directory path</param>
        /// <param name="Key">The KeyData values</param>
        /// <returns>The unique file path</returns>
        private static string GetKeyExportPath(string ExportPath, KeyData Key)
        {
            // C:/vkeys/filename.vkey
            string ExportKey = FileUtilities.FileJoinPaths(ExportPath, Key.KeyName + ".vkey");

            // The file already exists
            if (FileUtilities.FileExists(ExportKey))
            {
                ExportKey = FileUtilities.FileGetUniqueName(ExportKey);
            }

            return ExportKey;
        }

        /// <summary>
        /// Roll back import storage data upon create key import failure
        /// </summary>       
        /// <param name="Key">KeyData for import rollback</param>
        /// <param name="LocalPath">The local directory path</param>
        private static void ImportRollBack(KeyData Key, string LocalPath)
        {
            // Rollback is by key name. Import registers the key under its file name.
            if (KeyManager.Exists(Key.KeyName))
            {
                KeyManager.Remove(Key.KeyName);
            }

            Delete(LocalPath, false);
        }

        /// <summary>
        /// Save the new key position to local context stores
        /// </summary>
        /// <param name="Key">KeyData object to update</param>
        /// <param name="Position">The new key position</param>
        private static void SetKeyPosition(KeyData Key, ulong Position)
        {
            // The new position is written to storage, then the manager is reset.
            Key.KeyPosition = Position;
            KeyManager.Update(Key);
            KeyManager.Reset();
        }

        /// <summary>
        /// Rollback transformed output file upon failure
        /// </summary>
        /// <param name="FilePath">The file path to rollback</param>
        private static void TransformRollback(string FilePath)
        {
            // Only an existing output file is erased.
            if (FileExists(FilePath))
            {
                SecurityManager.Erase(FilePath, false);
            }
        }

        /// <summary>
        /// Raises the import progress changed event
        /// </summary>
        /// <param name="count">The amount to increment the progress bar</param>
        /// <param name="size">The size of local progress block being completed</param>
        private static void OnImportProgress(long count, long size)
        {
            // Each update is queued separately. DoEvents then pumps the queue so the bar and the
            // time estimate update while the transfer runs.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressValue = count));
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressBlockCount = size.ToString(CultureInfo.InvariantCulture) + " " + LanguageManager.GetMessage(Messages.ProgressBlockCount)));
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressCompletionTime = LanguageManager.GetMessage(Messages.ProgressCompletion) + " " + EstimateCompletionTime()));
            DoEvents();
        }

        /// <summary>
        /// Raises the create key progress changed event
        /// </summary>
        /// <param name="count">The amount to increment the progress bar</param>
        /// <param name="size">The size of local progress block being completed</param>
        private static void OnKeyProgress(long count, long size)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressValue = count));
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressBlockCount = size.ToString(CultureInfo.InvariantCulture) + " " + LanguageManager.GetMessage(Messages.ProgressBlockCount)));
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressCompletionTime = LanguageManager.GetMessage(Messages.ProgressCompletion) + " " + EstimateCompletionTime()));
            DoEvents();
        }

        /// <summary>
        /// Raises the vernam encrypt progress changed event
        /// </summary>
        /// <param name="count">Size of block currently being completed</param>
        private static void OnVernamProgress(long count, long size)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressValue = count));
            // Unlike the key and import handlers, the block count shows count rather than size.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressBlockCount = count.ToString(CultureInfo.InvariantCulture) + " " + LanguageManager.GetMessage(Messages.ProgressBlockCount)));
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Progress.ProgressCompletionTime = LanguageManager.GetMessage(Messages.ProgressCompletion) + " " + EstimateCompletionTime()));
            DoEvents();
        }

        /// <summary>
        /// Crashes the software         
        /// </summary>
        private static void Crash()
        {
            int zero = 0;
            // Dividing by a zero variable throws DivideByZeroException at run time.
            var crash = 1 / zero; // Intentional crash area.
        }
    }
}
