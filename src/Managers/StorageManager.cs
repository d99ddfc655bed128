/*
 * Keeps every setting in one name-to-value dictionary, which starts from _defaults, and each typed
 * property reads and writes its own entry by its member name. Initialize creates the folders and
 * loads the 32-byte key and 16-byte IV from the key material file, or makes and writes new ones.
 * Load overlays the stored values whose type matches the default, and saves at once on the first
 * run. Save writes the whole dictionary back through ProtectedStorage. Every path hangs off the
 * application data folder, using names from Globals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using MimeTec.Applications.VPad.State;
using MimeTec.Applications.VPad.Utilities;
using MimeTec.Libraries.CryptoEngine;

namespace MimeTec.Applications.VPad.Managers
{
    /// <summary>
    /// Holds the program's paths and settings. The settings are kept across runs in a
    /// ProtectedStorage at PropertyStorePath; the AES key and IV of the encrypted stores are kept
    /// apart from them, DPAPI-protected, in the key material file.
    /// </summary>
    internal static class StorageManager
    {
        #region Fields
        /// <summary>
        /// The key material file inside StorageDirectory: one line for the key, then one for the
        /// IV.
        /// </summary>
        private const string FILENAME_STORAGE_KEYS = "storage.key";

        /// <summary>
        /// The default of every setting: the wizard's Low level and the values the code's
        /// comments name.
        /// </summary>
        private static readonly Dictionary<string, object> _defaults = new Dictionary<string, object>()
        {
            {"CreatorID", Guid.Empty},
            {"CustomSampleSize", false},
            {"DefaultKeySize", Globals.DEFAULT_PROFILE_SUGGESTED_MINIMUM},
            {"DeleteDepletedKeys", false},
            {"DeleteEncryptedMessage", false},
            {"EnableLogin", false},
            {"EnableProbeDetection", false},
            {"EncryptLogs", false},
            {"EncryptProfiles", false},
            {"EncryptSettings", false},
            {"EnforceMinimumSize", false},
            {"EntropyReport", true},
            {"EntropySampleSize", 5},
            {"EraseKeys", true},
            {"EraseLogs", false},
            {"EraseOnCommand", false},
            {"EraseOnFailedLogin", false},
            {"EraseOnKeyPress", false},
            {"EraseSettings", false},
            {"FailedLoginCounter", 0},
            {"FailedLoginMaximum", 3},
            {"FirstUsedOn", DateTime.MinValue},
            {"ImportDeleteCopy", false},
            {"InstallerIdentity", string.Empty},
            {"KeyHasValidTime", false},
            {"KeyMaximumValidTime", 30},
            {"KeyMinimumCondition", KeyMinimumConditions.Percent},
            {"KeyMinimumPercent", 5},
            {"KeyMinimumSize", Globals.DEFAULT_KEY_MINIMUM_SIZE},
            {"LogClear", false},
            {"LogClearCondition", LogClearConditions.Days},
            {"LogEntropy", true},
            {"LogErrors", true},
            {"LoginEscape", false},
            {"LoginEscapeTime", 30},
            {"LoginHash", string.Empty},
            {"LoginRetry", false},
            {"LoginRetryMaximum", 3},
            {"LogMaximumValidSize", 10},
            {"LogMaximumValidTime", 30},
            {"LogUser", true},
            {"RandomEngine", Ciphers.Rijndael},
            {"RestrictUserAccess", false},
            {"StoreOnRemovable", false},
            {"UseLocalExport", true},
            {"UseSecureErase", true},
        };

        /// <summary>
        /// A copy of the defaults, so every getter works before Load. Load replaces the whole
        /// dictionary rather than editing it.
        /// </summary>
        private static Dictionary<string, object> _values = new Dictionary<string, object>(_defaults);
        #endregion

        #region Paths
        internal static string ApplicationDirectory
        {
            // Recomputed on every read, like every path below that is built from it.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Globals.PATH_APPNAME); }
        }

        internal static string StorageDirectory { get { return Path.Combine(ApplicationDirectory, Globals.PATH_STORAGE_DIRECTORY); } }
        internal static string ExportDirectory { get { return Path.Combine(ApplicationDirectory, Globals.PATH_EXPORTED_KEY_DIRECTORY); } }
        internal static string ImportDirectory { get { return Path.Combine(ApplicationDirectory, Globals.PATH_IMPORTED_KEY_DIRECTORY); } }
        internal static string KeyStorePath { get { return Path.Combine(StorageDirectory, Globals.FILENAME_KEY_STORE); } }
        internal static string PropertyStorePath { get { return Path.Combine(StorageDirectory, Globals.FILENAME_PROPERTY_STORE); } }
        internal static string LogFilePath { get { return Path.Combine(StorageDirectory, Globals.FILENAME_LOGFILE); } }
        internal static string LicenseFilePath { get { return Path.Combine(StorageDirectory, Globals.FILENAME_LICENSE); } }
        /// <summary>
        /// Private: only Initialize reads and writes the key material.
        /// </summary>
        private static string StorageKeysPath { get { return Path.Combine(StorageDirectory, FILENAME_STORAGE_KEYS); } }
        #endregion

        #region Dates and Key Material
        /// <summary>
        /// The creation time of the program's own executable.
        /// </summary>
        internal static DateTime InstalledOn
        {
            // Read from the file system on every access, not cached.
            get { return File.GetCreationTime(typeof(StorageManager).Assembly.Location); }
        }

        /// <summary>
        /// The time in the log's header line; now when the header cannot be read.
        /// </summary>
        internal static DateTime LogCreated
        {
            get
            {
                // A null header falls through to the current time.
                string header = Logger.ReadLine(0);
                DateTime created;
                // The '#' marks and the 'V-PAD LOG:' label are removed, and the rest must match
                // Globals.FORMAT_DATETIME exactly under the invariant culture. Any other text also
                // falls back to DateTime.Now.
                if (header != null && DateTime.TryParseExact(header.Replace("#", "").Replace("V-PAD LOG:", "").Trim(), Globals.FORMAT_DATETIME,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out created))
                    return created;

                return DateTime.Now;
            }
        }

        /// <summary>
        /// Null before Initialize succeeds and 32 bytes after. Only Initialize sets it.
        /// </summary>
        internal static byte[] StorageKey { get; private set; }
        /// <summary>
        /// Null before Initialize succeeds and 16 bytes after.
        /// </summary>
        internal static byte[] StorageIV { get; private set; }
        #endregion

        #region Settings
        /// <summary>
        /// CallerMemberName passes each property's own name to Get and Set, so it must match a key
        /// in _defaults exactly. A name with no key there throws KeyNotFoundException when read.
        /// </summary>
        internal static Guid CreatorID { get { return Get<Guid>(); } set { Set(value); } }
        internal static bool CustomSampleSize { get { return Get<bool>(); } set { Set(value); } }
        internal static int DefaultKeySize { get { return Get<int>(); } set { Set(value); } }
        internal static bool DeleteDepletedKeys { get { return Get<bool>(); } set { Set(value); } }
        internal static bool DeleteEncryptedMessage { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EnableLogin { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EnableProbeDetection { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EncryptLogs { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EncryptProfiles { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EncryptSettings { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EnforceMinimumSize { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EntropyReport { get { return Get<bool>(); } set { Set(value); } }
        internal static int EntropySampleSize { get { return Get<int>(); } set { Set(value); } }
        internal static bool EraseKeys { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EraseLogs { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EraseOnCommand { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EraseOnFailedLogin { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EraseOnKeyPress { get { return Get<bool>(); } set { Set(value); } }
        internal static bool EraseSettings { get { return Get<bool>(); } set { Set(value); } }
        internal static int FailedLoginCounter { get { return Get<int>(); } set { Set(value); } }
        internal static int FailedLoginMaximum { get { return Get<int>(); } set { Set(value); } }
        internal static DateTime FirstUsedOn { get { return Get<DateTime>(); } set { Set(value); } }
        internal static bool ImportDeleteCopy { get { return Get<bool>(); } set { Set(value); } }
        /// <summary>
        /// Null is stored as an empty string, so readers of this setting never get null.
        /// </summary>
        internal static string InstallerIdentity { get { return Get<string>(); } set { Set(value ?? string.Empty); } }
        internal static bool KeyHasValidTime { get { return Get<bool>(); } set { Set(value); } }
        internal static int KeyMaximumValidTime { get { return Get<int>(); } set { Set(value); } }
        internal static KeyMinimumConditions KeyMinimumCondition { get { return Get<KeyMinimumConditions>(); } set { Set(value); } }
        internal static int KeyMinimumPercent { get { return Get<int>(); } set { Set(value); } }
        internal static int KeyMinimumSize { get { return Get<int>(); } set { Set(value); } }
        internal static bool LogClear { get { return Get<bool>(); } set { Set(value); } }
        internal static LogClearConditions LogClearCondition { get { return Get<LogClearConditions>(); } set { Set(value); } }
        internal static bool LogEntropy { get { return Get<bool>(); } set { Set(value); } }
        internal static bool LogErrors { get { return Get<bool>(); } set { Set(value); } }
        internal static bool LoginEscape { get { return Get<bool>(); } set { Set(value); } }
        internal static int LoginEscapeTime { get { return Get<int>(); } set { Set(value); } }
        internal static string LoginHash { get { return Get<string>(); } set { Set(value ?? string.Empty); } }
        internal static bool LoginRetry { get { return Get<bool>(); } set { Set(value); } }
        internal static int LoginRetryMaximum { get { return Get<int>(); } set { Set(value); } }
        internal static int LogMaximumValidSize { get { return Get<int>(); } set { Set(value); } }
        internal static int LogMaximumValidTime { get { return Get<int>(); } set { Set(value); } }
        internal static bool LogUser { get { return Get<bool>(); } set { Set(value); } }
        internal static Ciphers RandomEngine { get { return Get<Ciphers>(); } set { Set(value); } }
        internal static bool RestrictUserAccess { get { return Get<bool>(); } set { Set(value); } }
        internal static bool StoreOnRemovable { get { return Get<bool>(); } set { Set(value); } }
        internal static bool UseLocalExport { get { return Get<bool>(); } set { Set(value); } }
        internal static bool UseSecureErase { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// The cast unboxes, so T must be the exact stored type: reading an int entry as long would
        /// throw InvalidCastException.
        /// </summary>
        private static T Get<T>([CallerMemberName] string Name = null)
        {
            return (T)_values[Name];
        }

        private static void Set(object Value, [CallerMemberName] string Name = null)
        {
            // Adds or overwrites the entry with no type check. Load is where values of mismatched
            // types are filtered out.
            _values[Name] = Value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates the folders and loads or makes the key material of the encrypted stores.
        /// </summary>
        /// <returns>False when a folder or the key material cannot be written.</returns>
        internal static bool Initialize()
        {
            // Any failure here, including folder creation or writing the key file, ends in the
            // outer catch with a false return.
            try
            {
                Directory.CreateDirectory(StorageDirectory);
                Directory.CreateDirectory(ExportDirectory);
                Directory.CreateDirectory(ImportDirectory);

                // A missing file counts as no lines. A file with anything other than exactly two
                // lines is treated like a missing one.
                string[] lines = File.Exists(StorageKeysPath) ? File.ReadAllLines(StorageKeysPath) : new string[0];
                if (lines.Length == 2)
                {
                    try
                    {
                        // The key and the IV are each unprotected with their own Globals value,
                        // which must match the value used when that line was written below.
                        StorageKey = SecurityManager.DecryptProtectedData(lines[0], Globals.PDKS);
                        StorageIV = SecurityManager.DecryptProtectedData(lines[1], Globals.PDPS);
                    }
                    catch (Exception ex)
                    {
                        Logger.Message(ex);
                        // Only the key is set to null on failure, which is enough for the check
                        // below to make fresh material even if the IV did load.
                        StorageKey = null;
                    }
                }

                // Fresh material is made when nothing loaded or a length is wrong, for example a
                // 24-byte key.
                if (StorageKey == null || StorageKey.Length != 32 || StorageIV == null || StorageIV.Length != 16)
                {
                    StorageKey = new byte[32];
                    StorageIV = new byte[16];
                    using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                    {
                        rng.GetBytes(StorageKey);
                        rng.GetBytes(StorageIV);
                    }
                    // Written in the order Initialize reads it: the key line first, the IV line
                    // second.
                    File.WriteAllLines(StorageKeysPath, new string[] {
                        SecurityManager.EncryptProtectedData(StorageKey, Globals.PDKS),
                        SecurityManager.EncryptProtectedData(StorageIV, Globals.PDPS) });
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads each setting from the property store, or its default. The first run gets a new
        /// CreatorID and FirstUsedOn, saved at once.
        /// </summary>
        internal static void Load()
        {
            // Starting from a fresh copy means a setting absent from the store keeps its default
            // instead of a value from an earlier load.
            _values = new Dictionary<string, object>(_defaults);
            if (File.Exists(PropertyStorePath))
            {
                ProtectedStorage storage = new ProtectedStorage(PropertyStorePath);
                foreach (string name in _defaults.Keys)
                {
                    object value = storage.Get<object>(name);
                    // Taken only when the runtime type equals the default's exactly. A null, or a
                    // long stored for an int setting, is ignored and the default kept.
                    if (value != null && value.GetType() == _defaults[name].GetType())
                        _values[name] = value;
                }
            }

            // An empty CreatorID marks the first run, or a store that lacks it. The immediate Save
            // keeps the new id and date for later runs.
            if (CreatorID == Guid.Empty)
            {
                CreatorID = Guid.NewGuid();
                FirstUsedOn = DateTime.Now;
                Save();
            }
        }

        /// <summary>
        /// Writes every setting to the property store.
        /// </summary>
        internal static bool Save()
        {
            // Every entry of _values, unchanged defaults included, is added between UnLock and
            // Lock, and Lock's result becomes Save's result.
            ProtectedStorage storage = new ProtectedStorage(PropertyStorePath);
            storage.UnLock();
            foreach (KeyValuePair<string, object> setting in _values)
                storage.Add(setting.Key, setting.Value);

            return storage.Lock();
        }
        #endregion
    }
}
