using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;

using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.State;
using MimeTec.Applications.VPad.Utilities;

using MimeTec.Libraries.CryptoEngine.Utilities;

namespace MimeTec.Applications.VPad.Managers
{
    /// <summary>
    /// Provides minimum system security.
    /// </summary>
    internal static class SecurityManager
    {
        #region login password validation method

        /// <summary>
        /// Evaluates key policies.
        /// </summary>
        internal static void EvaluateKeys()
        {
            if (KeyManager.KeyStore == null)
                return;

            if (KeyManager.KeyStore.Count < 1)
                return;

            bool Evaluate = false;
            // The loop removes keys from KeyManager.KeyStore, so it iterates over a copy.
            // Enumerating the live collection while removing would throw.
            ObservableCollection<KeyData> snapshot = new ObservableCollection<KeyData>(KeyManager.KeyStore);
            foreach (KeyData Key in snapshot)
            {
                // reset
                Evaluate = false;

                #region confirm minimum key valid time

                if (StorageManager.KeyHasValidTime)
                {
                    DateTime Current = DateTime.Now;

                    DateTime Saved;
                    // LastAccess must be in exactly "dd/MM/yy HH:mm:ss" form. A value that fails
                    // to parse skips the age check for this key, although the remaining-size
                    // checks below still apply.
                    bool Success = DateTime.TryParseExact(Key.LastAccess, "dd/MM/yy HH:mm:ss",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out Saved);

                    if (Success)
                    {
                        try
                        {
                            // get time difference (in minutes)
                            TimeSpan TimeDifference = Current.Subtract(Saved);
                            // Convert.ToInt32 rounds to the nearest minute and throws on overflow.
                            // The empty catch then leaves Evaluate false, so an extreme age never
                            // retires the key.
                            int Minutes = Convert.ToInt32(TimeDifference.TotalMinutes);

                            // KeyMaximumValidTime is in days; 1440 converts it to minutes. For
                            // example, 30 days gives 43200 minutes, so a key last accessed 43201
                            // or more minutes ago is retired.
                            if (Minutes > (StorageManager.KeyMaximumValidTime * 1440))
                                Evaluate = true;
                        }
                        catch { }
                    }
                }

                #endregion

                #region confirm minimum key condition

                if (StorageManager.KeyMinimumCondition == KeyMinimumConditions.Percent)
                {
                    // A key with no remaining units, zero or negative, is never retired by either
                    // condition. Only the age check can retire it.
                    if (Key.KeyRemaining > 0)
                    {
                        // adjust the value to match the key remaining units
                        double Size = StorageConverter.Convert(Differential.None, Key.KeySize, StorageBase.Default);

                        double Value = StorageConverter.Convert(Differential.None, Key.KeyRemaining, StorageBase.Default);
                        // For example, 25 units remaining of 100 is 25 percent, so the key is
                        // retired when KeyMinimumPercent is above 25.
                        double Percent = (Value / Size) * 100;

                        if (Percent < StorageManager.KeyMinimumPercent)
                            Evaluate = true;
                    }
                }
                else if (StorageManager.KeyMinimumCondition == KeyMinimumConditions.Size)
                {
                    if (Key.KeyRemaining > 0)
                    {
                        // adjust the value to match the key remaining units
                        double Value = StorageConverter.Convert(Differential.None, Key.KeyRemaining, StorageBase.Default);

                        if (StorageManager.KeyMinimumSize > Value)
                            Evaluate = true;
                    }
                }

                #endregion

                #region evaluate key

                if (Evaluate)
                {
                    string filePath = KeyManager.GetKeyPath(Key);

                    // The file is deleted before the key is removed from the store. A failed
                    // delete still drops the key entry, because Erase's result is not checked.
                    Erase(filePath, false);
                    KeyManager.Remove(Key);
                }

                #endregion
            }
        }

