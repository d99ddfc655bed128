/*
 * Tests the storage, protected storage, key, security, logging, licensing and exception managers
 * and the serializer against real files. Before each test, classes derived from StorageTest point
 * XDG_CONFIG_HOME at a fresh temp folder, initialize and load storage, aim the logger at its log
 * path and clear the key store. After the test they stop the logger and delete the folder. Because
 * they share the Storage collection, those tests run one at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MimeTec.Applications.VPad;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Applications.VPad.State;
using MimeTec.Applications.VPad.Utilities;
using MimeTec.Libraries.CryptoEngine;
using MimeTec.Libraries.CryptoEngine.Factory;
using Xunit;

namespace VPad.Tests
{
    /// <summary>
    /// Turning off parallelization keeps these tests from running alongside other collections, so
    /// one test's environment variable and stores can't change while another test is running.
    /// </summary>
    [CollectionDefinition("Storage", DisableParallelization = true)]
    public class StorageCollection { }

    /// <summary>
    /// The managers are static and share files: each test starts from an empty storage folder,
    /// which ApplicationData names through XDG_CONFIG_HOME under Mono.
    /// </summary>
    [Collection("Storage")]
    public abstract class StorageTest : IDisposable
    {
        private readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        protected StorageTest()
        {
            // The variable must be set before Initialize, so that the storage folder is created
            // under Root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
            Assert.True(StorageManager.Initialize());
            StorageManager.Load();
            Logger.LogPath = StorageManager.LogFilePath;
            // A fresh collection drops any keys an earlier test left in the static store.
            KeyManager.KeyStore = new ObservableCollection<KeyData>();
        }

        public void Dispose()
        {
            // The logger is stopped before the folder that holds its log file is deleted.
            Logger.Stop();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Writes a key file of 4096 pad bytes for the record, where KeyManager looks for it.
        /// </summary>
        protected static string WriteKeyFile(KeyData Key)
        {
            string path = KeyManager.GetKeyPath(Key);
            Assert.True(new KeyFactory(4096 + KeyHeader.GetHeaderSize).Create(Ciphers.Rijndael, Key.KeyId, path));
            return path;
        }

        protected static KeyData Record(string Name, Guid Creator, ulong Size, ulong Position, DateTime LastAccess)
        {
            // Each record gets a new key id. LastAccess is stored as text in
            // Globals.FORMAT_DATETIME under the invariant culture, so the text does not depend on
            // the machine's culture.
            return new KeyData(Creator, "01/01/26", Position, Guid.NewGuid(), Name, Size, LastAccess.ToString(Globals.FORMAT_DATETIME, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class StorageManagerTests : StorageTest
    {
        [Fact]
        public void SettingsCreatorKeyMaterialAndLoginHashSurviveSaveAndLoad()
        {
            // Values read before Save must come back after Initialize and Load, and the changes
            // made in memory after Save must be replaced by the saved ones.
            Guid creator = StorageManager.CreatorID;
            byte[] key = StorageManager.StorageKey, iv = StorageManager.StorageIV;
            StorageManager.LogMaximumValidTime = 7;
            StorageManager.KeyMinimumCondition = KeyMinimumConditions.Size;
            StorageManager.LoginHash = SecurityManager.GenerateKeyHash("correct horse");
            Assert.True(StorageManager.Save());

            StorageManager.LogMaximumValidTime = 1;
            StorageManager.LoginHash = string.Empty;
            Assert.True(StorageManager.Initialize());
            StorageManager.Load();

            Assert.NotEqual(Guid.Empty, creator);
            Assert.Equal(creator, StorageManager.CreatorID);
            Assert.Equal(7, StorageManager.LogMaximumValidTime);
            Assert.Equal(KeyMinimumConditions.Size, StorageManager.KeyMinimumCondition);
            Assert.Equal(key, StorageManager.StorageKey);
            Assert.Equal(iv, StorageManager.StorageIV);
            // The login hash survived too, since the password still checks out.
            Assert.True(SecurityManager.PasswordValid("correct horse"));
        }

        [Fact]
        public void HashedPasswordVerifiesAndAnotherDoesNot()
        {
            StorageManager.LoginHash = SecurityManager.GenerateKeyHash("secret words");

            Assert.True(SecurityManager.PasswordValid("secret words"));
            // A one-letter difference fails, and comparing an empty string with null gives false
            // rather than a match.
            Assert.False(SecurityManager.PasswordValid("secret word"));
            Assert.False(SecurityManager.ComparePasswords(string.Empty, null));
        }
    }

    public class ProtectedStorageTests : StorageTest
    {
        [Fact]
        public void LockWritesOnceAndUnLockReadsTheFile()
        {
            string first = Path.Combine(StorageManager.StorageDirectory, "first.prp");
            string second = Path.Combine(StorageManager.StorageDirectory, "second.prp");

            ProtectedStorage store = new ProtectedStorage(first);
            store.Add("value", 1);
            // A store locks only once, and a second Lock on the same instance returns false.
            Assert.True(store.Lock());
            Assert.False(store.Lock());

            ProtectedStorage other = new ProtectedStorage(second);
            other.Add("value", 2);
            Assert.True(other.Lock());

            // Reopening the first path still reads 1, so locking the other store at its own path
            // left this file untouched.
            Assert.Equal(1, new ProtectedStorage(first).Get<int>("value"));
        }

        [Fact]
        public void UnreadableFileIsDeletedAndCannotBeLocked()
        {
            string path = Path.Combine(StorageManager.StorageDirectory, "bad.prp");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });

            // Building a store on five unreadable bytes deletes the file, and that store can't be
            // locked afterwards.
            ProtectedStorage store = new ProtectedStorage(path);
            store.Add("value", 3);

            Assert.False(File.Exists(path));
            Assert.False(store.Lock());
        }
    }

    public class SerializerTests
    {
        [Fact]
        public void SavingReplacesTheFileAndAStreamIsReadFromItsStart()
        {
            string file = Path.GetTempFileName();
            Assert.True(Serializer.SerializeObject(file, "old"));
            // The second save replaces the first rather than appending to it, so only "new" comes
            // back.
            Assert.True(Serializer.SerializeObject(file, "new"));
            Assert.Equal("new", Serializer.DeSerializeObject<string>(file));
            File.Delete(file);

            // The stream is passed on without being rewound, and reading it still returns 42 from
            // its start.
            using (MemoryStream stream = Serializer.SerializeObject(42))
                Assert.Equal(42, Serializer.DeSerializeObject<int>(stream));
        }
    }

    public class KeyManagerTests : StorageTest
    {
        [Fact]
        public void KeysComeBackAfterReloadSplitByCreatorAndRecordsWithoutFilesAreDropped()
        {
            // alpha has a file, beta is an imported record with a file under another creator id,
            // and gamma has a record but no file.
            WriteKeyFile(KeyManager.Create("alpha", 4096));
            KeyData import = Record("beta", Guid.NewGuid(), 4096, 283, DateTime.Now);
            Assert.True(KeyManager.Add(import));
            WriteKeyFile(import);
            KeyManager.Create("gamma", 4096);

            // Emptying the store in memory makes Load read everything back from disk.
            KeyManager.KeyStore = new ObservableCollection<KeyData>();
            Assert.True(KeyManager.Load());

            // gamma is gone because no key file backs it. alpha, made by Create, is the only
            // export, and beta is the only import.
            Assert.Equal(new[] { "alpha", "beta" }, KeyManager.KeyStore.Select(k => k.KeyName).OrderBy(n => n));
            Assert.Equal("alpha", Assert.Single(KeyManager.GetExports()).KeyName);
            Assert.Equal(import.KeyId, Assert.Single(KeyManager.GetImports()).KeyId);
        }

        [Fact]
        public void UnreadableStoreIsRebuiltFromTheKeyFiles()
        {
            WriteKeyFile(Record("alpha", StorageManager.CreatorID, 4096, 283, DateTime.Now));
            WriteKeyFile(Record("beta", Guid.NewGuid(), 4096, 283, DateTime.Now));
            // Overwriting the store with bytes that don't deserialize makes Load rebuild it from
            // the two key files.
            File.WriteAllBytes(StorageManager.KeyStorePath, new byte[] { 0, 1, 0, 0, 0, 255, 255, 255, 255, 1, 0 });

            Assert.True(KeyManager.Load());

            Assert.Equal("alpha", Assert.Single(KeyManager.GetExports()).KeyName);
            Assert.Equal("beta", Assert.Single(KeyManager.GetImports()).KeyName);
            // After the rebuild the store file holds serialized data again.
            Assert.True(Serializer.IsSerialized(StorageManager.KeyStorePath));
        }
    }

    public class SecurityManagerTests : StorageTest
    {
        [Fact]
        public void EvaluateKeysRetiresKeysPastEachPolicyAndKeepsOneThatPasses()
        {
            StorageManager.KeyHasValidTime = true;
            StorageManager.KeyMaximumValidTime = 30;
            StorageManager.KeyMinimumCondition = KeyMinimumConditions.Percent;
            StorageManager.KeyMinimumPercent = 10;
            StorageManager.KeyMinimumSize = 500;
            Guid creator = StorageManager.CreatorID;
            // Under the Percent rule with a 10 percent floor, spent (position 950 of 1000) fails
            // and old (40 days, over the 30-day limit) fails. small (700 of 1000) and good (100 of
            // 1000) both pass.
            KeyData spent = Record("spent", creator, 1000, 950, DateTime.Now);
            KeyData old = Record("old", creator, 1000, 100, DateTime.Now.AddDays(-40));
            KeyData small = Record("small", creator, 1000, 700, DateTime.Now);
            KeyData good = Record("good", creator, 1000, 100, DateTime.Now);
            foreach (KeyData key in new[] { spent, old, small, good })
            {
                KeyManager.Add(key);
                WriteKeyFile(key);
            }

            SecurityManager.EvaluateKeys();
            Assert.Equal(new[] { "good", "small" }, KeyManager.KeyStore.Select(k => k.KeyName).OrderBy(n => n));
            // A retired key loses both its record and its file.
            Assert.False(File.Exists(KeyManager.GetKeyPath(spent)) || File.Exists(KeyManager.GetKeyPath(old)));

            StorageManager.KeyMinimumCondition = KeyMinimumConditions.Size;
            // Switching to Size with a 500-byte floor retires small as well, while good still
            // passes and keeps its file.
            SecurityManager.EvaluateKeys();
            Assert.Equal("good", Assert.Single(KeyManager.KeyStore).KeyName);
            Assert.False(File.Exists(KeyManager.GetKeyPath(small)));
            Assert.True(File.Exists(KeyManager.GetKeyPath(good)));
        }

        [Fact]
        public void TriggeredEraseRemovesExactlyTheFilesItsSettingsName()
        {
            KeyData export = KeyManager.Create("alpha", 4096);
            string exportPath = WriteKeyFile(export);
            KeyData import = Record("beta", Guid.NewGuid(), 4096, 283, DateTime.Now);
            KeyManager.Add(import);
            string importPath = WriteKeyFile(import);
            Assert.True(StorageManager.Save());
            // Creating the log file makes it possible to check whether it survives.
            Logger.Create(StorageManager.LogFilePath);

            StorageManager.EraseKeys = false;
            StorageManager.EraseSettings = true;
            StorageManager.EraseLogs = false;
            // With only EraseSettings set, just the property store goes; the key files, the key
            // store and the log remain.
            SecurityManager.TriggeredErase();
            Assert.False(File.Exists(StorageManager.PropertyStorePath));
            Assert.True(File.Exists(exportPath) && File.Exists(importPath) && File.Exists(StorageManager.KeyStorePath) && File.Exists(StorageManager.LogFilePath));

            StorageManager.EraseKeys = true;
            StorageManager.EraseSettings = false;
            StorageManager.EraseLogs = true;
            // Saving writes the property store again, so finding it after the second erase shows
            // that EraseSettings off spared it.
            Assert.True(StorageManager.Save());
            SecurityManager.TriggeredErase();
            Assert.False(File.Exists(exportPath) || File.Exists(importPath) || File.Exists(StorageManager.KeyStorePath) || File.Exists(StorageManager.LogFilePath));
            Assert.True(File.Exists(StorageManager.PropertyStorePath));
            // Erasing the keys also empties the store in memory.
            Assert.Empty(KeyManager.KeyStore);
        }
    }

    public class LoggerTests : StorageTest
    {
        [Fact]
        public void WritesOnlyTheKindsItsFlagsAllowAndClearKeepsTheState()
        {
            Logger.LogDetail = true;
            Logger.LogError = false;
            Logger.LogEnt = false;
            // Detail messages are on; error and ENT result messages are off.
            Assert.True(Logger.Start(StorageManager.LogFilePath));

            Logger.Message("user event");
            Logger.Message(new InvalidOperationException("hidden error"));
            Logger.Message("key", new EntResult());
            Logger.LogError = true;
            // Turning errors on lets the next error through, while the earlier one stays
            // unwritten.
            Logger.Message(new InvalidOperationException("shown error"));

            string log = Logger.Read();
            Assert.Contains("user event", log);
            Assert.Contains("shown error", log);
            Assert.DoesNotContain("hidden error", log);
            Assert.DoesNotContain("ENT Results", log);
            // Start records the log's creation time in StorageManager.
            Assert.True(DateTime.Now.Subtract(StorageManager.LogCreated).TotalMinutes < 1);

            Logger.Pause();
            Logger.Clear();
            // Clear empties the log but leaves it paused, and nothing written while paused reaches
            // the file.
            Assert.Equal(LogStates.Paused, Logger.LogState);
            Assert.DoesNotContain("user event", Logger.Read());
            Logger.Message("while paused");
            Assert.DoesNotContain("while paused", Logger.Read());
        }
    }

    public class LicenseAndExceptionTests
    {
        [Fact]
        public void MachineIdHasFourGroupsAndVerifyRefusesAFile()
        {
            string id = LicenseManager.GetId();
            // The id is four groups of six uppercase hex digits joined by dashes, and it is the
            // same on every call.
            Assert.Matches("^[0-9A-F]{6}(-[0-9A-F]{6}){3}$", id);
            Assert.Equal(id, LicenseManager.GetId());

            string file = Path.GetTempFileName();
            File.WriteAllText(file, id);
            // Verify does not accept a file that holds only the machine id.
            Assert.False(LicenseManager.Verify(file));
            File.Delete(file);
        }

        [Fact]
        public void ExceptionsAreSortedIntoTiers()
        {
            // Out-of-memory is Critical, the crypto and security exceptions are Error, a missing
            // file is Caution and ProfilesNotLoadedException is only Information.
            Assert.Equal(ExceptionTierEnum.Critical, ExceptionManager.GetExceptionTier(new OutOfMemoryException()));
            Assert.Equal(ExceptionTierEnum.Error, ExceptionManager.GetExceptionTier(new CryptoException()));
            Assert.Equal(ExceptionTierEnum.Error, ExceptionManager.GetExceptionTier(new GeneralSecurityException()));
            Assert.Equal(ExceptionTierEnum.Caution, ExceptionManager.GetExceptionTier(new FileNotFoundException()));
            Assert.Equal(ExceptionTierEnum.Information, ExceptionManager.GetExceptionTier(new ProfilesNotLoadedException()));
        }
    }
}
