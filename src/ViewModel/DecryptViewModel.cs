/*
 * Drives the decrypt screen: the user picks an encrypted input, a key file when the input does not
 * identify its own key, and an output location, then runs decryption. Browsing works by setting
 * DialogType, DialogSearchString, DialogTag, CommandTag and AnimateDialog; the view writes back
 * DialogFullPath and DialogCancelled, and the DialogCancelled setter routes the result by
 * CommandTag. The path setters validate through CryptoManager and record failures in a per-column
 * queue that the IDataErrorInfo indexer hands out once each. A failure also puts the field back to
 * its localized placeholder text, which doubles as the "nothing chosen" marker. DecryptFile
 * resolves the key, calls CryptoManager.Decrypt and finishes with Reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using static MimeTec.Applications.VPad.Controls.SmartBox;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Controls.MultiBrowse;
using MimeTec.Libraries.CryptoEngine.Factory;

namespace MimeTec.Applications.VPad.ViewModel
{
    public sealed class DecryptViewModel : ViewModelBase, IViewModelInterface, System.ComponentModel.IDataErrorInfo
    {
        #region Columns
        /// <summary>
        /// Member names become the keys of Errors through ToString, and they equal the bound
        /// property names InputPath, OutputPath and KeyPath, so renaming one detaches its errors
        /// from that property.
        /// </summary>
        private enum Columns
        {
            InputPath,
            OutputPath,
            KeyPath
        }
        #endregion

        #region CommandTags
        /// <summary>
        /// LoadKey, LoadEncrypted and LoadOutput tell the DialogCancelled setter which field a
        /// closed dialog belongs to. Success makes the next read error message styled as a success,
        /// and Waiting is set once a message has been read.
        /// </summary>
        private enum CommandTags
        {
            Decrypt,
            Dialog,
            LoadEncrypted,
            LoadOutput,
            LoadKey,
            Pending,
            Reset,
            Success,
            Waiting
        }
        #endregion

        #region Control Variables
        private bool _controlsEnabled = true;
        private CommandTags _commandTag = CommandTags.Dialog;

        private bool _animateDialog = false;
        private bool _animateKeyDialog = false;
        private bool _dialogCancelled;
        private string _dialogFullPath = string.Empty;
        private string _dialogSearchString = "*.vkey";
        private string _dialogTag = string.Empty;
        private string _dialogText = string.Empty;
        private Browsers _dialogType = Browsers.Path;

        /// <summary>
        /// At most one queued message per column: AddError ignores a second message while the first
        /// is still unread.
        /// </summary>
        private Dictionary<string, string> Errors = new Dictionary<string, string> ();
        /// <summary>
        /// Every path starts as its localized title, which the code compares against the Default
        /// properties to mean "not chosen".
        /// </summary>
        private string _inputPath = LanguageManager.GetMessage(Messages.TitleEncryptedPath);
        /// <summary>
        /// Static, so the reentrancy guard in Loaded is shared by all instances of this class.
        /// </summary>
        private static long _Locked;
        private bool _messageKeyExists = false;
        private string _outputPath = LanguageManager.GetMessage(Messages.TitleDecryptedPath);
        private string _profilePath = LanguageManager.GetMessage(Messages.TitleImportPath);

        private ErrorDisplays _smartBoxErrorDisplay = ErrorDisplays.ToolTip;
        private MessageStyles _smartBoxMessageStyle;
        private double _smartBoxResetTime;
        #endregion

        #region Control Properties
        /// <summary>
        /// Only a real change acts: opening a dialog disables the screen and the main toolbar
        /// through ControlsEnabled, and closing it enables them again.
        /// </summary>
        public bool AnimateDialog
        {
            get { return _animateDialog; }
            set 
            { 
                if (_animateDialog != value) 
                { 
                    _animateDialog = value;

                    // disable controls if necessary
                    ControlsEnabled = !value;

                    // inform subscribers
                    RaisePropertyChanged("AnimateDialog"); 
                } 
            }
        }

        public bool AnimateKeyDialog
        {
            get { return _animateKeyDialog; }
            set
            {
                if (_animateKeyDialog != value)
                {
                    _animateKeyDialog = value;

                    RaisePropertyChanged("AnimateKeyDialog");
                }
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment pushes the value to the main toolbar and
        /// raises a notification.
        /// </summary>
        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set 
            { 
                _controlsEnabled = value;

                // inform MainViewModel
                MainViewModel.ToolbarEnabled = value;

                // inform subscribers
                RaisePropertyChanged("ControlsEnabled"); 
            }
        }

        /// <summary>
        /// The view sets this when a dialog closes. The routing below runs on every assignment,
        /// even an unchanged one, and it also runs when Reset sets it to true.
        /// </summary>
        public bool DialogCancelled
        {
            get { return _dialogCancelled; }
            set
            {
                if (_dialogCancelled != value)
                {
                    _dialogCancelled = value;

                    // inform subscribers
                    RaisePropertyChanged("DialogCancelled");
                }
                // set dialog animation off
                AnimateDialog = false;

                // An accepted dialog hands DialogFullPath to the field chosen by CommandTag, and
                // that field's setter then validates it.
                if (!_dialogCancelled)
                {
                    #region Load Profile Path
                    if (CommandTag == CommandTags.LoadKey)
                    {
                        KeyPath = DialogFullPath;
                    }
                    #endregion
                    #region Load Encrypted Path
                    else if (CommandTag == CommandTags.LoadEncrypted)
                    {
                        InputPath = DialogFullPath;
                    }
                    #endregion
                    #region Load Output Path
                    else if (CommandTag == CommandTags.LoadOutput)
                    {
                        // check for valid output filename
                        string outputPath = GetOutputPath(InputPath);
                        // GetOutputPath returns an empty string when no extension can be found for
                        // the input, and in that case the previous output path is kept.
                        if (!string.IsNullOrEmpty(outputPath))
                        {
                            OutputPath = outputPath;
                        }
                    }
                    #endregion
                }
                else
                {
                    #region Cancel Profile Path
                    if (CommandTag == CommandTags.LoadKey)
                    {
                        // Putting back the placeholder makes EvaluateKeyPath return false, so
                        // MessageKeyExists becomes false, but only if the path actually changes.
                        KeyPath = LanguageManager.GetMessage(Messages.TitleImportPath);
                    }
                    #endregion
                    #region Cancel Input Path
                    else if (CommandTag == CommandTags.LoadEncrypted)
                    {
                        // Cancelling the input browse clears both input and output and hides the
                        // key prompt, because the output depends on the input.
                        InputPath = LanguageManager.GetMessage(Messages.TitleEncryptedPath);
                        OutputPath = LanguageManager.GetMessage(Messages.TitleDecryptedPath);

                        AnimateKeyDialog = false;
                    }
                    #endregion
                    #region Cancel Output Path
                    else if (CommandTag == CommandTags.LoadOutput)
                    {
                        // A previously chosen output is kept only if its directory still exists; a
                        // placeholder has no such directory and is reset to the default.
                        if (!Directory.Exists(Path.GetDirectoryName(OutputPath)))
                        {
                            OutputPath = DefaultOutputPath;
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// For the output browse (Browsers.Path) this holds a directory, which GetOutputPath joins
        /// with the input's file name.
        /// </summary>
        public string DialogFullPath
        {
            get { return _dialogFullPath; }
            set 
            { 
                if (_dialogFullPath != value) 
                { 
                    _dialogFullPath = value;

                    // inform subscribers
                    RaisePropertyChanged("DialogFullPath"); 
                } 
            }
        }

        public string DialogSearchString
        {
            get { return _dialogSearchString; }
            set 
            { 
                if (_dialogSearchString != value) 
                { 
                    _dialogSearchString = value;

                    // inform subscribers
                    RaisePropertyChanged("DialogSearchString"); 
                } 
            }
        }

        public string DialogText
        {
            get { return _dialogText; }
            set 
            { 
                if (_dialogText != value) 
                { 
                    _dialogText = value; 
                    
                    // inform subscribers
                    RaisePropertyChanged("DialogText"); 
                } 
            }
        }

        public string DialogTag
        {
            get { return _dialogTag; }
            set 
            { 
                if (_dialogTag != value) 
                { 
                    _dialogTag = value;
                    
                    // inform subscribers
                    RaisePropertyChanged("DialogTag"); 
                } 
            }
        }

        public Browsers DialogType
        {
            get { return _dialogType; }
            set { if (_dialogType != value) { _dialogType = value; RaisePropertyChanged("DialogType"); } }
        }

        /// <summary>
        /// Private and without notification; it only records which dialog or outcome is current.
        /// </summary>
        private CommandTags CommandTag
        {
            get { return this._commandTag; }
            set { this._commandTag = value; }
        }

        public string DefaultInputPath
        {
            get { return LanguageManager.GetMessage(Messages.TitleEncryptedPath); }
        }

        /// <summary>
        /// Order matters: the value is stored and validated, the input is checked for a key it
        /// names itself, the output is filled, and the key prompt is shown only when no such key
        /// was found. A validation failure calls AddError, which re-enters this setter with the
        /// placeholder, so the field ends as the placeholder and both calls raise InputPath.
        /// </summary>
        public string InputPath
        {
            get { return _inputPath; }
            set 
            { 
                if (_inputPath != value) 
                { 
                    _inputPath = value;

                    if (EvaluateInputPath())
                    {
                        // The assignment stores CryptoManager's answer in MessageKeyExists and
                        // tests it in one step.
                        if (MessageKeyExists = CryptoManager.MessageKeyExists(InputPath))
                        {
                            // set output path 
                            OutputPath = ProcessOutputPath(InputPath);
                        }

                        // When the input does not name its key, the key dialog animation prompts
                        // the user to pick a key file.
                        AnimateKeyDialog = !MessageKeyExists;
                    }

                    RaisePropertyChanged("InputPath"); 
                } 
            }
        }

        /// <summary>
        /// The placeholder and empty input return false without recording an error. A real path
        /// must be readable and longer than the message header: with a header of H bytes, a file of
        /// exactly H bytes fails and one of H+1 bytes passes.
        /// </summary>
        private bool EvaluateInputPath()
        {
            // if input is not default, and input path is not null
            if (!string.IsNullOrEmpty(InputPath) && !InputPath.Equals(DefaultInputPath))
            {
                // is file corrupted?
                if (!CryptoManager.FileCanRead(InputPath))
                    AddError(Columns.InputPath, LanguageManager.GetMessage(Messages.ErrorFileReadOnly));
                // is file minimally sized?
                else if (CryptoManager.FileGetSize(InputPath) < MessageHeader.HeaderSize() + 1)
                    AddError(Columns.InputPath, LanguageManager.GetMessage(Messages.ErrorFileCorrupted));
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Written by both the InputPath setter (the input names its key) and the KeyPath setter (a
        /// valid key file was chosen); the last writer decides.
        /// </summary>
        private bool MessageKeyExists
        {
            get { return _messageKeyExists; }
            set { _messageKeyExists = value; }
        }

        public string DefaultOutputPath
        {
            get { return LanguageManager.GetMessage(Messages.TitleDecryptedPath); }
        }

        public string OutputPath
        {
            get { return _outputPath; }
            // The notification is raised before validation; a failed check in EvaluateOutputPath
            // resets the value to the default through AddError, which re-enters this setter.
            set { if (_outputPath != value) { _outputPath = value; RaisePropertyChanged("OutputPath"); EvaluateOutputPath(); } }
        }

        /// <summary>
        /// Checks stop at the first failure: the output directory must exist, then it must allow
        /// creating files, then the drive must have room, which CryptoManager judges from both the
        /// output and input paths.
        /// </summary>
        private void EvaluateOutputPath()
        {
            // if output is not default, and output path is not null
            if (!string.IsNullOrEmpty(OutputPath) && !OutputPath.Equals(DefaultOutputPath))
            {
                // output directory valid
                if (!CryptoManager.DirectoryExists(CryptoManager.DirectoryGetPath(OutputPath)))
                    AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.ErrorDirectoryExists));
                // output directory has write permissions
                else if (!CryptoManager.DirectoryCanCreate(CryptoManager.DirectoryGetPath(OutputPath)))
                    AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.ErrorDirectoryReadOnly));
                // drive has room for output
                else if (!CryptoManager.DriveHasSpace(OutputPath, InputPath))
                    AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.ErrorDriveNoSpace));
            }
        }

        /// <summary>
        /// The parameter and the local variable hide the properties of the same name, so this only
        /// computes a path and never sets the bound OutputPath. It returns the placeholder unless a
        /// key is known and an extension is found.
        /// </summary>
        private string ProcessOutputPath(string InputPath)
        {
            string OutputPath = DefaultOutputPath;

            if (MessageKeyExists)
            {
                // set output
                string extension = GetExtension(InputPath);
                if (!string.IsNullOrEmpty(extension) && InputPath.Contains(".venc"))
                {
                    // The last five characters, the length of ".venc", are dropped and the
                    // recovered extension appended: "C:\docs\report.venc" with ".pdf" becomes
                    // "C:\docs\report.pdf", and a unique name is used if that file already exists.
                    OutputPath = InputPath.Substring(0, InputPath.Length - ".venc".Length) + extension;
                    if (CryptoManager.FileExists(OutputPath))
                    {
                        OutputPath = CryptoManager.FileGetUniqueName(OutputPath);
                    }
                }
            }

            return OutputPath;
        }

        public string DefaultKeyPath
        {
            get { return LanguageManager.GetMessage(Messages.TitleImportPath); }
        }

        /// <summary>
        /// A valid key fills in the output only while it is still the placeholder, so an output the
        /// user already chose is not replaced.
        /// </summary>
        public string KeyPath
        {
            get { return _profilePath; }
            set 
            { 
                if (_profilePath != value) 
                { 
                    _profilePath = value;
                    // evaluate the profile
                    MessageKeyExists = EvaluateKeyPath();
                    // if key is valid, and output is default
                    if (MessageKeyExists && OutputPath.Equals(DefaultOutputPath))
                    {
                        // set the output path
                        OutputPath = ProcessOutputPath(InputPath);
                    }
                    
                    RaisePropertyChanged("KeyPath"); 
                } 
            }
        }

        /// <summary>
        /// The placeholder and empty paths return false without an error. A real path must exist
        /// and have a valid key header, then must match the input file; either failure records an
        /// error, and AddError resets KeyPath to the placeholder.
        /// </summary>
        private bool EvaluateKeyPath()
        {
            // if valid
            if (!string.IsNullOrEmpty(KeyPath) && !KeyPath.Equals(DefaultKeyPath))
            {
                // profile exists and imports
                if (!CryptoManager.FileExists(KeyPath) || !CryptoManager.IsValidKeyHeader(KeyPath))
                {
                    AddError(Columns.KeyPath, LanguageManager.GetMessage(Messages.ErrorKeyCorrupted));
                }
                // user must own the key
                else if (!CryptoManager.IsMatchingKey(InputPath, KeyPath))
                {
                    AddError(Columns.KeyPath, LanguageManager.GetMessage(Messages.ErrorKeyNotCreator));
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads CryptoManager's progress object, which DecryptFile and PreloadProgress fill in and
        /// reset.
        /// </summary>
        public ProgressData Progress
        {
            get { return CryptoManager.Progress; }
        }

        public ErrorDisplays SmartBoxErrorDisplay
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

        public MessageStyles SmartBoxMessageStyle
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

        public string FooterText
        {
            get { return MainViewModel.FooterText; }
            set { MainViewModel.FooterText = value; }
        }

        #endregion

        #region IViewModelInterface

        /// <summary>
        /// Hides the base member with a fixed name.
        /// </summary>
        public new string Name
        {
            get { return ("Decrypt"); }
        }

        void IViewModelInterface.Loaded()
        {
            // Exchange returns the old value, so only a caller that turns 0 into 1 runs Reset; a
            // call made while the flag is 1, from any instance, does nothing. The finally block
            // clears the flag even if Reset throws.
            if ((0 == System.Threading.Interlocked.Exchange(ref _Locked, 1)))
                try
                {
                    Reset();
                }
                finally
                {
                    System.Threading.Interlocked.Exchange(ref _Locked, 0);
                }
        }

        public ApplicationViewModel MainViewModel
        {
            // Looked up again on every access from the main window's DataContext, so it needs that
            // window to exist with an ApplicationViewModel as its context.
            get { return (ApplicationViewModel)Application.Current.MainWindow.DataContext; }
        }

        /// <summary>
        /// The explicit interface member does nothing; Loaded calls the private Reset further down.
        /// </summary>
        void IViewModelInterface.Reset()
        {
        }
        #endregion

        #region DecryptFile Command

        private RelayCommand _decryptFileCommand;
        /// <summary>
        /// Created on first access; the second delegate lets the command ask DecryptCanFire whether
        /// the button is enabled.
        /// </summary>
        public System.Windows.Input.ICommand DecryptFileCommand
        {
            get
            {
                if (_decryptFileCommand == null)
                    _decryptFileCommand = new RelayCommand(param => this.DecryptFile(), param => this.CanDecryptFile);
                return _decryptFileCommand;
            }
        }

        private bool CanDecryptFile
        {
            get { return DecryptCanFire(); }
        }

        /// <summary>
        /// The key is resolved the same way GetExtension does it: if the input names its key, its
        /// ID is looked up among exported or imported keys; otherwise the user's chosen key file is
        /// read. A null key or a missing key file ends the run with an error and a Reset before
        /// anything is decrypted.
        /// </summary>
        private void DecryptFile()
        {
            Progress.Reset();
            StatusMessage(LanguageManager.GetMessage(Messages.Decrypting));

            // set control access
            ControlsEnabled = false;

            KeyData Key;
            // This local hides the KeyPath property; this.KeyPath below reads the user's
            // selection.
            string KeyPath = string.Empty;
            if (CryptoManager.MessageKeyExists(InputPath))
            {
                Key = KeyManager.GetKeyFromMessage(InputPath);
                if (Key != null)
                {
                    if (KeyManager.IsExport(Key))
                    {
                        // attempt to retrieve export key 
                        KeyPath = KeyManager.GetExportPathFromId(Key.KeyId);
                    }
                    else
                    {
                        // attempt to retrieve import key 
                        KeyPath = KeyManager.GetImportPathFromId(Key.KeyId);
                    }
                }
            }
            else
            {
                Key = KeyManager.GetKeyFromFile(this.KeyPath);
                KeyPath = this.KeyPath;
            }

            // verify valid key
            if ((Key == null) || (!CryptoManager.FileExists(KeyPath)))
            {
                // enable control access
                ControlsEnabled = true;

                // advise user of failure
                AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.DecryptFail));

                // advise user of failure
                StatusMessage(LanguageManager.GetMessage(Messages.DecryptFail));

                // reset control values
                Reset();

                // done
                return;
            }

            // disable control access during decryption
            this.ControlsEnabled = false;

            // PreloadProgress reads KeySize and KeyName, so it must run after the null check
            // above.
            PreloadProgress(Key);
            Progress.AnimateFlyOut = true;

            // do the deed
            if (CryptoManager.Decrypt(KeyPath, InputPath, OutputPath))
            {
                // success
                CommandTag = CommandTags.Success;
                AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.DecryptSuccess));
                StatusMessage(LanguageManager.GetMessage(Messages.DecryptSuccess));
            }
            else
            {
                // failure
                AddError(Columns.InputPath, LanguageManager.GetMessage(Messages.DecryptFail));
                StatusMessage(LanguageManager.GetMessage(Messages.DecryptFail));
            }

            // remove esp
            Progress.AnimateFlyOut = false;
            Progress.AnimateFlyOff = true;

            // cleanup for next session and we animate off in here
            Progress.Reset();
            // Reset clears all three paths, so a new selection is needed before the next
            // decryption.
            Reset();

            // give access back to user
            ControlsEnabled = true;
        }

        /// <summary>
        /// Decryption needs a chosen output, a chosen input and a known key, whether the input
        /// names it or the user picked it.
        /// </summary>
        private bool DecryptCanFire()
        {
            // verify class pre-conditions
            return !string.IsNullOrEmpty(OutputPath) && (!OutputPath.Equals(DefaultOutputPath) && !this.InputPath.Equals(DefaultInputPath) && this.MessageKeyExists);
        }
        #endregion

        #region ShowInputDialog Command

        private RelayCommand _showInputDialogCommand;
        public System.Windows.Input.ICommand ShowInputDialogCommand
        {
            get
            {
                if (_showInputDialogCommand == null)
                    _showInputDialogCommand = new RelayCommand(param => this.ShowInputDialog(), param => this.CanShowInputDialog);
                return _showInputDialogCommand;
            }
        }

        private bool CanShowInputDialog
        {
            get { return InputCanFire(); }
        }

        /// <summary>
        /// A file browser filtered to .venc files; the tag is handed to the view as it stands.
        /// </summary>
        private void ShowInputDialog()
        {
            // indicate
            DialogType = Browsers.File;
            CommandTag = CommandTags.LoadEncrypted;
            DialogSearchString = "*.venc";
            DialogTag = "DEIN";
            AnimateDialog = true;
        }

        /// <summary>
        /// The input browse is always available.
        /// </summary>
        private bool InputCanFire()
        {
            return true;
        }
        #endregion

        #region ShowOutputDialog Command

        private RelayCommand _showOutputDialogCommand;
        public System.Windows.Input.ICommand ShowOutputDialogCommand
        {
            get
            {
                if (_showOutputDialogCommand == null)
                    _showOutputDialogCommand = new RelayCommand(param => this.ShowOutputDialog(), param => this.CanShowOutputDialog);
                return _showOutputDialogCommand;
            }
        }

        public bool CanShowOutputDialog
        {
            get { return OutputCanFire(); }
        }

        public void ShowOutputDialog()
        {
            // indicate
            DialogType = Browsers.Path;
            CommandTag = CommandTags.LoadOutput;
            DialogSearchString = "*.*";
            DialogTag = "DEOU";
            AnimateDialog = true;
        }

        /// <summary>
        /// Choosing an output needs a chosen input and a known key, because the output name depends
        /// on the extension recovered with that key.
        /// </summary>
        private bool OutputCanFire()
        {
            return !string.IsNullOrEmpty(InputPath) && (!InputPath.Equals(DefaultInputPath) && this.MessageKeyExists);
        }
        #endregion

        #region ShowProfileDialog Command

        private RelayCommand _showKeyDialogCommand;
        public System.Windows.Input.ICommand ShowKeyDialogCommand
        {
            get
            {
                if (_showKeyDialogCommand == null)
                    _showKeyDialogCommand = new RelayCommand(param => this.ShowKeyDialog(), param => this.CanShowKeyDialog);
                return _showKeyDialogCommand;
            }
        }

        private bool CanShowKeyDialog
        {
            get { return KeyCanFire(); }
        }

        /// <summary>
        /// The key browse needs only a chosen input, since the key is checked against it.
        /// </summary>
        private bool KeyCanFire()
        {
            // must have valid input
            return !string.IsNullOrEmpty(InputPath) && !InputPath.Equals(DefaultInputPath);
        }

        /// <summary>
        /// DialogTag is not set here, so the view keeps whatever tag the previous browse left.
        /// </summary>
        private void ShowKeyDialog()
        {
            // indicate
            DialogType = Browsers.File;
            CommandTag = CommandTags.LoadKey;
            DialogSearchString = "*.vkey";
            AnimateDialog = true;
        }

        #endregion

        #region IDataErrorInfo

        public string Error
        {
            // Errors keys are column names, so the empty key never matches and this returns an
            // empty string.
            get { return this[string.Empty]; }
        }

        public string this[string ColumnName]
        {
            get { return GetMessage(ColumnName); }
        }

        /// <summary>
        /// Reading a column takes its queued message once and sets CommandTag to Waiting; the
        /// messages of other columns stay queued for them.
        /// </summary>
        private string GetMessage(string ColumnName)
        {
            // our return message
            string Message = string.Empty;

            if (Errors.ContainsKey(ColumnName))
            {
                // set reset time
                SmartBoxResetTime = 0.0;

                // extract it
                Message = Errors[ColumnName];

                // incase they are validated upon dialog load
                if (CommandTag == CommandTags.Success)
                {
                    // Success messages animate and clear after 2.0; errors show as a tooltip and
                    // clear after 3.0, in the units SmartBox uses.
                    SmartBoxErrorDisplay = ErrorDisplays.AnimateOnly;
                    SmartBoxMessageStyle = MessageStyles.Success;

                    // set reset time
                    SmartBoxResetTime = 2.0;
                }
                else
                {
                    SmartBoxErrorDisplay = ErrorDisplays.ToolTip;
                    SmartBoxMessageStyle = MessageStyles.Error;

                    // set reset time
                    SmartBoxResetTime = 3.0;
                }

                // clear command
                CommandTag = CommandTags.Waiting;
            }
            // Remove on an absent key changes nothing, so this is harmless for columns without a
            // message.
            if (Errors.Count > 0)
                Errors.Remove(ColumnName);

            return Message;
        }

        /// <summary>
        /// Resetting the field re-runs its setter, but placeholders validate to false without
        /// adding errors, so this does not loop. Resetting KeyPath also sets MessageKeyExists to
        /// false when the path changes.
        /// </summary>
        private void AddError(Columns Column, string Message)
        {
            // add it
            if (!Errors.ContainsKey(GetColumn(Column)))
                Errors.Add(GetColumn(Column), Message);

            // set to default
            switch (Column)
            {
                case Columns.InputPath:
                    InputPath = DefaultInputPath;
                    break;
                case Columns.KeyPath:
                    KeyPath = DefaultKeyPath;
                    break;
                case Columns.OutputPath:
                    OutputPath = DefaultOutputPath;
                    break;
            }
        }

        private string GetColumn(Columns Column)
        {
            return Column.ToString();
        }

        #endregion

        #region Private

        /// <summary>
        /// Mirrors DecryptFile's key lookup: a key named by the input is found among exported or
        /// imported keys; otherwise the user's chosen key file is used, but only when it is known
        /// valid. Without a usable key this returns an empty string.
        /// </summary>
        private string GetExtension(string InputPath)
        {
            string Extension = string.Empty;
            KeyData Key = null;

            if (CryptoManager.MessageKeyExists(InputPath))
            {
                string keyPath = string.Empty;
                Key = KeyManager.GetKeyFromMessage(InputPath);
                if (Key != null)
                {
                    if (KeyManager.IsExport(Key))
                    {
                        // attempt to retrieve export key 
                        keyPath = KeyManager.GetExportPathFromId(Key.KeyId);
                    }
                    else
                    {
                        // attempt to retrieve import key 
                        keyPath = KeyManager.GetImportPathFromId(Key.KeyId);
                    }
                }

                if (CryptoManager.FileExists(keyPath))
                    Extension = CryptoManager.GetMessageExtension(InputPath, keyPath);
            }
            else if (this.MessageKeyExists && (!string.IsNullOrEmpty(this.KeyPath) && (!this.KeyPath.Equals(this.DefaultKeyPath))))
            {
                Extension = CryptoManager.GetMessageExtension(InputPath, this.KeyPath);
            }

            return Extension;
        }

        /// <summary>
        /// Joins the folder from the output dialog with the input's name and the recovered
        /// extension: folder "D:\out", input "report.venc" and ".pdf" give "D:\out\report.pdf", or
        /// a unique name if that file exists. Without an extension it returns empty so the caller
        /// keeps the old output.
        /// </summary>
        private string GetOutputPath(string InputPath)
        {
            string Extension = GetExtension(InputPath);
            if (string.IsNullOrEmpty(Extension))
            {
                // we failed to get a matching case extension
                return string.Empty;
            }

            // complete match
            string OutputPath = Path.Combine(DialogFullPath, Path.GetFileNameWithoutExtension(InputPath) + Extension);
            if (CryptoManager.FileExists(OutputPath))
            {
                // create a unique filename if exists
                OutputPath = CryptoManager.FileGetUniqueName(OutputPath);
            }

            // done
            return OutputPath;
        }

        private void PreloadProgress(KeyData Key)
        {
            // progress completion
            TimeSpan tsComplete = TimeSpan.FromSeconds(Key.KeySize / 8);
            string completionTime = (tsComplete.TotalHours >= 1 ? (int)tsComplete.TotalHours + ":" : string.Empty) + tsComplete.ToString("mm\\:ss", System.Globalization.CultureInfo.InvariantCulture);

            Progress.ProgressValue = 0;
            // Progress starts at 0 of a fixed 100, whatever the size of the input.
            Progress.ProgressMaximum = 100;
            Progress.ProgressKeyName = LanguageManager.GetMessage(Messages.ProgressUser) + " " + Key.KeyName;
            Progress.ProgressCompletionTime = LanguageManager.GetMessage(Messages.ProgressCompletion) + " " + completionTime;
            Progress.ProgressBlockCount = "0 " + LanguageManager.GetMessage(Messages.ProgressBlockCount);
            Progress.ProgressHeader = LanguageManager.GetMessage(Messages.ProgressDecrypting);
        }

        /// <summary>
        /// Setting DialogCancelled to true first runs the cancel routing for the current CommandTag
        /// and closes the dialog. The paths are then reset output, key, input; as placeholders none
        /// of them triggers the cross-updates in the other setters.
        /// </summary>
        private void Reset()
        {
            // dialog closed
            DialogCancelled = true;

            // reset dialog arguments
            DialogFullPath = string.Empty;
            DialogSearchString = "*.*";
            DialogText = string.Empty;
            DialogType = Browsers.Path;

            // set standby animation off
            AnimateDialog = false;
            AnimateKeyDialog = false;

            // reset output path
            OutputPath = DefaultOutputPath;

            // reset key path
            KeyPath = DefaultKeyPath;

            // reset input path
            InputPath = DefaultInputPath;
        }

        /// <summary>
        /// Hides the base member and writes to the main footer only when the text differs, which
        /// avoids a redundant change.
        /// </summary>
        public new void StatusMessage(string Message)
        {
            // bubble back up to MainViewModel
            if ((MainViewModel != null) && (MainViewModel.FooterText != Message))
            {
                MainViewModel.FooterText = Message;
            }
        }
        #endregion
    }
}