        /// <summary>
        /// Evaluates log policies.
        /// </summary>
        internal static void EvaluateLog()
        {
            if (!CryptoManager.FileExists(StorageManager.LogFilePath))
                return;

            if (StorageManager.LogClear)
            {
                if (StorageManager.LogClearCondition == LogClearConditions.Days)
                {
                    DateTime Current = DateTime.Now;
                    DateTime Created = StorageManager.LogCreated;

                    try
                    {
                        // get time difference (in minutes)
                        TimeSpan TimeDifference = Current.Subtract(Created);
                        int Minutes = Convert.ToInt32(TimeDifference.TotalMinutes);

                        // LogMaximumValidTime is in days, converted to minutes as in EvaluateKeys.
                        if (Minutes > (StorageManager.LogMaximumValidTime * 1440))
                            Logger.Clear();
                    }
                    catch { }
                }
                else if (StorageManager.LogClearCondition == LogClearConditions.Size)
                {
                    long Value = FileUtilities.FileGetSize(StorageManager.LogFilePath);
                    // LogMaximumValidSize is given in megabytes and converted to the same base as
                    // the file size, presumably bytes. A maximum of zero disables size-based
                    // clearing.
                    long Maximum = (long)StorageConverter.Convert(Differential.MegaBytes, StorageManager.LogMaximumValidSize, StorageBase.Default);

                    if (Value > 0 && Maximum > 0 && Value > Maximum)
                        Logger.Clear();
                }
                else if (StorageManager.LogClearCondition == LogClearConditions.Session)
                    Logger.Clear();
            }
        }

        /// <summary>
        /// Decrypts protected data using DPAPI.
        /// </summary>
        /// <param name="Data">The Base64 string of the data to decrypt.</param>
        /// <param name="Salt">The additional entropy used to encrypt the data.</param>
        /// <returns>Returns the decrypted data.</returns>
        internal static byte[] DecryptProtectedData(string Data, byte[] Salt)
        {
            if (string.IsNullOrEmpty(Data))
                return null;

            // An invalid Base64 string throws FormatException here, before the try block.
            byte[] cipherText = Convert.FromBase64String(Data);

            try
            {
                // Uses the CurrentUser scope, so the data decrypts only for the Windows user who
                // encrypted it. Salt must be the same entropy that was used when encrypting.
                return ProtectedData.Unprotect(cipherText, Salt, DataProtectionScope.CurrentUser);
            }
            finally
            {
                if (cipherText != null)
                    Array.Clear(cipherText, 0, cipherText.Length);
            }
        }

        /// <summary>
        /// Encrypts data using DPAPI.
        /// </summary>
        /// <param name="Data">The data to encrypt.</param>
        /// <param name="Salt">The additional entropy to encrypt the data with.</param>
        /// <returns>Returns the Base64 string of the encrypted data.</returns>
        internal static string EncryptProtectedData(byte[] Data, byte[] Salt)
        {
            if (Data == null)
                return null;

            if (Data.Length < 1)
                return null;

            // The caller's array is never modified. Only the temporary copy is cleared afterwards.
            byte[] clearText = new byte[Data.Length];

            try
            {
                // work on a copy
                Buffer.BlockCopy(Data, 0, clearText, 0, Data.Length);

                return Convert.ToBase64String(ProtectedData.Protect(clearText, Salt, DataProtectionScope.CurrentUser));
            }
            finally
            {
                if (clearText != null)
                    Array.Clear(clearText, 0, clearText.Length);
            }
        }

        #endregion

        #region protected memory

        /// <summary>
        /// Encrypts memory using ProtectedMemory.
        /// </summary>
        /// <param name="Buffer">The byte array to encrypt.</param>
        /// <param name="Scope">The permission to encrypt.</param>
        internal static void EncryptProtectedMemory(byte[] Buffer, MemoryProtectionScope Scope)
        {
            if (Buffer == null)
                return;

            if (Buffer.Length <= 0)
                return;

            // ProtectedMemory requires the buffer length to be a multiple of 16 and throws
            // otherwise. The buffer is encrypted in place.
            ProtectedMemory.Protect(Buffer, Scope);
        }

