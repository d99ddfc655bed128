/*
 * Start-up runs in a fixed order. Storage is initialized first. Each store found not in serialized
 * form is then decrypted in place, or deleted with a message when decryption fails, and only after
 * that are the settings loaded. The loaded settings then drive logging, language, access, licence
 * and login, and any of these can end the program before the keys load and the main window opens.
 * On exit, and only when storage became ready, the settings are saved and the settings, profile
 * and log files are encrypted according to their flags.
 */
using System.IO;
using System.Windows;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Applications.VPad.State;
using MimeTec.Applications.VPad.Utilities;
using MimeTec.Applications.VPad.ViewModel;

namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// The start and exit of the program.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only after StorageManager.Initialize succeeds, so a shutdown caused by a failed
        /// initialization makes OnExit write and encrypt nothing.
        /// </summary>
        private bool _storageReady;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Attached before any other start-up step, so the handler is in place for everything
            // that follows.
            DispatcherUnhandledException += ExceptionManager.OnDispatcherUnhandledException;

            // folders and key material, then the stores found encrypted
            if (!StorageManager.Initialize())
            {
                MessageBox.Show(Globals.ERROR_PATH_LOADING_FAILURE + "\n" + Globals.ERROR_PATH_LOADING_DETAILS + StorageManager.ApplicationDirectory, Globals.ERROR_PATH_LOADING_TITLE);
                // Shutdown does not stop this method; the return is what keeps the remaining steps
                // from running, and the same holds for each Shutdown below.
                Shutdown();
                return;
            }
            _storageReady = true;

            // A store that exists but is not in serialized form is treated as encrypted and must
            // be decrypted before StorageManager.Load reads it.
            if (File.Exists(StorageManager.PropertyStorePath) && !Serializer.IsSerialized(StorageManager.PropertyStorePath))
                Recover(StorageManager.PropertyStorePath, Globals.ERROR_SETTINGSLOST);
            if (File.Exists(StorageManager.KeyStorePath) && !Serializer.IsSerialized(StorageManager.KeyStorePath))
                Recover(StorageManager.KeyStorePath, Globals.ERROR_PROFILELOST);
            Logger.LogPath = StorageManager.LogFilePath;
            string header = Logger.ReadLine(0);
            bool logLost = File.Exists(StorageManager.LogFilePath) && (header == null || !header.Contains("V-PAD LOG")) && !Recover(StorageManager.LogFilePath, Globals.ERROR_LOGLOST);
            StorageManager.Load();
            // Applied after Load so the loaded setting cannot overwrite it; this run's exit then
            // skips encrypting the log.
            if (logLost)
                StorageManager.EncryptLogs = false;

            // logging and language
            Logger.LogDetail = StorageManager.LogUser;
            Logger.LogError = StorageManager.LogErrors;
            Logger.LogEnt = StorageManager.LogEntropy;
            Logger.Start(StorageManager.LogFilePath);
            SecurityManager.EvaluateLog();
            LanguageManager.InitLanguage();

            // access, licence and login
            SecurityManager.FailOnProbe();
            // When access is restricted, only a user matching the stored installer identity gets
            // past this point.
            if (StorageManager.RestrictUserAccess && !SecurityManager.IsUserInstaller(StorageManager.InstallerIdentity))
            {
                MessageBox.Show(LanguageManager.GetMessage(Messages.ErrorIllegalAccess), Globals.ERROR_HEADER);
                Shutdown();
                return;
            }
            // The licence window appears only when verification fails, and start-up continues only
            // if that dialog returns true; false or null ends the program.
            if (!LicenseManager.Verify(StorageManager.LicenseFilePath) && new LicenseWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            // Login is asked only when it is enabled and a hash is stored, so an enabled login
            // with no hash is skipped.
            if (StorageManager.EnableLogin && !string.IsNullOrEmpty(StorageManager.LoginHash) && new LoginWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            // keys, then the main window
            KeyManager.Load();
            if (StorageManager.DeleteDepletedKeys)
                SecurityManager.EvaluateKeys();

            ApplicationViewModel model = new ApplicationViewModel();
            MainWindow = new MainWindow() { DataContext = model };
            // Switched only once the main window exists, so from here closing that window ends the
            // program.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
            // With no login hash stored the first view is the wizard; otherwise it is the home
            // page.
            model.ChangeViewRequest(string.IsNullOrEmpty(StorageManager.LoginHash) ? "Wizard" : "HomePage");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_storageReady)
            {
                // settings an erase trigger removed are not written back
                if (File.Exists(StorageManager.PropertyStorePath))
                    StorageManager.Save();
                if (StorageManager.EncryptSettings)
                    CryptoManager.AesEncryptFile(StorageManager.PropertyStorePath);
                if (StorageManager.EncryptProfiles)
                    CryptoManager.AesEncryptFile(StorageManager.KeyStorePath);
                // The logger is stopped before its file is encrypted, so no entry is written after
                // encryption.
                Logger.Stop();
                if (StorageManager.EncryptLogs)
                    CryptoManager.AesEncryptFile(StorageManager.LogFilePath);
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Decrypts a store; one that fails is deleted, to be made anew, and the message shown.
        /// </summary>
        private static bool Recover(string FilePath, string Message)
        {
            // For the log, a false result here marks it lost in OnStartup, which then turns
            // EncryptLogs off for this run.
            if (CryptoManager.AesDecryptFile(FilePath))
                return true;

            if (File.Exists(FilePath))
                File.Delete(FilePath);
            MessageBox.Show(Message, Globals.ERROR_HEADER);
            return false;
        }
    }
}
