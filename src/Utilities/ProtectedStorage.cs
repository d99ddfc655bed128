namespace MimeTec.Applications.VPad.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// A simple serializable storage class for keeping objects in a file.<br />
    /// Each object is stored under a unique string key.<br />
    /// when storing objects:<br />
    ///   + objects are added to a shared key-value collection.<br />
    ///   + the collection is serialized to the storage file.<br />
    /// When reading objects:<br />
    ///   + the collection is deserialized from the storage file.<br />
    ///   + objects are looked up by key and cast back to their type.<br />
    /// </summary>
    internal class ProtectedStorage
    {
        /// <summary>
        /// A simple to use storage class referencing a file path at intantiation.
        /// </summary>
        /// <param name="FilePath">The full path to the storage file.</param>
        internal ProtectedStorage(String FilePath)
        {
            // The dictionary is static, so every instance reads and writes one shared collection,
            // whatever path it was given.
            StoragePath = FilePath;
            // An existing file marks the storage as locked, which makes UnLock read it and stops
            // Lock from overwriting it before it has been read.
            _StorageLocked = File.Exists(FilePath); // append existing file
            // A new empty collection is made only when nothing was loaded and no earlier instance
            // created one. An already shared collection is kept.
            if (!UnLock() && _StorageData == null) _StorageData = new Dictionary<String, Object>();
        }

        /// <summary>
        /// The number of stored key-value pairs.
        /// </summary>
        internal int Count
        {
            get
            {
                // Reports zero when no collection exists yet.
                return (_StorageData != null) ? _StorageData.Count : 0;
            }
        }

        /// <summary>
        /// The path to the storage file.
        /// </summary>
        internal String StoragePath { get; private set; }

        // local
        private bool _StorageLocked;

        // shared
        private static Dictionary<String, Object> _StorageData;

        /// <summary>
        /// Add a string-object key-value-pair to the storage array.<br />
        /// If the object exists, record will be updated.
        /// </summary>
        /// <typeparam name="T">The type of the object to store.</typeparam>
        /// <param name="Key">The key value of the object to be saved.</param>
        /// <param name="Value">The object the will be saved.</param>
        internal void Add<T>(String Key, T Value)
        {
            // error check
            if (string.IsNullOrEmpty(Key)) return;
            // Null values are never stored, so Get returning default means the key is missing or
            // was never stored.
            if (Value == null) return;
            // Removing first makes a duplicate key replace the old entry instead of throwing.
            if (_StorageData.ContainsKey(Key)) _StorageData.Remove(Key); // out-with-the-old..

            _StorageData.Add(Key, Value); // store the new..
        }

        /// <summary>
        /// Get an object key-value-pair from storage array.
        /// </summary>
        /// <typeparam name="T">The type of the object to retrieve.</typeparam>
        /// <param name="Key">The key value of the object to be loaded.</param>
        /// <returns>The stored object.</returns>
        internal T Get<T>(String Key)
        {
            // error check
            if (!_StorageData.ContainsKey(Key)) return default(T);
            // A missing key returns default(T). A stored value of another type makes the cast
            // below throw InvalidCastException.
            if (_StorageData[Key] == null) return default(T);

            object Result = null;
            if (_StorageData.ContainsKey(Key)) Result = _StorageData[Key];
            if (Result == null) return default(T);

            return (T)Result;
        }

        /// <summary>
        /// Save the content to the storage file.
        /// </summary>
        /// <returns>Returns true if the procedure succeeded.</returns>
        internal bool Lock()
        {
            // error check
            if (_StorageLocked) return false;
            else if (_StorageData.Count < 1) return false;

            // The checks above never overwrite a file that has not been read, and never write an
            // empty collection.
            try
            {
                if (File.Exists(StoragePath)) File.Delete(StoragePath);
                using (FileStream fs = new FileStream(StoragePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    BinaryFormatter formatter = new BinaryFormatter();

                    // Serialize the objects into the file.
                    formatter.Serialize(fs, _StorageData);
                    fs.Flush();
                }

                // The storage counts as locked only if the file now exists. Further Lock calls
                // then return false until UnLock runs.
                _StorageLocked = File.Exists(StoragePath);
                return _StorageLocked;
            }
            catch
            {
                // Removes a partly written file, so a later load cannot read truncated data.
                if (File.Exists(StoragePath)) File.Delete(StoragePath); // cleanup fail
                return false;
            }
        }

        /// <summary>
        /// Update an existing object's value.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="Key">The key value of the object to be saved.</param>
        /// <param name="Value">The object the will be saved.</param>
        internal void Set<T>(String Key, T Value)
        {
            // error check
            if (!_StorageData.ContainsKey(Key)) return;
            if (string.IsNullOrEmpty(Key)) return;
            if (Value == null) return;

            // remove and replace
            if (_StorageData.ContainsKey(Key))
            {
                _StorageData.Remove(Key);
                _StorageData.Add(Key, Value);
            }
        }

        /// <summary>
        /// Loads the content from the storage file.<br />
        /// If the file cannot be read, it is deleted and this function fails.
        /// </summary>
        /// <returns>Returns true if the procedure succeeded.</returns>
        internal bool UnLock()
        {
            // error check
            if (!_StorageLocked) return false; // nothing to read
            // The file may have been removed since the constructor checked for it.
            if (!File.Exists(StoragePath)) return false; // cant find file

            try
            {
                using (FileStream fs = File.Open(StoragePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // A zero-length file leaves the current shared collection unchanged.
                    if (fs.Length > 0)
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        _StorageData = (Dictionary<String, Object>)formatter.Deserialize(fs);
                    }
                }

                // The file has been read, so Lock may write it again even when it held nothing.
                _StorageLocked = false;
                // An empty or missing collection counts as failure, even though the file was read
                // and Lock may write again.
                if (_StorageData == null) return false;
                if (_StorageData.Count == 0) return false;

                return true;
            }
            catch
            {
                // An unreadable file is deleted, so everything stored in it is lost.
                if (File.Exists(StoragePath)) File.Delete(StoragePath); // cleanup failure
                return false;
            }
        }
    }
}