        /// <summary>
        /// Decrypts memory using ProtectedMemory.
        /// </summary>
        /// <param name="Buffer">The byte array to decrypt.</param>
        /// <param name="Scope">The permission to decrypt.</param>
        internal static void DecryptProtectedMemory(byte[] Buffer, MemoryProtectionScope Scope)
        {
            if (Buffer == null)
                return;

            if (Buffer.Length <= 0)
                return;

            ProtectedMemory.Unprotect(Buffer, Scope);
        }

        /// <summary>
        /// Encrypts a string using ProtectedMemory.
        /// </summary>
        /// <param name="Data">The Base64 string to encrypt.</param>
        /// <param name="Scope">The permission to encrypt.</param>
        /// <returns>Returns an encrypted array of bytes.</returns>
        internal static byte[] EncryptProtectedString(string Data, MemoryProtectionScope Scope)
        {
            if (string.IsNullOrEmpty(Data))
                return null;

            // Data is decoded from Base64, not from text. The decoded length must be a multiple of
            // 16 for Protect to succeed.
            byte[] b = Convert.FromBase64String(Data);
            ProtectedMemory.Protect(b, Scope);

            return b;
        }

        /// <summary>
        /// Decrypts a string using ProtectedMemory.
        /// </summary>
        /// <param name="Buffer">The byte array to decrypt.</param>
        /// <param name="Scope">The permission to decrypt.</param>
        /// <returns>Returns the Base64 string of the array.</returns>
        internal static string DecryptProtectedString(byte[] Buffer, MemoryProtectionScope Scope)
        {
            if (Buffer == null)
                return string.Empty;

            if (Buffer.Length <= 0)
                return string.Empty;

            // Buffer is decrypted in place and stays in clear form after this call returns.
            ProtectedMemory.Unprotect(Buffer, Scope);
            return Convert.ToBase64String(Buffer);
        }

        #endregion

        #region file erasure methods

        /// <summary>
        /// Secure erases the file.
        /// </summary>
        /// <param name="FilePath">The path of the file to erase.</param>
        /// <param name="ForceSecure">Secure erase the file.</param>
        /// <returns>Returns true if file erased otherwise false.</returns>
        internal static bool Erase(string FilePath, bool ForceSecure = false)
        {
            bool Success = false;

            // The read-only attribute is cleared first, because a delete of a read-only file would
            // fail.
            if (FileUtilities.FileIsReadOnly(FilePath))
                FileUtilities.FileRemoveAttribute(FilePath, System.IO.FileAttributes.ReadOnly);

            // The global secure-erase setting overrides the ForceSecure argument of false. Passing
            // true forces a secure erase even when the setting is off.
            if (StorageManager.UseSecureErase || ForceSecure)
            {
                using (SecureDelete Eraser = new SecureDelete())
                {
                    Success = Eraser.Delete(FilePath);
                }
            }
            else
                Success = FileUtilities.FileDelete(FilePath);

            return Success;
        }

        /// <summary>
        /// Evaluates settings and secure erase files.
        /// </summary>
        internal static void TriggeredErase()
        {
            ArrayList deleteFiles = new ArrayList();

            if (StorageManager.EraseKeys)
            {
                // enumerate the export and import folders
                string[] Items = FileUtilities.DirectoryGetFiles(StorageManager.ExportDirectory);
                if (Items != null)
                {
                    foreach (string Item in Items)
                        deleteFiles.Add(Item);
                }

                Items = FileUtilities.DirectoryGetFiles(StorageManager.ImportDirectory);
                if (Items != null)
                {
                    foreach (string Item in Items)
                        deleteFiles.Add(Item);
                }

                // Clearing the key store in memory happens before its file is queued, so an erased
                // store is not read back or saved again during the loop.
                KeyManager.Clear();
                deleteFiles.Add(StorageManager.KeyStorePath);
            }

            if (StorageManager.EraseSettings)
                deleteFiles.Add(StorageManager.PropertyStorePath);

            if (StorageManager.EraseLogs)
                deleteFiles.Add(StorageManager.LogFilePath);

            foreach (string Entry in deleteFiles)
            {
                // Files that do not exist are skipped, so an absent path or an entry listed twice
                // causes no error.
                if (FileUtilities.FileExists(Entry))
                    Erase(Entry, false);
            }
        }

        #endregion

        #region secure password methods

