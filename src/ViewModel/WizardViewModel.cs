/*
 * Drives the first-run wizard screen. Three boolean flags record which wizard pages are shown, and
 * the Forward and Backward commands step through the pages by flipping the introduction and
 * features flags in a fixed order. The password area turns a strength score into a bar width, a
 * text rating and panel visibility, and SavePassword stores a hash of the password through
 * StorageManager. Choosing a security level writes one preset of StorageManager settings, and the
 * finish command stays disabled until a login hash exists, then asks the main view model to show
 * the home page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Applications.VPad.State;

namespace MimeTec.Applications.VPad.ViewModel
{
    /// <summary>
    /// VPad ViewModel.
    /// </summary>
    public sealed class WizardViewModel : ViewModelBase, IViewModelInterface, IDataErrorInfo
    {
        #region Fields

        //animation
        bool _animateFeatures;
        bool _animateIntroduction;
        bool _animateSettings;
        
        //properties
        object _securePassword;
        /// <summary>
        /// Strength is treated as a 0 to 100 score: 100 scales to a bar width of 36, and the rating
        /// thresholds sit at steps of 20.
        /// </summary>
        int _passwordStrength;
        int _passwordIndicatorWidth;
        /// <summary>
        /// This class only ever sets it to 0 or 1; several setters and SavePassword write it, and
        /// SavePasswordCanFire reads it as the visibility gate.
        /// </summary>
        int _passwordPanelOpacity;
        string _passwordStrengthText = string.Empty;
        SecurityLevels _securityLevel;

        #endregion        

        #region Properties

        /// <summary>
        /// Each flag setter notifies only on an actual change, so a redundant assignment from a
        /// command triggers no animation update.
        /// </summary>
        public bool AnimateFeatures
        {
            get { return _animateFeatures; }
            set
            {
                if (_animateFeatures != value)
                {
                    _animateFeatures = value;
                    RaisePropertyChanged("AnimateFeatures");
                }
            }
        }

        public bool AnimateIntroduction
        {
            get { return _animateIntroduction; }
            set
            {
                if (_animateIntroduction != value)
                {
                    _animateIntroduction = value;
                    RaisePropertyChanged("AnimateIntroduction");
                }
            }
        }

        public bool AnimateSettings
        {
            get { return _animateSettings; }
            set
            {
                if (_animateSettings != value)
                {
                    _animateSettings = value;
                    RaisePropertyChanged("AnimateSettings");
                }
            }
        }

        /// <summary>
        /// Localized placeholder text. A SecurePassword equal to it counts as no real password,
        /// which hides the strength panel and so blocks saving.
        /// </summary>
        public static string DefaultPassword
        {
            get { return LanguageManager.GetMessage(Messages.TitleNewPassword); }
        }

        /// <summary>
        /// Stores a value indicating the users real password.
        /// </summary>
        public Object SecurePassword
        {
            get { return _securePassword; }
            set
            {
                // Opacity is updated before the field, so handlers of the opacity change still see
                // the old password. Unlike the other setters, this one notifies even when the
                // value is unchanged.
                if (value != null)
                    PasswordPanelOpacity = 1;
                else
                    PasswordPanelOpacity = 0;
                _securePassword = value;
                RaisePropertyChanged("SecurePassword");
            }
        }

        public int PasswordStrength
        {
            get { return _passwordStrength; }
            set
            {
                // While SecurePassword is null the incoming score is dropped without any
                // notification, so the displayed strength keeps its last accepted value.
                if (SecurePassword != null)
                {
                    _passwordStrength = value;
                    // Object.Equals is used, so only a string matching the placeholder hides the
                    // panel; any other value, including a password object that is not a string,
                    // shows it.
                    if(SecurePassword.Equals(DefaultPassword))
                        PasswordPanelOpacity = 0;
                    else
                    PasswordPanelOpacity = 1;
                    //scale to a width of 36
                    PasswordIndicatorWidth = (int)(_passwordStrength * 0.36);
                    // The width cast truncates: a score of 55 gives 19.8 and a width of 19, and
                    // 100 gives 36. Ratings are below 20 poor, 20 to 39 low, 40 to 59 med, 60 to
                    // 79 good, and 80 or more best; 45 gives med and a negative score gives poor.
                    if (_passwordStrength < 20)
                        PasswordStrengthText = "poor";
                    else if (_passwordStrength < 40)
                        PasswordStrengthText = "low";
                    else if (_passwordStrength < 60)
                        PasswordStrengthText = "med";
                    else if (_passwordStrength < 80)
                        PasswordStrengthText = "good";
                    else if (_passwordStrength >= 80)
                        PasswordStrengthText = "best";
                    // Raised on every accepted assignment, even when the score has not changed.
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

        public SecurityLevels SecurityLevel
        {
            get { return _securityLevel; }
            set
            {
                if (_securityLevel != value)
                {
                    _securityLevel = value;
                    // The preset is written only when the level changes, so assigning the value
                    // already held, including the field's initial default, writes no settings.
                    SetSecurityLevel(value);
                    RaisePropertyChanged("SecurityLevel");
                }
            }
        }

        #endregion

        #region IViewModelInterface Impl

        /// <summary>
        /// Get the name of this viewmodel.
        /// </summary>
        public string Name
        {
            get { return "Wizard"; }
        }

        /// <summary>
        /// Called from the View on Loaded event.
        /// </summary>
        void IViewModelInterface.Loaded() { }

        /// <summary>
        /// Get the singleton main viewmodel that holds the viewmodels and the navigation logic.
        /// </summary>
        public static ApplicationViewModel MainViewModel
        {
            get
            {
                // Casts the main window's DataContext, so it assumes that context is an
                // ApplicationViewModel; the cast throws if it is any other type.
                return (ApplicationViewModel)System.Windows.Application.Current.MainWindow.DataContext;
            }
        }

        /// <summary>
        ///  Clean our viewmodel's resources
        /// </summary>
        void IViewModelInterface.Reset() { }

        #endregion

        #region Set Security Level

        /// <summary>
        /// High turns on probe detection, every erase option, all encryption, login and login
        /// escape. Medium keeps encryption and login but erases only keys and has no erase
        /// triggers. Low also drops encryption and login and still keeps EraseKeys. All three set
        /// FailedLoginMaximum to 3, and any other level writes nothing.
        /// </summary>
        void SetSecurityLevel(SecurityLevels Level)
        {
            switch (Level)
            {
                case SecurityLevels.High:
                    //enable probe response
                    StorageManager.EnableProbeDetection = true;
                    StorageManager.EraseOnKeyPress = true;
                    StorageManager.EraseOnCommand = true;
                    StorageManager.EraseOnFailedLogin = true;
                    StorageManager.FailedLoginMaximum = 3;
                    StorageManager.EraseKeys = true;
                    StorageManager.EraseSettings = true;
                    StorageManager.EraseLogs = true;
                    StorageManager.EncryptProfiles = true;
                    StorageManager.EncryptSettings = true;
                    StorageManager.EncryptLogs = true;
                    StorageManager.EnableLogin = true;
                    StorageManager.LoginEscape = true;
                    break;
                case SecurityLevels.Medium:
                    StorageManager.EnableProbeDetection = false;
                    StorageManager.EraseOnKeyPress = false;
                    StorageManager.EraseOnCommand = false;
                    StorageManager.EraseOnFailedLogin = false;
                    StorageManager.FailedLoginMaximum = 3;
                    StorageManager.EraseKeys = true;
                    StorageManager.EraseSettings = false;
                    StorageManager.EraseLogs = false;
                    StorageManager.EncryptProfiles = true;
                    StorageManager.EncryptSettings = true;
                    StorageManager.EncryptLogs = true;
                    StorageManager.EnableLogin = true;
                    StorageManager.LoginEscape = false;
                    break;
                case SecurityLevels.Low:
                    StorageManager.EnableProbeDetection = false;
                    StorageManager.EraseOnKeyPress = false;
                    StorageManager.EraseOnCommand = false;
                    StorageManager.EraseOnFailedLogin = false;
                    StorageManager.FailedLoginMaximum = 3;
                    StorageManager.EraseKeys = true;
                    StorageManager.EraseSettings = false;
                    StorageManager.EraseLogs = false;
                    StorageManager.EncryptProfiles = false;
                    StorageManager.EncryptSettings = false;
                    StorageManager.EncryptLogs = false;
                    StorageManager.EnableLogin = false;
                    StorageManager.LoginEscape = false;
                    break;
            }
        }

        #endregion

        #region Commands

        RelayCommand _backwardCommand;
        /// <summary>
        /// Returns a command that moves the wizard one page back
        /// </summary>
        public ICommand BackwardCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance; its can-execute check reads the flags afresh each time. The other
                // commands follow the same pattern.
                if (_backwardCommand == null)
                    _backwardCommand = new RelayCommand(param => this.Backward(), param => this.CanGoBackward);
                return _backwardCommand;
            }
        }

        /// <summary>
        /// True if the backward command is allowed to fire
        /// </summary>
        private bool CanGoBackward
        {
            get
            {
                return BackwardCanFire();
            }
        }

        /// <summary>
        /// Steps back one page. With both flags set, clearing features returns to the introduction
        /// page; with only introduction set, clearing it returns to the start, where
        /// BackwardCanFire becomes false.
        /// </summary>
        void Backward()
        {
            if (AnimateFeatures)
                AnimateFeatures = false;
            else
                AnimateIntroduction = false;
        }

        bool BackwardCanFire()
        {
            return AnimateFeatures || AnimateIntroduction;
        }

        RelayCommand _forwardCommand;
        /// <summary>
        /// Returns a command that moves the wizard one page forward
        /// </summary>
        public ICommand ForwardCommand
        {
            get
            {
                if (_forwardCommand == null)
                    _forwardCommand = new RelayCommand(param => this.Forward(), param => this.CanGoForward);
                return _forwardCommand;
            }
        }

        /// <summary>
        /// True if the forward command is allowed to fire
        /// </summary>
        private bool CanGoForward
        {
            get
            {
                return ForwardCanFire();
            }
        }

        void Forward()
        {
            // From the start, with both flags false, the first Forward sets introduction and the
            // second sets features, after which ForwardCanFire is false. These commands never
            // change AnimateSettings.
            if (AnimateIntroduction)
                AnimateFeatures = true;
            else
                AnimateIntroduction = true;
        }

        /// <summary>
        /// Determines if the forward command is allowed to fire.
        /// </summary>
        bool ForwardCanFire()
        {
            return !AnimateFeatures;
        }

        RelayCommand _finishWizardCommand;
        /// <summary>
        /// Returns a command that finishes the wizard
        /// </summary>
        public ICommand FinishWizardCommand
        {
            get
            {
                if (_finishWizardCommand == null)
                    _finishWizardCommand = new RelayCommand(param => this.FinishWizard(), param => this.CanFinishWizard);
                return _finishWizardCommand;
            }
        }

        /// <summary>
        /// True if the finish wizard command is allowed to fire
        /// </summary>
        private bool CanFinishWizard
        {
            get
            {
                // The finish button stays disabled until a non-empty login hash has been stored,
                // for example by SavePassword.
                return !string.IsNullOrEmpty(StorageManager.LoginHash);
            }
        }

        void FinishWizard()
        {
            MainViewModel.ChangeViewRequest("HomePage");
        }

        RelayCommand _savePasswordCommand;
        /// <summary>
        /// Returns a command that saves the login password
        /// </summary>
        public ICommand SavePasswordCommand
        {
            get
            {
                if (_savePasswordCommand == null)
                    _savePasswordCommand = new RelayCommand(param => this.SavePassword(), param => this.CanSavePassword);
                return _savePasswordCommand;
            }
        }

        /// <summary>
        /// True if the save password command is allowed to fire
        /// </summary>
        private bool CanSavePassword
        {
            get
            {
                return SavePasswordCanFire();
            }
        }

        void SavePassword()
        {
            // The hash is computed before the password is cleared. A string password is replaced
            // by the placeholder, which the setter turns into opacity 1, so opacity is then forced
            // back to 0; this hides the panel and disables saving until a real password's strength
            // is set again.
            StorageManager.LoginHash = SecurityManager.GenerateKeyHash(SecurePassword);
            if (SecurePassword.GetType().Equals(typeof(string)))
                SecurePassword = DefaultPassword;
            else
                SecurePassword = null;
            PasswordPanelOpacity = 0;
            Logger.Message(LanguageManager.GetMessage(Messages.LoginReset));
        }

        /// <summary>
        /// Determines if the save password command is allowed to fire.
        /// </summary>
        /// <returns></returns>
        bool SavePasswordCanFire()
        {
            // Saving needs at least a low rating, a score of 20 or more, and a visible panel. A
            // score of 19, or a password equal to the placeholder, keeps saving disabled.
            return PasswordStrength >= 20 && PasswordPanelOpacity > 0;
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error
        {
            // Both IDataErrorInfo members return empty strings, so bindings that validate through
            // this interface never see an error.
            get { return string.Empty; }
        }

        public string this[string columnName]
        {
            get { return string.Empty; }
        }

        #endregion
    }
}
