/*
 * View model for a WPF dialog that encrypts one input file to a ".venc" output, using a stored
 * export key or an external ".vkey" file. The fields unlock in order. Setting InputPath clears the
 * output and key and proposes an output path; a set output path enables key selection, and a set
 * key enables encryption. One shared file browser is opened by setting the Dialog properties and
 * CommandTag, and the DialogCancelled setter routes the browser's result to the field that
 * CommandTag names. Failed checks go through AddError, which stores a message and resets the field
 * to its localized placeholder; WPF's IDataErrorInfo indexer then shows each message once in the
 * smart box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using static MimeTec.Applications.VPad.Controls.SmartBox;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Controls.MultiBrowse;

namespace MimeTec.Applications.VPad.ViewModel
{
    /// <summary>
    /// The ViewModel for the Encrypt dialog
    /// </summary>
    public sealed class EncryptViewModel : ViewModelBase, IViewModelInterface, IDataErrorInfo
    {
        #region Enums
        /// <summary>
        /// The names double as IDataErrorInfo column keys through ToString, so they must match the
        /// bound property names InputPath, OutputPath and KeyName.
        /// </summary>
        private enum Columns
        {
            InputPath = 0,
            OutputPath = 1,
            KeyName = 2
        }

        /// <summary>
        /// Records which browser action is open so DialogCancelled knows where to send the result;
        /// Success and Waiting also decide how GetMessage styles the next message.
        /// </summary>
        private enum CommandTags
        {
            Encrypt,
            Dialog,
            InputFile,
            OutputFile,
            LoadKey,
            Pending,
            Reset,
            Success,
            Waiting
        }

        private enum TaskStateEnum
        {
            DirectoryInvalid,
            DirectoryReadOnly,
            DriveNoSpace,
            EncryptionFailure,
            Error,
            Fail,
            FieldTooShort,
            KeyCorrupted,
            FileExists,
            FileNotFound,
            FileReadOnly,
            KeyNoRoom,
            InvalidParameter,
            Success,
            KeyExists,
            Waiting
        }
        #endregion

        #region Fields
        private bool _animateDialog;
        private bool _animateProgress;
        private bool _animateKeyDialog;
        private bool _controlsEnabled = true;
        private bool _dialogCancelled;
        /// <summary>
        /// Starts as Dialog, a tag DialogCancelled does not route, so the first Reset's cancel
        /// changes no field.
        /// </summary>
        private CommandTags _commandTag = CommandTags.Dialog;
        private MimeTec.Controls.MultiBrowse.Browsers _dialogType;
        private bool _isCreator;
        /// <summary>
        /// Static, so all instances share one flag; Loaded swaps it with Interlocked.Exchange so
        /// overlapping Loaded calls skip the reset.
        /// </summary>
        private static long _Locked;
        private bool _profileCancelled;
        private string _dialogSearchString = "*.vkey";
        private string _dialogFullPath = string.Empty;
        private string _dialogTag = string.Empty;
        private string _dialogText = string.Empty;
        /// <summary>
        /// Pending messages keyed by column name; GetMessage removes each entry as WPF reads it.
        /// </summary>
        private Dictionary<string, string> Errors = new Dictionary<string, string>();
        /// <summary>
        /// Each path field starts as the localized placeholder text, which every CanFire check
        /// treats as unset; with no language loaded these are empty strings.
        /// </summary>
        private string _inputPath = LanguageManager.GetMessage(Messages.TitleFilePath);
        private string _outputPath = LanguageManager.GetMessage(Messages.TitleOutputPath);
        private string _profileName = LanguageManager.GetMessage(Messages.TitleImportName);
        private ErrorDisplays _smartBoxErrorDisplay = ErrorDisplays.ToolTip;
        private MessageStyles _smartBoxMessageStyle;
        private double _smartBoxResetTime;
        private bool _useExternalKey;
        #endregion

        #region Properties
        /// <summary>
        /// Property: Enable or disable the File Explorer
        /// </summary>
        public bool AnimateDialog
        {
            get { return _animateDialog; }
            set
            {
                if (_animateDialog != value)
                {
                    // Opening the browser disables the other controls and the main toolbar through
                    // ControlsEnabled, and closing it enables them again.
                    _animateDialog = value;
                    ControlsEnabled = !value;
                    RaisePropertyChanged("AnimateDialog");
                }
            }
        }

        /// <summary>
        /// Property: Animate the progress overlay
        /// </summary>
        public bool AnimateProgress
        {
            get { return _animateProgress; }
            set
            {
                if (_animateProgress != value)
                {
                    _animateProgress = value;
                    RaisePropertyChanged("AnimateProgress");
                }
            }
        }

        /// <summary>
        /// Property: Animate the key selector overlay
        /// </summary>
        public bool AnimateKeyDialog
        {
            get { return _animateKeyDialog; }
            set
            {
                if (_animateKeyDialog != value)
                {
                    _animateKeyDialog = value;
                    ControlsEnabled = !value;
                    RaisePropertyChanged("AnimateKeyDialog");
                }
            }
        }

        /// <summary>
        /// Property: Determines if the navmenu can be activated
        /// </summary>
        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set
            {
                // There is no equality check, so every assignment is pushed to the main toolbar
                // and raises a change notification.
                _controlsEnabled = value;
                MainViewModel.ToolbarEnabled = value;
                RaisePropertyChanged("ControlsEnabled");
            }
        }

        /// <summary>
        /// Property: File Explorer cancel state
        /// </summary>
        public bool DialogCancelled
        {
            get { return _dialogCancelled; }
            set
            {
                if (_dialogCancelled != value)
                {
                    _dialogCancelled = value;
                    RaisePropertyChanged("DialogCancelled");
                }

                // The routing below runs on every assignment, not only on a change, so two
                // confirmed selections in a row are both applied.
                AnimateDialog = false;

                if (_dialogCancelled == false)
                {
                    if (CommandTag == CommandTags.InputFile)
                    {
                        InputPath = DialogFullPath;
                    }
                    else if (CommandTag == CommandTags.OutputFile)
                    {
                        // Worked example: DialogText "report" becomes "report.venc" and
                        // "data.venc" is kept as is; ".venc" alone has length 5, which fails the
                        // test, so it becomes ".venc.venc".
                        if (DialogText.Length > 5 &&
                            DialogText.Contains(".venc"))
                        {
                            OutputPath = CryptoManager.FileJoinPaths(DialogFullPath, DialogText);
                        }
                        else
                        {
                            OutputPath = CryptoManager.FileJoinPaths(DialogFullPath, DialogText + ".venc");
                        }
                    }
                    else if (CommandTag == CommandTags.LoadKey)
                    {
                        KeyName = DialogFullPath;
                    }
                }
                else
                {
                    // Cancelling the input browser clears both input and output. InputCanFire
                    // always returns true, so cancelling the output browser recomputes the output
                    // path from the current input.
                    if (CommandTag == CommandTags.InputFile)
                    {
                        InputPath = DefaultInputPath;
                        OutputPath = DefaultOutputPath;
                    }
                    else if (CommandTag == CommandTags.OutputFile)
                    {
                        if (InputCanFire())
                        {
                            EvaluateInputPath();
                        }
                        else
                        {
                            OutputPath = DefaultOutputPath;
                        }
                    }
                    else if (CommandTag == CommandTags.LoadKey)
                    {
                        KeyName = DefaultKeyName;
                    }
                }
            }
        }

        /// <summary>
        /// Property: File Explorer active directory path
        /// </summary>
        public string DialogFullPath
        {
            get { return _dialogFullPath; }
            set
            {
                if (_dialogFullPath != value)
                {
                    _dialogFullPath = value;
                    RaisePropertyChanged("DialogFullPath");
                }
            }
        }

        /// <summary>
        /// Property: File Explorer Search string
        /// </summary>
        public string DialogSearchString
        {
            get { return _dialogSearchString; }
            set
            {
                if (_dialogSearchString != value)
                {
                    _dialogSearchString = value;
                    RaisePropertyChanged("DialogSearchString");
                }
            }
        }

        /// <summary>
        /// Property: File explorer browser tag
        /// </summary>
        public string DialogTag
        {
            get { return _dialogTag; }
            set
            {
                if (_dialogTag != value)
                {
                    _dialogTag = value;
                    RaisePropertyChanged("DialogTag");
                }
            }
        }

        /// <summary>
        /// Property: File Explorer name field
        /// </summary>
        public string DialogText
        {
            get { return _dialogText; }
            set
            {
                if (_dialogText != value)
                {
                    _dialogText = value;
                    RaisePropertyChanged("DialogText");
                }
            }
        }

        /// <summary>
        /// Property: Active dialog type
        /// </summary>
        public MimeTec.Controls.MultiBrowse.Browsers DialogType
        {
            get { return _dialogType; }
            set
            {
                if (_dialogType != value)
                {
                    _dialogType = value;
                    RaisePropertyChanged("DialogType");
                }
            }
        }

        private CommandTags CommandTag
        {
            get { return _commandTag; }
            set { _commandTag = value; }
        }

        private bool IsCreator
        {
            get { return _isCreator; }
            set { _isCreator = value; }
        }

        /// <summary>
        /// Property: Initial default decoration and field database key
        /// </summary>
        public string DefaultInputPath
        {
            get { return LanguageManager.GetMessage(Messages.TitleFilePath); }
        }

        /// <summary>
        /// Property: Input file path field
        /// </summary>
        public string InputPath
        {
            get { return _inputPath; }
            set
            {
                if (_inputPath != value)
                {
                    // Output and key are cleared before EvaluateInputPath may propose a new
                    // output, and the change is raised last so bindings see the final state. Those
                    // assignments run the output and key checks in their own setters.
                    _inputPath = value;
                    OutputPath = DefaultOutputPath;
                    KeyName = DefaultKeyName;
                    EvaluateInputPath();
                    RaisePropertyChanged("InputPath");
                }
            }
        }

        private void EvaluateInputPath()
        {
            // Only a real, existing path moves on; a file too small to encrypt is reported below.
            if (String.IsNullOrEmpty(InputPath) == false &&
                InputPath.Equals(DefaultInputPath) == false &&
                CryptoManager.FileExists(InputPath))
            {
                // Read access is checked first, then the size check; each failure records an error
                // that also resets InputPath to the placeholder.
                if (CryptoManager.FileCanRead(InputPath) == false)
                {
                    AddError(Columns.InputPath, LanguageManager.GetMessage(Messages.ErrorFileReadOnly));
                }
                else if (CryptoManager.IsValidInputPath(InputPath) == false)
                {
                    AddError(Columns.InputPath, LanguageManager.GetMessage(Messages.ErrorFileTooSmall));
                }
                else if (CryptoManager.DirectoryCanCreate(CryptoManager.DirectoryGetPath(InputPath)))
                {
                    // The proposed output sits in the input's directory, named from FileGetName
                    // plus ".venc"; if that file exists, FileGetUniqueName supplies another name.
                    string fpath = CryptoManager.FileJoinPaths(CryptoManager.DirectoryGetPath(InputPath),
                        CryptoManager.FileGetName(InputPath) + ".venc");

                    if (CryptoManager.FileExists(fpath))
                    {
                        fpath = CryptoManager.FileGetUniqueName(fpath);
                    }

                    OutputPath = fpath;
                }
                else
                {
                    // When the input directory cannot be written, the output stays at the
                    // placeholder, and the user must pick a location through the output browser.
                    OutputPath = DefaultOutputPath;
                }
            }
        }

        /// <summary>
        /// Property: Initial default decoration and field database key
        /// </summary>
        public string DefaultOutputPath
        {
            get { return LanguageManager.GetMessage(Messages.TitleOutputPath); }
        }

        /// <summary>
        /// Property: Output file path field
        /// </summary>
        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                if (_outputPath != value)
                {
                    _outputPath = value;
                    EvaluateOutputPath();
                    RaisePropertyChanged("OutputPath");
                }
            }
        }

        private void EvaluateOutputPath()
        {
            // Placeholder or empty values are skipped. Otherwise only the first failing check
            // applies, in this order: directory writable, enough drive space judged against the
            // input, no existing file. Each failure resets OutputPath through AddError.
            if (String.IsNullOrEmpty(OutputPath) == false &&
                OutputPath.Equals(DefaultOutputPath) == false)
            {
                if (CryptoManager.DirectoryCanCreate(CryptoManager.DirectoryGetPath(OutputPath)) == false)
                {
                    AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.ErrorDirectoryReadOnly));
                }
                else if (CryptoManager.DriveHasSpace(OutputPath, InputPath) == false)
                {
                    AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.ErrorDriveNoSpace));
                }
                else if (CryptoManager.FileExists(OutputPath))
                {
                    AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.ErrorFileExists));
                }
            }
        }

        /// <summary>
        /// Property: Initial default decoration and field database key
        /// </summary>
        public string DefaultKeyName
        {
            get { return LanguageManager.GetMessage(Messages.TitleImportName); }
        }

        /// <summary>
        /// Property: Key source file name select focus property
        /// </summary>
        public string KeyName
        {
            get { return _profileName; }
            set
            {
                // There is no equality check, so choosing the same key again re-runs the checks; a
                // key that passes closes the key selector overlay.
                _profileName = value;

                if (EvaluateKeyName())
                {
                    AnimateKeyDialog = false;
                }
                RaisePropertyChanged("KeyName");
            }
        }

        private bool EvaluateKeyName()
        {
            // The placeholder returns false at once, which also ends the nested set that AddError
            // triggers when it resets KeyName.
            if (KeyName.Equals(DefaultKeyName))
            {
                return false;
            }

            KeyData Key = null;

            // External keys are loaded from the file path held in KeyName; stored keys are looked
            // up by name.
            if (UseExternalKey)
            {
                Key = KeyManager.GetKeyFromFile(KeyName);
            }
            else
            {
                Key = KeyManager.GetKey(KeyName);
            }

            if (Key != null)
            {
                // A key passes only if it is valid, has room for the input file's data and, for
                // stored keys, is an export; a null key just returns false without an error.
                if (KeyManager.IsValid(Key) == false)
                {
                    AddError(Columns.KeyName, LanguageManager.GetMessage(Messages.ErrorKeyCorrupted));
                }
                else if (CryptoManager.KeyHasSpace(Key, InputPath) == false)
                {
                    AddError(Columns.KeyName, LanguageManager.GetMessage(Messages.ErrorKeyNoRoom));
                }
                else if (CryptoManager.IsKeyExport(Key) == false && UseExternalKey == false)
                {
                    AddError(Columns.KeyName, LanguageManager.GetMessage(Messages.ErrorKeyIsImport));
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Property: Key source file selection dialog disabled/enabled
        /// </summary>
        public bool KeyCancelled
        {
            get { return _profileCancelled; }
            set
            {
                if (_profileCancelled != value)
                {
                    // KeyName is reset before the flag is stored; closing the overlay happens
                    // either way.
                    if (value == true)
                    {
                        KeyName = DefaultKeyName;
                    }

                    _profileCancelled = value;
                    AnimateKeyDialog = false;
                    RaisePropertyChanged("KeyCancelled");
                }
            }
        }

        /// <summary>
        /// Property: Key source field data
        /// </summary>
        public ObservableCollection<KeyData> KeyDataSource
        {
            // A new collection is fetched from KeyManager on every read.
            get { return KeyManager.GetExports(); }
        }

        /// <summary>
        /// Property: External key use/Embedded key use
        /// </summary>
        public bool UseExternalKey
        {
            get { return _useExternalKey; }
            set
            {
                if (_useExternalKey != value)
                {
                    // Switching key source discards the current key; the placeholder fails the
                    // first test in EvaluateKeyName, so the old source is never consulted.
                    KeyName = DefaultKeyName;
                    _useExternalKey = value;
                    RaisePropertyChanged("UseExternalKey");
                }
            }
        }

        /// <summary>
        /// Property: The progress overlay dataset
        /// </summary>
        public ProgressData Progress
        {
            get { return CryptoManager.Progress; }
        }

        /// <summary>
        /// Property: Smartbox error display
        /// </summary>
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

        /// <summary>
        /// Property: Smartbox message display style property setter/getter
        /// </summary>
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

        /// <summary>
        /// Property: Smartbox message display time
        /// </summary>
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

        #region Override
        /// <summary>
        /// Property: Status footer text display
        /// </summary>
        public string FooterText
        {
            get { return MainViewModel.FooterText; }
            set { MainViewModel.FooterText = value; }
        }

        /// <summary>
        /// Property: View Short name
        /// </summary>
        public string Name 
        { 
            get { return "Encrypt"; }
        }

        void IViewModelInterface.Loaded()
        {
            // Exchange returns the old value, so only the caller that swaps 0 to 1 runs the reset;
            // finally puts 0 back even if Reset throws.
            if (0 == Interlocked.Exchange(ref EncryptViewModel._Locked, 1))
            {
                try
                {
                    Reset();
                    // After the reset, the key source defaults to external unless local export
                    // storage is enabled.
                    UseExternalKey = !StorageManager.UseLocalExport;
                }
                finally
                {
                    Interlocked.Exchange(ref EncryptViewModel._Locked, 0);
                }
            }
        }

        /// <summary>
        /// Property: The parent of this view model.
        /// </summary>
        public ApplicationViewModel MainViewModel
        {
            // The main window's DataContext is cast on every access, so a DataContext of another
            // type throws InvalidCastException here.
            get { return (ApplicationViewModel)Application.Current.MainWindow.DataContext; }
        }

        void IViewModelInterface.Reset()
        {
        }
        #endregion
        #endregion

        #region Commands
        private RelayCommand _encryptFileCommand;
        /// <summary>
        /// Encrypt button commmand
        /// </summary>
        public ICommand EncryptFileCommand
        {
            get
            {
                // Created on first access and cached; its can-execute test is EncryptCanFire.
                return _encryptFileCommand ?? (_encryptFileCommand = new RelayCommand((param) => EncryptFile(), (param) => CanEncryptFile));
            }
        }

        private bool CanEncryptFile
        {
            get { return EncryptCanFire(); }
        }

        private void EncryptFile()
        {
            Progress.Reset();
            StatusMessage(LanguageManager.GetMessage(Messages.ProgressEncrypting));
            ControlsEnabled = false;

            KeyData keyData = null;
            string keyPath = String.Empty;

            // For an external key the key file is KeyName itself; for a stored key the file path
            // comes from its export location by KeyId.
            if (UseExternalKey)
            {
                keyData = KeyManager.GetKeyFromFile(KeyName);
                keyPath = KeyName;
            }
            else
            {
                keyData = KeyManager.GetKey(KeyName);

                if (keyData != null)
                {
                    keyPath = KeyManager.GetExportPathFromId(keyData.KeyId);
                }
            }

            // A missing key or key file aborts the run: controls are enabled again, the failure is
            // shown on the input column and all fields are reset.
            if (keyData == null || CryptoManager.FileExists(keyPath) == false)
            {
                ControlsEnabled = true;
                AddError(Columns.InputPath, LanguageManager.GetMessage(Messages.EncryptFail));
                StatusMessage(LanguageManager.GetMessage(Messages.EncryptFail));
                Reset();
                return;
            }

            ControlsEnabled = false;
            // The progress texts are filled in before the fly-out is shown, and
            // CryptoManager.Encrypt's result decides success or failure.
            PreloadProgress(keyData);
            Progress.AnimateFlyOut = true;
            if (CryptoManager.Encrypt(keyPath, InputPath, OutputPath))
            {
                // Only stored keys are updated: the access is recorded and KeyPosition is read
                // again from the key file's header after encryption, then saved. External key
                // files are not tracked here.
                if (UseExternalKey == false)
                {
                    KeyManager.Accessed(keyData);

                    keyData.KeyPosition = MimeTec.Libraries.CryptoEngine.Factory.KeyHeader.GetPosition(keyPath);
                    KeyManager.Update(keyData);
                    KeyManager.Reset();
                }

                // Setting Success before AddError makes GetMessage show this message in the
                // success style; the Errors entry survives the Reset below until WPF reads it.
                CommandTag = CommandTags.Success;
                AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.EncryptSuccess));
                StatusMessage(LanguageManager.GetMessage(Messages.EncryptSuccess));
            }
            else
            {
                AddError(Columns.OutputPath, LanguageManager.GetMessage(Messages.EncryptFail));
                StatusMessage(LanguageManager.GetMessage(Messages.EncryptFail));
            }

            Progress.AnimateFlyOut = false;
            Progress.AnimateFlyOff = true;
            Progress.Reset();
            Reset();
            ControlsEnabled = true;
        }

        private bool EncryptCanFire()
        {
            // The full chain: an input is set (OutputCanFire), an output is set
            // (SelectKeyCanFire), and the key is neither empty nor the placeholder.
            return OutputCanFire() && SelectKeyCanFire() && !string.IsNullOrEmpty(KeyName) && !(KeyName.Equals(DefaultKeyName));
        }

        private RelayCommand _selectKeyCommand;
        /// <summary>
        /// Select key button commmand
        /// </summary>
        public ICommand SelectKeyCommand
        {
            get
            {
                return _selectKeyCommand ?? (_selectKeyCommand = new RelayCommand((param) => SelectKey(), (param) => CanSelectKey));
            }
        }

        private bool CanSelectKey
        {
            get { return SelectKeyCanFire(); }
        }

        private void SelectKey()
        {
            // External keys open the file browser filtered to ".vkey" with CommandTag LoadKey;
            // stored keys show the key selector overlay instead.
            if (UseExternalKey)
            {
                DialogType = MimeTec.Controls.MultiBrowse.Browsers.OpenFile;
                CommandTag = CommandTags.LoadKey;
                DialogSearchString = "*.vkey";
                DialogTag = "ENKY";
                AnimateDialog = true;
            }
            else
            {
                AnimateKeyDialog = true;
            }
        }

        private bool SelectKeyCanFire()
        {
            // Key selection needs a real output path, which only exists after a usable input has
            // been chosen.
            return !string.IsNullOrEmpty(OutputPath) && !OutputPath.Equals(DefaultOutputPath);
        }

        private RelayCommand _showInputDialogCommand;
        /// <summary>
        /// Show input file dialog button commmand
        /// </summary>
        public ICommand ShowInputDialogCommand
        {
            get
            {
                return _showInputDialogCommand ?? (_showInputDialogCommand = new RelayCommand((param) => ShowInputDialog(), (param) => CanShowInputDialog));
            }
        }

        private bool CanShowInputDialog
        {
            get { return InputCanFire(); }
        }

        private void ShowInputDialog()
        {
            DialogType = MimeTec.Controls.MultiBrowse.Browsers.OpenFile;
            CommandTag = CommandTags.InputFile;
            DialogSearchString = "*.*";
            DialogTag = "ENIN";
            AnimateDialog = true;
        }

        private bool InputCanFire()
        {
            // Always true, so the input browser can always be opened and DialogCancelled always
            // re-evaluates the input on an output cancel.
            return true;
        }

        private RelayCommand _showOutputDialogCommand;
        /// <summary>
        /// Show output file dialog button commmand
        /// </summary>
        public ICommand ShowOutputDialogCommand
        {
            get
            {
                return _showOutputDialogCommand ?? (_showOutputDialogCommand = new RelayCommand((param) => ShowOutputDialog(), (param) => CanShowOutputDialog));
            }
        }

        private bool CanShowOutputDialog
        {
            get { return OutputCanFire(); }
        }

        private void ShowOutputDialog()
        {
            // A save browser filtered to ".venc"; DialogCancelled adds the extension when the
            // typed name lacks it.
            DialogType = MimeTec.Controls.MultiBrowse.Browsers.SaveFile;
            CommandTag = CommandTags.OutputFile;
            DialogSearchString = "*.venc";
            DialogTag = "ENOU";
            AnimateDialog = true;
        }

        private bool OutputCanFire()
        {
            return !string.IsNullOrEmpty(InputPath) && !InputPath.Equals(DefaultInputPath);
        }
        #endregion

        #region IDataError
        public string Error
        {
            // AddError never stores an entry under an empty key, so this whole-object error is
            // always an empty string.
            get { return this[string.Empty]; }
        }

        public string this[string ColumnName]
        {
            get { return GetMessage(ColumnName); }
        }

        /// <summary>
        /// Called by WPF for each bound column. The first column that has a message sets the smart
        /// box style: Success shows for 2 seconds and other messages show for 3. The column's entry
        /// is then removed, so each message shows no more than once and other columns keep theirs.
        /// </summary>
        private string GetMessage(string ColumnName)
        {
            string result = string.Empty;

            if (Errors.ContainsKey(ColumnName))
            {
                // Zeroing first makes the later 2 or 3 always a change, so the reset time is
                // raised again even when it matches the previous message.
                SmartBoxResetTime = 0;
                result = Errors[ColumnName];

                if (CommandTag == CommandTags.Success)
                {
                    SmartBoxErrorDisplay = ErrorDisplays.AnimateOnly;
                    SmartBoxMessageStyle = MessageStyles.Success;
                    SmartBoxResetTime = 2;
                }
                else
                {
                    SmartBoxErrorDisplay = ErrorDisplays.ToolTip;
                    SmartBoxMessageStyle = MessageStyles.Error;
                    SmartBoxResetTime = 3;
                }

                // Waiting makes the next message use the error style, and DialogCancelled does not
                // route this tag to any field.
                CommandTag = CommandTags.Waiting;
            }

            if (Errors.Count > 0)
            {
                // Removing a column that has no entry does nothing, so reading a clean column is
                // harmless.
                Errors.Remove(ColumnName);
            }

            return result;
        }

        private void AddError(Columns Column, string Message)
        {
            // Only the first message per column is kept; later ones for the same column are
            // dropped until WPF reads it.
            if (Errors.ContainsKey(GetColumn(Column)) == false)
            {
                Errors.Add(GetColumn(Column), Message);
            }

            // Resetting the field runs its setter, whose checks skip placeholder values, so the
            // nested set does not loop. Resetting InputPath also clears output and key.
            switch (Column)
            {
                case Columns.InputPath:
                    InputPath = DefaultInputPath;
                    break;
                case Columns.KeyName:
                    KeyName = DefaultKeyName;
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

        private void PreloadProgress(KeyData Key)
        {
            // Estimated time is one second per 8 units of KeySize, using integer division. For
            // example, KeySize 4096 gives 512 s, which is "08:32"; whole hours are put in front.
            TimeSpan ts = TimeSpan.FromSeconds(Key.KeySize / 8);
            string completionTime = (ts.TotalHours >= 1 ? (int)ts.TotalHours + ":" : string.Empty) + ts.ToString(@"mm\:ss", CultureInfo.InvariantCulture);

            // The bar runs from 0 to a fixed maximum of 100, read as a percentage.
            Progress.ProgressValue = 0;
            Progress.ProgressMaximum = 100;
            Progress.ProgressKeyName = LanguageManager.GetMessage(Messages.ProgressUser) + " " + Key.KeyName;
            Progress.ProgressCompletionTime = LanguageManager.GetMessage(Messages.ProgressCompletion) + " " + completionTime;
            Progress.ProgressBlockCount = "0 " + LanguageManager.GetMessage(Messages.ProgressBlockCount);
            Progress.ProgressHeader = LanguageManager.GetMessage(Messages.ProgressEncrypting);
        }
        #endregion

        #region Private Methods
        private void Reset()
        {
            // A cancel is applied with whatever CommandTag is current, so after an input browse it
            // clears input and output. Output, key and input are then set to placeholders, input
            // last, so its setter's clearing follows the other two.
            DialogCancelled = true;
            DialogFullPath = string.Empty;
            DialogSearchString = "*.*";
            DialogText = string.Empty;
            DialogType = MimeTec.Controls.MultiBrowse.Browsers.None;
            AnimateDialog = false;
            AnimateProgress = false;
            AnimateKeyDialog = false;
            Progress.ControlVisibility = Visibility.Hidden;
            OutputPath = DefaultOutputPath;
            KeyName = DefaultKeyName;
            InputPath = DefaultInputPath;
        }

        private void StatusMessage(string Message)
        {
            // The footer is written only when the text changes.
            if (MainViewModel != null)
            {
                if (MainViewModel.FooterText != Message)
                {
                    MainViewModel.FooterText = Message;
                }
            }
        }
        #endregion
    }
}