        /// <summary>
        /// Validates the login password against the stored hash.
        /// </summary>
        /// <param name="Password">The login password to evaluate.</param>
        /// <returns>Whether the passwords are the same.</returns>
        internal static bool PasswordValid(object Password)
        {
            if (Password == null)
                return false;

            bool Success = false;

            // Only a string or SecureString is compared. Any other type returns false without
            // touching the failed-login counter; that counter is only kept by PasswordCheck.
            if (Password.GetType().Equals(typeof(string)))
            {
                // The temporary SecureString is disposed here. A SecureString passed in by the
                // caller is left for the caller to dispose.
                SecureString secure = ConvertType((string)Password);
                Success = ComparePasswords(StorageManager.LoginHash, secure);
                if (secure != null)
                    secure.Dispose();
            }
            else if (Password.GetType().Equals(typeof(SecureString)))
                Success = ComparePasswords(StorageManager.LoginHash, (SecureString)Password);

            return Success;
        }

        /// <summary>
        /// Checks the login password.
        /// </summary>
        /// <param name="Password">The login password to evaluate.</param>
        /// <returns>Whether the passwords are the same.</returns>
        internal static bool PasswordCheck(SecureString Password)
        {
            // probe check
            FailOnProbe();

            bool Success = ComparePasswords(StorageManager.LoginHash, Password);

            if (!Success)
            {
                // unsuccessful authentication
                StorageManager.FailedLoginCounter++;

                // log the event
                Logger.Message(LanguageManager.GetMessage(Messages.LoginFailure) + StorageManager.FailedLoginCounter);

                // Erasure takes precedence over the retry limit. When both limits are reached,
                // files are erased and the application keeps running. The counter is reset in both
                // branches, so the next failure starts a new count from 1.
                if (StorageManager.EraseOnFailedLogin && StorageManager.FailedLoginCounter >= StorageManager.FailedLoginMaximum)
                {
                    // erase the configured files
                    StorageManager.FailedLoginCounter = 0;

                    TriggeredErase();
                }
                else if (StorageManager.LoginRetry && StorageManager.FailedLoginCounter >= StorageManager.LoginRetryMaximum)
                {
                    StorageManager.FailedLoginCounter = 0;
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // log the event
                Logger.Message(LanguageManager.GetMessage(Messages.LoginSuccess));
            }

            return Success;
        }

        /// <summary>
        /// Compares a password to a Rfc2898 hashed password.
        /// </summary>
        /// <param name="Hash">The hashed password.</param>
        /// <param name="Password">The password to compare against.</param>
        /// <returns>Whether the passwords are the same.</returns>
        internal static bool ComparePasswords(string Hash, SecureString Password)
        {
            if (string.IsNullOrEmpty(Hash) || Password == null)
                return false;

            // 40 Base64 characters decode to only 30 bytes, so this check alone does not guarantee
            // the 40 bytes the split below reads. A real 40-byte hash encodes to 56 characters.
            if (Hash.Length < 40 || Password.Length < 1)
                return false;

            // convert secure string to clear
            string cpass = ConvertType(Password);

            if (string.IsNullOrEmpty(cpass))
                return false;

            // The stored hash is the Base64 of 40 bytes: the first 20 are the salt, the next 20
            // are the derived value. This layout and the 10000 iteration count must match
            // GenerateKeyHash exactly, or every login fails.
            byte[] salt = new byte[20];
            byte[] pval = new byte[20];
            byte[] buffer = Convert.FromBase64String(Hash);

            try
            {
                // split the password and hash
                Buffer.BlockCopy(buffer, 0, salt, 0, 20);
                Buffer.BlockCopy(buffer, 20, pval, 0, 20);

                using (Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes(cpass, salt, 10000))
                {
                    byte[] h = hash.GetBytes(20);

                    // SequenceEqual stops at the first differing byte.
                    if (h != null && h.SequenceEqual(pval))
                        return true;
                }

                return false;
            }
            finally
            {
                if (salt != null)
                    Array.Clear(salt, 0, salt.Length);
                if (pval != null)
                    Array.Clear(pval, 0, pval.Length);
                if (buffer != null)
                    Array.Clear(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Converts the string to a SecureString.
        /// </summary>
        /// <param name="Data">The string to convert.</param>
        /// <returns>SecureString representing Data.</returns>
        private static SecureString ConvertType(string Data)
        {
            SecureString sstr = new SecureString();

            foreach (char character in Data)
                sstr.AppendChar(character);

            return sstr;
        }

        /// <summary>
        /// Converts the SecureString to a managed String.
        /// </summary>
        /// <param name="SecureData">The secure string to convert.</param>
        /// <returns>String representing SecureData.</returns>
        private static string ConvertType(SecureString SecureData)
        {
            // The clear password exists briefly as an unmanaged BSTR, which is zeroed before being
            // freed. The managed string returned cannot be cleared.
            IntPtr ptr = Marshal.SecureStringToBSTR(SecureData);
            string s = string.Empty;

            try
            {
                if (ptr != IntPtr.Zero)
                    s = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(ptr);
            }

            return s;
        }
        #endregion

        #region password hashing method

        /// <summary>
        /// Returns a Rfc2898DeriveBytes hash of the password, in 40 bytes (20 salt, 20 pw)
        /// </summary>
        /// <param name="Password">The password to hash.</param>
        /// <returns>Returns the password hash as a Base64 string.</returns>
        internal static string GenerateKeyHash(object Password)
        {
            if (Password == null)
                return null;

            string cpass = string.Empty;

            // Only exact string or SecureString types are accepted. Any other object leaves cpass
            // empty, and the method then returns null rather than throwing.
            if (Password.GetType().Equals(typeof(string)))
                cpass = (string)Password;
            else if (Password.GetType().Equals(typeof(SecureString)))
                cpass = ConvertType((SecureString)Password);

            if (string.IsNullOrEmpty(cpass))
                return null;

            // The salt comes from RNGCryptoServiceProvider, so hashing the same password twice
            // gives different strings. Compare passwords with ComparePasswords, never by string
            // equality of two hashes.
            byte[] salt = new byte[20];
            byte[] pval = new byte[20];
            byte[] buffer = new byte[40];

            try
            {
                // create random salt
                using (RNGCryptoServiceProvider gen = new RNGCryptoServiceProvider())
                {
                    gen.GetBytes(salt);

                    using (Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes(cpass, salt, 10000))
                    {
                        // pval is replaced here by a new array from GetBytes. The array allocated
                        // earlier is dropped, and the finally block clears the returned one.
                        pval = hash.GetBytes(20);

                        // sync with check method
                        Buffer.BlockCopy(salt, 0, buffer, 0, 20);
                        Buffer.BlockCopy(pval, 0, buffer, 20, 20);
                    }
                }

                return Convert.ToBase64String(buffer);
            }
            finally
            {
                if (salt != null)
                    Array.Clear(salt, 0, salt.Length);
                if (pval != null)
                    Array.Clear(pval, 0, pval.Length);
                if (buffer != null)
                    Array.Clear(buffer, 0, buffer.Length);
            }
        }

        #endregion

        internal static void FailOnProbe()
        {
            if (StorageManager.EnableProbeDetection)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    ExceptionManager.FastExit(LanguageManager.GetMessage(Messages.ErrorIllegalAccess), null);
            }
        }

        /// <summary>
        /// Returns true only when the given SID string equals the current user's SID. A malformed
        /// SID, or an empty identity from GetIdentity, makes the constructor throw, which returns
        /// false.
        /// </summary>
        internal static bool IsUserInstaller(string InstallerId)
        {
            try
            {
                SecurityIdentifier Installer = new SecurityIdentifier(InstallerId);
                SecurityIdentifier Identity = new SecurityIdentifier(GetIdentity);

                // compare the installed user id with the executing user (SID)
                return Identity.Equals(Installer);
            }
            catch
            {
                return false;
            }
        }

        internal static string GetIdentity
        {
            get
            {
                try
                {
                    return WindowsIdentity.GetCurrent().User.Value;
                }
                catch
                {
                    return string.Empty;
                }   
            }
        }
    }
}
