/*
 * Backs a security settings page: most toggles and numbers pass straight through to static
 * StorageManager values, and a password-change flow sits beside them. The user types the current
 * password into SecureLogin, which SecurityManager.PasswordValid checks to show a check mark and
 * move focus, and a new one into SecurePassword, whose strength value drives an indicator width, a
 * text band and panel opacity. SavePasswordCommand is enabled only when SavePasswordCanFire
 * passes; it then stores a hash of the new password and puts the placeholder texts back.
 * IDataErrorInfo reads are served from the Errors dictionary, styled by CommandTag, and Loaded
 * resets the password fields under an interlocked guard.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System.Windows;

using MimeTec.Applications.VPad.Controls;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Libraries.CryptoEngine;

namespace MimeTec.Applications.VPad.ViewModel
{
    public sealed class SecurityViewModel : ViewModelBase, IViewModelInterface, System.ComponentModel.IDataErrorInfo
    {
        #region Member Variables

        /// <summary>
        /// Starts true; it holds the inverse of StartDialogAnimation once that changes, and each
        /// change is also copied to the main toolbar.
        /// </summary>
        private bool _controlsEnabled = true;
        private enum Columns { FailedLoginMaximum, DeleteFilePath }        
        /// <summary>
        /// Tag for the current step. ResetData switches on it, GetMessage shows Success as an
        /// animated success message and any other tag as an error tooltip, and Waiting is the state
        /// restored after each message is shown.
        /// </summary>
        private enum CommandTags { DeleteFile, Reset, Storage, Success, Waiting }
        private CommandTags _commandTag = CommandTags.Waiting;
        /// <summary>
        /// Keyed by the column name that the binding asks about in the IDataErrorInfo indexer;
        /// GetMessage removes an entry when it is read.
        /// </summary>
        private Dictionary<string, string> Errors = new Dictionary<string, string>();
        private bool _passwordFocus;
        /// <summary>
        /// Static, so one flag is shared by every instance: 0 means free and 1 means a Loaded reset
        /// is running. Interlocked.Exchange tests and sets it in one step, so a second Loaded that
        /// arrives meanwhile, whether concurrent or re-entrant, skips the reset instead of running
        /// it twice.
        /// </summary>
        private static long _Locked;
        private string _passwordStrengthText = string.Empty;
        private Visibility _passwordCheckVisible = Visibility.Hidden;
        private object _secureLogin;
        /// <summary>
        /// Starts as an empty string rather than null, so the PasswordStrength setter's null check
        /// passes even before Loaded assigns the placeholder text.
        /// </summary>
        private object _securePassword = string.Empty;
        private int _passwordStrength;
        private int _passwordIndicatorWidth;
        /// <summary>
        /// Only ever set to 0 or 1 here; the SecurePassword and PasswordStrength setters choose 1
        /// only when real text, not the placeholder, is present.
        /// </summary>
        private int _passwordPanelOpacity;
        private SmartBox.ErrorDisplays _smartBoxErrorDisplay = SmartBox.ErrorDisplays.ToolTip;
        private SmartBox.MessageStyles _smartBoxMessageStyle;
        /// <summary>
        /// Seconds value handed to the SmartBox; GetMessage sets it to 0 and then to 3 so that a
        /// change notification fires on every message.
        /// </summary>
        private double _smartBoxResetTime;
        private bool _startDialogAnimation;

        private RelayCommand _savePasswordCommand;

        #endregion

        #region Binded Properties

        /// <summary>
        /// While the dialog animation runs, controls are disabled; clearing the flag enables them
        /// again through ControlsEnabled.
        /// </summary>
        public bool StartDialogAnimation
        {
            get { return _startDialogAnimation; }
            set
            {
                if (_startDialogAnimation != value)
                {
                    _startDialogAnimation = value;
                    ControlsEnabled = !value;
                    RaisePropertyChanged("StartDialogAnimation");
                }
            }
        }

        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set
            {
                if (_controlsEnabled != value)
                {
                    _controlsEnabled = value;
                    // MainViewModel comes from the main window's DataContext, which can be null,
                    // so the toolbar is only updated when an application view model is present.
                    if (MainViewModel != null)
                    {
                        MainViewModel.ToolbarEnabled = value;
                    }
                    RaisePropertyChanged("ControlsEnabled");
                }
            }
        }

        /// <summary>
        /// This and the following settings properties share one pattern: the getter reads
        /// StorageManager directly, so the bound value always reflects the stored setting, and the
        /// setter writes and raises PropertyChanged only when the value differs.
        /// </summary>
        public bool EnableLogin
        {
            get { return StorageManager.EnableLogin; }
            set
            {
                if (StorageManager.EnableLogin != value)
                {
                    StorageManager.EnableLogin = value;
                    RaisePropertyChanged("EnableLogin");
                }
            }
        }

        public bool EncryptLogs
        {
            get { return StorageManager.EncryptLogs; }
            set
            {
                if (StorageManager.EncryptLogs != value)
                {
                    StorageManager.EncryptLogs = value;
                    RaisePropertyChanged("EncryptLogs");
                }
            }
        }

        public bool EncryptProfileStore
        {
            get { return StorageManager.EncryptProfiles; }
            set
            {
                if (StorageManager.EncryptProfiles != value)
                {
                    StorageManager.EncryptProfiles = value;
                    RaisePropertyChanged("EncryptProfileStore");
                }
            }
        }

        public bool EncryptSettings
        {
            get { return StorageManager.EncryptSettings; }
            set
            {
                if (StorageManager.EncryptSettings != value)
                {
                    StorageManager.EncryptSettings = value;
                    RaisePropertyChanged("EncryptSettings");
                }
            }
        }

        public bool EnableProbeDetection
        {
            get { return StorageManager.EnableProbeDetection; }
            set
            {
                if (StorageManager.EnableProbeDetection != value)
                {
                    StorageManager.EnableProbeDetection = value;
                    RaisePropertyChanged("EnableProbeDetection");
                }
            }
        }

        public bool EraseKeys
        {
            get { return StorageManager.EraseKeys; }
            set
            {
                if (StorageManager.EraseKeys != value)
                {
                    StorageManager.EraseKeys = value;
                    RaisePropertyChanged("EraseKeys");
                }
            }
        }

        public bool EraseLogs
        {
            get { return StorageManager.EraseLogs; }
            set
            {
                if (StorageManager.EraseLogs != value)
                {
                    StorageManager.EraseLogs = value;
                    RaisePropertyChanged("EraseLogs");
                }
            }
        }

        public bool EraseOnCommand
        {
            get { return StorageManager.EraseOnCommand; }
            set
            {
                if (StorageManager.EraseOnCommand != value)
                {
                    StorageManager.EraseOnCommand = value;
                    RaisePropertyChanged("EraseOnCommand");
                }
            }
        }

        public bool EraseOnKeyPress
        {
            get { return StorageManager.EraseOnKeyPress; }
            set
            {
                if (StorageManager.EraseOnKeyPress != value)
                {
                    StorageManager.EraseOnKeyPress = value;
                    RaisePropertyChanged("EraseOnKeyPress");
                }
            }
        }

        public bool EraseOnFailedLogin
        {
            get { return StorageManager.EraseOnFailedLogin; }
            set
            {
                if (StorageManager.EraseOnFailedLogin != value)
                {
                    StorageManager.EraseOnFailedLogin = value;
                    RaisePropertyChanged("EraseOnFailedLogin");
                }
            }
        }

        public bool EraseSettings
        {
            get { return StorageManager.EraseSettings; }
            set
            {
                if (StorageManager.EraseSettings != value)
                {
                    StorageManager.EraseSettings = value;
                    RaisePropertyChanged("EraseSettings");
                }
            }
        }

        /// <summary>
        /// Integer setting with the same pass-through pattern; this view model applies no range
        /// check to it.
        /// </summary>
        public int FailedLoginMaximum
        {
            get { return StorageManager.FailedLoginMaximum; }
            set
            {
                if (StorageManager.FailedLoginMaximum != value)
                {
                    StorageManager.FailedLoginMaximum = value;
                    RaisePropertyChanged("FailedLoginMaximum");
                }
            }
        }

        public bool LoginEscape
        {
            get { return StorageManager.LoginEscape; }
            set
            {
                if (StorageManager.LoginEscape != value)
                {
                    StorageManager.LoginEscape = value;
                    RaisePropertyChanged("LoginEscape");
                }
            }
        }

        public int LoginEscapeTime
        {
            get { return StorageManager.LoginEscapeTime; }
            set
            {
                if (StorageManager.LoginEscapeTime != value)
                {
                    StorageManager.LoginEscapeTime = value;
                    RaisePropertyChanged("LoginEscapeTime");
                }
            }
        }

        public bool LoginRetry
        {
            get { return StorageManager.LoginRetry; }
            set
            {
                if (StorageManager.LoginRetry != value)
                {
                    StorageManager.LoginRetry = value;
                    RaisePropertyChanged("LoginRetry");
                }
            }
        }

        public int LoginRetryMaximum
        {
            get { return StorageManager.LoginRetryMaximum; }
            set
            {
                if (StorageManager.LoginRetryMaximum != value)
                {
                    StorageManager.LoginRetryMaximum = value;
                    RaisePropertyChanged("LoginRetryMaximum");
                }
            }
        }

        /// <summary>
        /// Localized placeholder text for the old-password box. SavePassword and ResetData put it
        /// back, and it is what the box shows between changes.
        /// </summary>
        public string DefaultSecureLogin {
            get { return LanguageManager.GetMessage(Messages.TitleOldPassword); }
        }

        /// <summary>
        /// Localized placeholder for the new-password box; SecurePassword and PasswordStrength
        /// compare against it to tell real input from this text.
        /// </summary>
        public string DefaultSecurePassword
        {
            get { return LanguageManager.GetMessage(Messages.TitleNewPassword); }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even an unchanged one, so that a repeated
        /// request for focus still reaches the view.
        /// </summary>
        public bool PasswordFocus
        {
            get { return _passwordFocus; }
            set
            {
                _passwordFocus = value;
                RaisePropertyChanged("PasswordFocus");
            }
        }

        /// <summary>Gets or sets the secure password.</summary>
        /// <value>The secure password.</value>
        public object SecurePassword
        {
            get { return _securePassword; }
            set
            {
                // The value is stored before it is checked, so null is accepted and simply hides
                // the strength panel.
                _securePassword = value;

                if (_securePassword != null)
                {
                    // Equals compares against the placeholder: any other non-null value shows the
                    // panel (opacity 1), and the placeholder itself hides it.
                    if (!_securePassword.Equals(DefaultSecurePassword))
                    {
                        PasswordPanelOpacity = 1;
                    }
                    else
                    {
                        PasswordPanelOpacity = 0;
                    }
                }
                else
                {
                    PasswordPanelOpacity = 0;
                }
                RaisePropertyChanged("SecurePassword");
            }
        }

        public object SecureLogin
        {
            get { return _secureLogin; }
            set
            {
                // A null value is stored but raises no notification and leaves the check mark and
                // focus as they were.
                _secureLogin = value;
                if (_secureLogin != null)
                {
                    // A verified old password shows the check mark and asks for focus on the
                    // new-password box; SavePasswordCanFire needs that check mark once a login
                    // hash exists.
                    if (SecurityManager.PasswordValid(_secureLogin))
                    {
                        PasswordCheckVisible = Visibility.Visible;
                        PasswordFocus = true;
                    }
                    else
                    {
                        PasswordCheckVisible = Visibility.Hidden;
                        PasswordFocus = false;
                    }
                    RaisePropertyChanged("SecureLogin");
                }
            }
        }

        /// <summary>Gets a message level value pertaining to the strength of the password.</summary>
        /// <value>The password strength.</value>
        public int PasswordStrength
        {
            get { return _passwordStrength; }
            set
            {
                // While SecurePassword is null the incoming strength is dropped entirely: it is
                // not stored, nothing is recomputed and no notification fires.
                if (SecurePassword != null)
                {
                    _passwordStrength = value;

                    if (SecurePassword.Equals(DefaultSecurePassword))
                    {
                        PasswordPanelOpacity = 0;
                    }
                    else
                    {
                        PasswordPanelOpacity = 1;
                    }

                    // Maps a 0–100 strength onto a 36-unit bar and truncates toward zero: 45 gives
                    // 16.2, so 16, and 100 gives 36.
                    PasswordIndicatorWidth = (int)(_passwordStrength * 0.36);

                    // Bands use lower bounds: below 20 is poor, 20–39 low, 40–59 med, 60–79 good,
                    // and 80 or more best. For example, 45 falls in med, and 20 is the lowest
                    // value SavePasswordCanFire accepts.
                    if (_passwordStrength < 20) { PasswordStrengthText = "poor"; }
                    else if (_passwordStrength < 40) { PasswordStrengthText = "low"; }
                    else if (_passwordStrength < 60) { PasswordStrengthText = "med"; }
                    else if (_passwordStrength < 80) { PasswordStrengthText = "good"; }
                    else { PasswordStrengthText = "best"; }
                    // Fires on every accepted assignment, even when the value is unchanged, unlike
                    // the indicator properties below.
                    RaisePropertyChanged("PasswordStrength");
                }
            }
        }

        public int PasswordIndicatorWidth
        {
            get { return _passwordIndicatorWidth; }
            set
            {
                if (_passwordIndicatorWidth != value)
                {
                    _passwordIndicatorWidth = value;
                    RaisePropertyChanged("PasswordIndicatorWidth");
                }
            }
        }

        public int PasswordPanelOpacity
        {
            get { return _passwordPanelOpacity; }
            set
            {
                if (_passwordPanelOpacity != value)
                {
                    _passwordPanelOpacity = value;
                    RaisePropertyChanged("PasswordPanelOpacity");
                }
            }
        }

        public string PasswordStrengthText
        {
            get { return _passwordStrengthText; }
            set
            {
                if (_passwordStrengthText != value)
                {
                    _passwordStrengthText = value;
                    RaisePropertyChanged("PasswordStrengthText");
                }
            }
        }

        public Visibility PasswordCheckVisible
        {
            get { return _passwordCheckVisible; }
            set
            {
                if (_passwordCheckVisible != value)
                {
                    _passwordCheckVisible = value;
                    RaisePropertyChanged("PasswordCheckVisible");
                }
            }
        }

        /// <summary>
        /// Pass-through to the stored Ciphers choice used as the random engine setting.
        /// </summary>
        public Ciphers RandomEngine
        {
            get { return StorageManager.RandomEngine; }
            set
            {
                if (StorageManager.RandomEngine != value)
                {
                    StorageManager.RandomEngine = value;
                    RaisePropertyChanged("RandomEngine");
                }
            }
        }

        public bool RestrictUserAccess
        {
            get { return StorageManager.RestrictUserAccess; }
            set
            {
                if (StorageManager.RestrictUserAccess != value)
                {
                    // Turning restriction on first records the current identity as
                    // InstallerIdentity and then sets the flag; turning it off leaves the stored
                    // identity as it is.
                    if (value) { StorageManager.InstallerIdentity = SecurityManager.GetIdentity; }
                    StorageManager.RestrictUserAccess = value;
                    RaisePropertyChanged("RestrictUserAccess");
                }
            }
        }

        public bool StoreOnRemovable
        {
            get { return StorageManager.StoreOnRemovable; }
            set
            {
                if (StorageManager.StoreOnRemovable != value)
                {
                    StorageManager.StoreOnRemovable = value;
                    RaisePropertyChanged("StoreOnRemovable");
                }
            }
        }

        #endregion

        /// <summary>
        /// Private and without change notification, since only GetMessage reads it.
        /// </summary>
        private CommandTags CommandTag
        {
            get { return _commandTag; }
            set { _commandTag = value; }
        }

        /// <summary>
        /// Bound by the SmartBox to choose between a tooltip error and an animate-only display;
        /// GetMessage sets it before returning a message.
        /// </summary>
        public SmartBox.ErrorDisplays SmartBoxErrorDisplay
        {
            get { return _smartBoxErrorDisplay; }
            set
            {
                if (_smartBoxErrorDisplay != value)
                {
                    _smartBoxErrorDisplay = value;
                    RaisePropertyChanged("SmartBoxErrorDisplay");
                }
            }
        }

        public SmartBox.MessageStyles SmartBoxMessageStyle
        {
            get { return _smartBoxMessageStyle; }
            set
            {
                if (_smartBoxMessageStyle != value)
                {
                    _smartBoxMessageStyle = value;
                    RaisePropertyChanged("SmartBoxMessageStyle");
                }
            }
        }

        public double SmartBoxResetTime
        {
            get { return _smartBoxResetTime; }
            set
            {
                if (_smartBoxResetTime != value)
                {
                    _smartBoxResetTime = value;
                    RaisePropertyChanged("SmartBoxResetTime");
                }
            }
        }

        /// <summary>
        /// Fixed identifier for this page.
        /// </summary>
        public string Name
        {
            get { return "Security"; }
        }

        #region IViewModelInterface

        /// <summary>
        /// Runs ResetData(Reset) only if no other Loaded call holds the shared flag; a call that
        /// finds the flag taken returns without resetting.
        /// </summary>
        void IViewModelInterface.Loaded()
        {
            if (0 == Interlocked.Exchange(ref _Locked, 1))
            {
                try
                {
                    ResetData(CommandTags.Reset);
                }
                finally
                {
                    // Placed in finally so that an exception from ResetData cannot leave the flag
                    // at 1 and block every later Loaded.
                    Interlocked.Exchange(ref _Locked, 0);
                }
            }
        }

        public ApplicationViewModel MainViewModel
        {
            // Casts the main window's DataContext; the result is null when that context is not
            // set.
            get { return ((ApplicationViewModel)System.Windows.Application.Current.MainWindow.DataContext); }
        }

        /// <summary>
        /// Explicit interface member with an empty body; password fields are cleared through Loaded
        /// instead.
        /// </summary>
        void IViewModelInterface.Reset()
        { }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the save password command.
        /// </summary>
        public ICommand SavePasswordCommand
        {
            get
            {
                // Created once and then reused. RelayCommand ties CanExecuteChanged to
                // CommandManager.RequerySuggested, so CanSavePassword is rechecked whenever WPF
                // requeries commands.
                if (_savePasswordCommand == null)
                {
                    _savePasswordCommand = new RelayCommand(param => this.SavePassword(), param => this.CanSavePassword);
                }
                return _savePasswordCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can save password.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can save password; otherwise, <c>false</c>.
        /// </value>
        public bool CanSavePassword
        {
            get
            {
                return this.SavePasswordCanFire();
            }
        }

        public void SavePassword()
        {
            // The hash must be taken before the next line replaces SecurePassword with the
            // placeholder text.
            Managers.StorageManager.LoginHash = Managers.SecurityManager.GenerateKeyHash(this.SecurePassword);
            // Restoring the placeholders hides the strength panel through the SecurePassword
            // setter, and the explicit opacity of 0 below keeps SavePasswordCanFire false until
            // new input arrives.
            this.SecurePassword = DefaultSecurePassword;
            this.SecureLogin = DefaultSecureLogin;
            this.PasswordPanelOpacity = 0;
            // Logs the localized LoginReset message once the new hash is stored.
            Logger.Message(LanguageManager.GetMessage(Messages.LoginReset));
        }

        /// <summary>
        /// Determines whether [can fire save password].
        /// </summary>
        private bool SavePasswordCanFire()
        {
            // Saving needs a strength of at least 20 (the "low" band or higher), a visible panel
            // and, once a login password is set, the check mark that SecureLogin shows when the
            // old password verifies. Opacity is zero while the new-password box holds its
            // placeholder text, so the placeholder itself can never be saved.
            return (this.PasswordStrength >= 20 && this.PasswordPanelOpacity > 0 &&
                (this.PasswordCheckVisible == Visibility.Visible || string.IsNullOrEmpty(StorageManager.LoginHash)));
        }

        #endregion        

        #region IDataErrorInfo

        public string Error
        {
            // No object-level error; all messages are reported per column through the indexer.
            get { return string.Empty; }
        }

        /// <summary>
        /// WPF validation calls this for each bound property name; a message is consumed by the
        /// read, so a later read of the same name returns an empty string.
        /// </summary>
        public string this[string ColumnName]
        {
            get
            {
                return GetMessage(ColumnName);
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <returns></returns>
        private string GetMessage(string ColumnName)
        {
            string info = string.Empty;
            if (Errors.ContainsKey(ColumnName))
            {
                // Setting 0 and then 3 forces a change notification even when the value is already
                // 3, so the SmartBox restarts its timer for each new message.
                SmartBoxResetTime = 0;
                SmartBoxResetTime = 3;
                info = Errors[ColumnName];
                // A Success tag turns the message into an animated success notice; any other tag
                // shows it as an error tooltip.
                if (CommandTag == CommandTags.Success)
                {
                    SmartBoxErrorDisplay = SmartBox.ErrorDisplays.AnimateOnly;
                    SmartBoxMessageStyle = SmartBox.MessageStyles.Success;
                }
                else
                {
                    SmartBoxErrorDisplay = SmartBox.ErrorDisplays.ToolTip;
                    SmartBoxMessageStyle = SmartBox.MessageStyles.Error;
                }
                // Puts the tag back to Waiting, so the next message is styled as an error unless
                // the tag is set to Success again.
                CommandTag = CommandTags.Waiting;
            }

            // Each read removes the column's own message, so it is shown at most once and the
            // messages of other columns wait for their own reads.
            if (Errors.Count > 0)
            {
                Errors.Remove(ColumnName);
            }

            // An empty string tells WPF that the column has no error.
            return info;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets the data.
        /// </summary>
        /// <param name="currentTask">The current task.</param>
        private void ResetData(CommandTags currentTask)
        {
            // Reset and Storage both restore the two placeholder texts; any other tag leaves the
            // fields as they are.
            switch (currentTask)
            {
                case CommandTags.Reset:
                    this.SecurePassword = DefaultSecurePassword;
                    this.SecureLogin = DefaultSecureLogin;
                    break;
                case CommandTags.Storage:
                    this.SecurePassword = DefaultSecurePassword;
                    this.SecureLogin = DefaultSecureLogin;
                    break;
            }
        }

        #endregion
    }
}
