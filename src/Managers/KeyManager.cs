/*
 * Keeps the key list in KeyStore and mirrors it in a store file at StorageManager.KeyStorePath,
 * where SaveProfile appends one serialized KeyData record per key and GetKeyCollectionFromStore
 * reads them back in order. Keys whose CreatorID equals StorageManager.CreatorID count as exports
 * and live as .vkey files in the export directory; all others are imports in the import directory.
 * Load fills KeyStore from the store, rebuilds the store from the .vkey files when it is
 * unreadable or missing, and drops keys whose file is gone. Because records are only appended,
 * removals persist through Reset rewriting the whole file from KeyStore.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using MimeTec.Libraries.CryptoEngine.Factory;
using MimeTec.Libraries.CryptoEngine.Utilities;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Utilities;

#endregion

namespace MimeTec.Applications.VPad.Managers
{
    internal static class KeyManager
    {
        #region Constructor

        static KeyManager()
        {
            // All three lists start empty, so lookups work before Load runs. Load and Rebuild
            // later replace KeyStore with a new instance rather than filling this one.
            Exports = new ObservableCollection<KeyData>();
            Imports = new ObservableCollection<KeyData>();
            KeyStore = new ObservableCollection<KeyData>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exports and Imports are derived from KeyStore by creator; GetExports and GetImports
        /// clear and refill these same instances.
        /// </summary>
        internal static ObservableCollection<KeyData> Exports { get; set; }
        internal static ObservableCollection<KeyData> Imports { get; set; }
        internal static ObservableCollection<KeyData> KeyStore { get; set; }

        private static string KeyStoragePath
        {
            get { return StorageManager.KeyStorePath; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Stamps LastAccess with the current time as dd/MM/yy HH:mm:ss, but only for a valid key
        /// whose id is already in KeyStore. This method does not write the store file.
        /// </summary>
        internal static void Accessed(KeyData Key)
        {
            if (!IsValid(Key))
                return;

            if (!Exists(Key.KeyId))
                return;

            Key.LastAccess = DateTime.Now.ToString("dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the key to KeyStore and one record to the store file, returning whether the
        /// write succeeded. There is no duplicate check, so adding a key that is already present
        /// stores it twice.
        /// </summary>
        internal static bool Add(KeyData Key)
        {
            if (!IsValid(Key))
                return false;

            KeyStore.Add(Key);
            return SaveProfile(Key);
        }

        /// <summary>
        /// Returns null for an empty name or a KeySize of zero. The new key gets the local
        /// CreatorID, which makes it an export, and an id from IDGenerator.GenerateId. It is
        /// returned even if SaveProfile fails.
        /// </summary>
        internal static KeyData Create(string KeyName, ulong KeySize)
        {
            if (String.IsNullOrEmpty(KeyName) || KeySize < 1)
                return null;

            var dateCreated = DateTime.Now.ToString("dd/MM/yy", CultureInfo.InvariantCulture);
            var fullDateCreated = DateTime.Now.ToString("dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture);
            var key = new KeyData(StorageManager.CreatorID, dateCreated, 0, IDGenerator.GenerateId(), KeyName, KeySize, fullDateCreated);
            KeyStore.Add(key);
            SaveProfile(key);

            return key;
        }

        /// <summary>
        /// Empties only the in-memory list. The store file is untouched, so a later Load brings the
        /// keys back.
        /// </summary>
        internal static void Clear()
        {
            if (KeyStore != null)
                KeyStore.Clear();
        }

        /// <summary>
        /// Guid.Empty always yields false, because GetKey skips the search for it.
        /// </summary>
        internal static bool Exists(Guid KeyId)
        {
            return KeyStore != null && GetKey(KeyId) != null;
        }

        public static bool Exists(string KeyName)
        {
            return KeyStore != null && GetKey(KeyName) != null;
        }

        /// <summary>
        /// Rebuilds Exports from KeyStore, keeping keys whose CreatorID matches the local one. When
        /// KeyStore is null, the previous contents are returned unchanged.
        /// </summary>
        internal static ObservableCollection<KeyData> GetExports()
        {
            if (KeyStore == null)
                return Exports;

            Exports.Clear();
            foreach (var keyData in KeyStore)
            {
                if (keyData.CreatorID.Equals(StorageManager.CreatorID))
                    Exports.Add(keyData);
            }
            return Exports;
        }

        /// <summary>
        /// Each call runs GetExports, so looking up an export key also rebuilds the Exports list.
        /// Returns the first match, or null, and always null for Guid.Empty.
        /// </summary>
        internal static KeyData GetExportKey(Guid KeyId)
        {
            if (!KeyId.Equals(Guid.Empty))
            {
                foreach (var keyData in GetExports())
                {
                    if (keyData.KeyId == KeyId)
                        return keyData;
                }
            }
            return null;
        }

        public static KeyData GetExportKey(string KeyName)
        {
            if (!string.IsNullOrEmpty(KeyName))
            {
                foreach (var keyData in GetExports())
                {
                    if (keyData.KeyName == KeyName)
                        return keyData;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the name plus .vkey inside the export directory; for example, "notes" gives
        /// notes.vkey. If that file already exists, the path from FileUtilities.FileGetUniqueName
        /// is used instead.
        /// </summary>
        internal static string GetExportPath(string KeyName)
        {
            var fullPath = Path.Combine(StorageManager.ExportDirectory, KeyName + ".vkey");
            if (File.Exists(fullPath))
                fullPath = FileUtilities.FileGetUniqueName(fullPath);

            return fullPath;
        }

        /// <summary>
        /// Reads the header of every file in the export directory through GetKeyFromFile and
        /// returns the first file whose KeyId matches. Returns an empty string if the listing is
        /// null or nothing matches. Each header read also runs GetExportKey, which rebuilds Exports
        /// once per file.
        /// </summary>
        internal static string GetExportPathFromId(Guid KeyId)
        {
            var files = FileUtilities.DirectoryGetFiles(StorageManager.ExportDirectory);
            if (files == null)
                return String.Empty;

            foreach (var file in files)
            {
                var key = GetKeyFromFile(file);
                if (key == null)
                    continue;

                if (KeyId.Equals(key.KeyId))
                    return file;
            }
            return String.Empty;
        }

        /// <summary>
        /// Counterpart of GetExports: keeps keys whose CreatorID differs from the local one.
        /// </summary>
        internal static ObservableCollection<KeyData> GetImports()
        {
            if (KeyStore == null)
                return Imports;

            Imports.Clear();
            foreach (var keyData in KeyStore)
            {
                if (!keyData.CreatorID.Equals(StorageManager.CreatorID))
                    Imports.Add(keyData);
            }
            return Imports;
        }

        internal static string GetImportPath(string KeyName)
        {
            var fullPath = Path.Combine(StorageManager.ImportDirectory, KeyName + ".vkey");
            if (File.Exists(fullPath))
                fullPath = FileUtilities.FileGetUniqueName(fullPath);

            return fullPath;
        }

        /// <summary>
        /// Same header scan as GetExportPathFromId, over the import directory.
        /// </summary>
        internal static string GetImportPathFromId(Guid KeyId)
        {
            var files = FileUtilities.DirectoryGetFiles(StorageManager.ImportDirectory);
            if (files == null)
                return String.Empty;

            foreach (var file in files)
            {
                var key = GetKeyFromFile(file);
                if (key == null)
                    continue;

                if (KeyId.Equals(key.KeyId))
                    return file;
            }
            return String.Empty;
        }

        /// <summary>
        /// Linear search returning the first key with this id. Guid.Empty returns null without
        /// searching.
        /// </summary>
        internal static KeyData GetKey(Guid KeyId)
        {
            if (!KeyId.Equals(Guid.Empty))
            {
                foreach (var storedKey in KeyStore)
                {
                    if (storedKey.KeyId == KeyId)
                        return storedKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Names match exactly and case-sensitively; if two keys share a name, the first one in
        /// KeyStore wins.
        /// </summary>
        public static KeyData GetKey(string KeyName)
        {
            if (!string.IsNullOrEmpty(KeyName))
            {
                foreach (var storedKey in KeyStore)
                {
                    if (storedKey.KeyName == KeyName)
                        return storedKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a KeyData from a .vkey file header. Size, position and id come from KeyHeader,
        /// the name comes from the file name, and both dates come from the current time, not from
        /// the file. Returns null when the file is missing or its header size is 0.
        /// </summary>
        internal static KeyData GetKeyFromFile(string FilePath)
        {
            KeyData keyData = null;
            if (File.Exists(FilePath))
            {
                var keySize = KeyHeader.GetSize(FilePath);
                if (keySize == 0)
                    return null;

                var keyPosition = KeyHeader.GetPosition(FilePath);

                var dateCreated = DateTime.Now.ToString("dd/MM/yy", CultureInfo.InvariantCulture);
                var fullDateCreated = DateTime.Now.ToString("dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture);
                var keyId = KeyHeader.GetKeyId(FilePath);

                var keyName = Path.GetFileNameWithoutExtension(FilePath);

                // A file counts as an export if its id matches a known export key or its path
                // contains the export directory. An import instead gets its own KeyId as its
                // CreatorID. For example, notes.vkey in the import directory with an unknown id
                // yields CreatorID equal to KeyId, so IsExport reports false.
                if (GetExportKey(keyId) != null || FilePath.Contains(StorageManager.ExportDirectory))
                    keyData = new KeyData(StorageManager.CreatorID, dateCreated, keyPosition, keyId, keyName, keySize, fullDateCreated);
                else
                    keyData = new KeyData(keyId, dateCreated, keyPosition, keyId, keyName, keySize, fullDateCreated);
            }
            return keyData;
        }

        /// <summary>
        /// Reads the creator id from a message header and returns the stored key whose KeyId equals
        /// it, or null.
        /// </summary>
        internal static KeyData GetKeyFromMessage(string FilePath)
        {
            var creatorId = MessageHeader.GetCreatorId(FilePath);
            if (!creatorId.Equals(Guid.Empty))
            {
                foreach (var storedKey in KeyStore)
                {
                    if (storedKey.KeyId == creatorId)
                        return storedKey;
                }
            }
            return null;
        }

        /// <summary>
        /// The directory follows the key's creator (export for local keys, otherwise import), and
        /// the file name is KeyName plus .vkey.
        /// </summary>
        internal static string GetKeyPath(KeyData Key)
        {
            return IsExport(Key) ? Path.Combine(StorageManager.ExportDirectory, Key.KeyName + ".vkey") : Path.Combine(StorageManager.ImportDirectory, Key.KeyName + ".vkey");
        }

        internal static bool IsExport(Guid CreatorId)
        {
            return (CreatorId.Equals(StorageManager.CreatorID));
        }

        internal static bool IsExport(KeyData Key)
        {
            return (Key.CreatorID.Equals(StorageManager.CreatorID));
        }

        /// <summary>
        /// Goes through GetKeyFromFile, so any file whose path contains the export directory counts
        /// as an export. A missing file or a zero header size gives false.
        /// </summary>
        internal static bool IsExport(string FilePath)
        {
            var key = GetKeyFromFile(FilePath);
            return key != null && IsExport(key);
        }

        internal static bool IsValid(KeyData Key)
        {
            // The KeyId clause passes for any Guid, since Guid.ToString never returns an empty
            // string. Validity therefore rests on a non-null key, a non-empty name and a KeySize
            // above zero.
            return (Key != null && (!String.IsNullOrEmpty(Key.KeyId.ToString()) && (!String.IsNullOrEmpty(Key.KeyName) && Key.KeySize > 0)));
        }

        internal static bool Load()
        {
            // Nothing to load: there is no store file and no files in either key directory.
            if (!File.Exists(KeyStoragePath) && FileUtilities.DirectoryGetFileCount(StorageManager.ImportDirectory) == 0 && FileUtilities.DirectoryGetFileCount(StorageManager.ExportDirectory) == 0)
                return false;

            // A missing or unreadable store yields null. The file is then deleted and Rebuild
            // recreates it from the .vkey files. File.Delete does not throw when the file is
            // already absent, which is the case when only key files exist.
            KeyStore = GetKeyCollectionFromStore();
            if (KeyStore == null)
            {
                File.Delete(KeyStoragePath);
                KeyStore = new ObservableCollection<KeyData>();
                Rebuild();
            }

            // If rebuilding produced no store file, KeyStore starts empty, the problem is logged
            // and failure is reported.
            if (!File.Exists(KeyStoragePath))
            {
                KeyStore = new ObservableCollection<KeyData>();
                Logger.Message(new ProfilesNotLoadedException("The Key is corrupt and could not be retrieved."), "The Exported Keys are corrupt and could not be loaded.");
                return false;
            }

            if (KeyStore == null)
            {
                KeyStore = new ObservableCollection<KeyData>();
            }
            else
            {
                // Drops keys whose .vkey file no longer exists.
                Verify();
            }

            return true;
        }

        /// <summary>
        /// Only acts when the store file is missing. KeyRecovery appends records to the store file
        /// and reads the whole file back, so the export pass returns the import keys as well.
        /// Returns whether a store file now exists; Load ignores this result and checks the file
        /// itself.
        /// </summary>
        private static bool Rebuild()
        {
            if (!File.Exists(KeyStoragePath))
            {
                var recoveredKeys = new ObservableCollection<KeyData>();
                if (FileUtilities.DirectoryGetFileCount(StorageManager.ImportDirectory) > 0)
                {
                    recoveredKeys = KeyRecovery(StorageManager.ImportDirectory);
                    if (recoveredKeys != null)
                    {
                        // the whole store is read back, so it replaces the list
                        KeyStore = recoveredKeys;
                    }
                }

                if (FileUtilities.DirectoryGetFileCount(StorageManager.ExportDirectory) > 0)
                {
                    recoveredKeys = KeyRecovery(StorageManager.ExportDirectory);
                    if (recoveredKeys != null)
                    {
                        // the whole store is read back, so it replaces the list
                        KeyStore = recoveredKeys;
                    }
                }
            }
            return File.Exists(KeyStoragePath);
        }

        /// <summary>
        /// Returns false and leaves KeyStore unchanged when the key is unknown or its .vkey file is
        /// missing. Otherwise it deletes the file through CryptoManager.Delete and, on success,
        /// removes the key and rewrites the store through Reset. It returns true once the file
        /// deletion succeeds.
        /// </summary>
        internal static bool Remove(Guid KeyId)
        {
            var key = GetKey(KeyId);
            var keyPath = key != null ? GetKeyPath(key) : String.Empty;
            if (!File.Exists(keyPath))
                return false;

            if (key != null)
            {
                if (CryptoManager.Delete(keyPath, false))
                {
                    if (KeyStore.Remove(key))
                        Reset();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as Remove(Guid), but looked up by name, so it acts on the first key with that name.
        /// </summary>
        internal static bool Remove(string KeyName)
        {
            var key = GetKey(KeyName);
            var keyPath = key != null ? GetKeyPath(key) : String.Empty;
            if (!File.Exists(keyPath))
                return false;

            if (key != null)
            {
                if (CryptoManager.Delete(keyPath, false))
                {
                    if (KeyStore.Remove(key))
                        Reset();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Touches no .vkey file: it only removes the key from KeyStore and rewrites the store.
        /// Returns true for any non-null key, even one not in KeyStore.
        /// </summary>
        internal static bool Remove(KeyData Key)
        {
            if (Key != null)
            {
                if (KeyStore.Remove(Key))
                    Reset();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Store records are only ever appended, so this deletes the file and appends every key in
        /// KeyStore again. SaveProfile skips invalid keys, so they drop out of the file.
        /// </summary>
        internal static void Reset()
        {
            if (File.Exists(KeyStoragePath))
                File.Delete(KeyStoragePath);

            foreach (var key in KeyStore)
                SaveProfile(key);
        }

        /// <summary>
        /// Replaces the first KeyStore entry with the same KeyId, in memory only; if none matches,
        /// nothing is replaced. Exports and Imports are then rebuilt so they hold the new instance.
        /// </summary>
        internal static void Update(KeyData Key)
        {
            for (var index = 0; index < KeyStore.Count; index++)
            {
                if (KeyStore[index].KeyId.Equals(Key.KeyId))
                {
                    KeyStore[index] = Key;
                    break;
                }
            }

            // refresh the import and export lists
            GetExports();
            GetImports();
        }

        #endregion

        #region Private

        /// <summary>
        /// Reads back-to-back KeyData records until the stream position reaches its length. Any
        /// null record or exception is logged and discards the whole list, returning null, which
        /// Load treats as an unreadable store. A missing file also returns null.
        /// </summary>
        private static ObservableCollection<KeyData> GetKeyCollectionFromStore()
        {
            if (File.Exists(KeyStoragePath))
            {
                try
                {
                    var dataList = new ObservableCollection<KeyData>();
                    using (var fileStream = new FileStream(KeyStoragePath, FileMode.Open))
                    {
                        // The loop body runs before the length test, so a zero-length file still
                        // attempts one read.
                        do
                        {
                            var data = Serializer.DeSerializeObject<KeyData>(fileStream);
                            if (data == null)
                                throw new ProfilesNotLoadedException("The Key is corrupt and could not be retrieved.");
                            dataList.Add(data);
                        } while (fileStream.Position < fileStream.Length);
                    }
                    return dataList;
                }
                catch (Exception Ex)
                {
                    Logger.Message(Ex, "The Exported Keys are corrupt and could not be loaded.");
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends a store record for every readable key file in the directory, then returns the
        /// whole store as read back, or null on any failure. A null directory listing throws before
        /// the try block, so that exception reaches Load through Rebuild.
        /// </summary>
        private static ObservableCollection<KeyData> KeyRecovery(string DirectoryPath)
        {
            var files = FileUtilities.DirectoryGetFiles(DirectoryPath);
            if (files == null)
                throw new ProfilesNotLoadedException("The Key is corrupt and could not be retrieved.");

            var keyData = new ObservableCollection<KeyData>();
            try
            {
                foreach (var file in files)
                {
                    var key = GetKeyFromFile(file);
                    if (key != null)
                        SaveProfile(key);
                }

                if (File.Exists(KeyStoragePath))
                {
                    keyData = GetKeyCollectionFromStore();
                    if (keyData != null)
                        return (keyData);
                }
            }
            catch (Exception Ex)
            {
                Logger.Message(Ex, "The Key is corrupt and could not be retrieved.");
            }
            return null;
        }

        /// <summary>
        /// Appends one serialized record to the store file, and FileMode.Append creates the file if
        /// it is absent. Records have no separator, so GetKeyCollectionFromStore depends on each
        /// deserialization consuming exactly one record. FileShare.None makes other opens of the
        /// file fail during the write. Returns false for an invalid key or a logged exception.
        /// </summary>
        private static bool SaveProfile(KeyData Key)
        {
            if (IsValid(Key))
            {
                try
                {
                    using (var serialized = Serializer.SerializeObject(Key))
                    {
                        serialized.Position = 0;
                        using (var writer = new BinaryWriter(File.Open(KeyStoragePath, FileMode.Append, FileAccess.Write, FileShare.None)))
                            writer.Write(serialized.ToArray());
                    }
                    return true;
                }
                catch (Exception Ex)
                {
                    Logger.Message(Ex, "The Key is corrupt and could not be retrieved.");
                }
            }
            return false;
        }

        private static void Verify()
        {
            if (KeyStore == null)
                return;

            if (KeyStore.Count < 1)
                return;

            // Iterates a copy, because removing from KeyStore while enumerating it would throw.
            // Removed keys stay in the store file until the next Reset.
            var keyCopies = new ObservableCollection<KeyData>(KeyStore);
            foreach (var key in keyCopies)
            {
                if (!File.Exists(GetKeyPath(key)))
                    KeyStore.Remove(key);
            }
            return;
        }

        #endregion
    }
}
