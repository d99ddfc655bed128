/*
 * Backs the key management screen, where keys are created from generated or user-supplied random
 * data, key files are imported, and keys or files are deleted, each through a folder or file
 * browser. Each input is a bound string whose unset state is its localized title text. Setters run
 * an Evaluate method that queues messages in Errors, and WPF reads them back through the
 * IDataErrorInfo indexer. Before a browser opens, commands clear unrelated inputs with ResetData
 * and record the target in CommandTag. DialogCancelled then routes the chosen path to that input.
 * Actual key and file work goes to KeyManager and CryptoManager, while progress, footer and
 * toolbar state live on shared objects.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using MimeTec.Applications.VPad.Controls;
using MimeTec.Applications.VPad.Data;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Applications.VPad.State;
using MimeTec.Applications.VPad.Utilities;
using MimeTec.Controls.MultiBrowse;
using MimeTec.Libraries.CryptoEngine.Utilities;
using Factory = MimeTec.Libraries.CryptoEngine.Factory;

namespace MimeTec.Applications.VPad.ViewModel
{
	/// <summary>
	/// One-Time-Pad KeyGen ViewModal
	/// </summary>
	public sealed class ManageViewModel : ViewModelBase, IViewModelInterface, IDataErrorInfo
	{
		#region Enums
		/// <summary>
		/// Keys of the Errors dictionary. GetColumn turns a member into its name, and that name
		/// must equal the bound property name WPF passes to the indexer, so renaming either side
		/// stops the message from showing.
		/// </summary>
		private enum Columns
		{
			DeleteFilePath,
			DeleteKeyName,
			DialogCancelled,
			DialogFullPath,
			DialogText,
			ImportPath,
			KeyName,
			KeyPath,
			KeySize,
			OtpDataPath,
			OtpExportPath,
			OtpKeyName
		}

		/// <summary>
		/// Records which input the browser result goes to and the outcome of the last command. The
		/// same values pick a reset group in ResetData, and Success changes how GetMessage styles
		/// the next message.
		/// </summary>
		private enum CommandTags
		{
			DeleteFile,
			Dialog,
			EntResult,
			Import,
			DeleteKey,
			ImportRandom,
			ExportOtp,
			NewKey,
			Pending,
			Reset,
			Success,
			Waiting
		}
		#endregion

		#region Fields
		private const int SIZE_PADHEADER = 283;

		private bool _animateDialog;
		private bool _animateEnt;
		private bool _animateProgress;
		private bool _animateKeyDialog;
		private bool _animateLayout;
		private bool _controlsEnabled = true;
		private bool _deleteCancelled;
		private bool _dialogCancelled;

		/// <summary>
		/// Static, so one flag is shared by every instance of this view model. Loaded uses it as a
		/// 0/1 gate through Interlocked.
		/// </summary>
		private static Int64 _Locked;
		/// <summary>
		/// Starts as NewKey, but Loaded's Reset sets it to Waiting before any dialog can route a
		/// result.
		/// </summary>
		private CommandTags _commandTag = CommandTags.NewKey;
		private Browsers _dialogType;
		/// <summary>
		/// Each path and name field starts as its localized title. That text is the "nothing
		/// chosen" sentinel that every Evaluate and CanFire method compares against through the
		/// matching Default property.
		/// </summary>
		private string _deleteFilePath = LanguageManager.GetMessage(Managers.Messages.TitleDeleteFile);
		private string _deleteKeyName = LanguageManager.GetMessage(Managers.Messages.TitleDeleteName);
		private string _dialogSearchString = "*.vkey";
		private string _dialogFullPath = string.Empty;
		private string _dialogTag = string.Empty;
		private string _dialogText = string.Empty;
		/// <summary>
		/// One pending message per column name. AddError keeps the first message for a column and
		/// ignores later ones until GetMessage reads and removes it.
		/// </summary>
		private Dictionary<string, string> Errors = new Dictionary<string, string>();
		private string _importPath = LanguageManager.GetMessage(Managers.Messages.TitleImportPath);
		private string _otpDataPath = LanguageManager.GetMessage(Managers.Messages.TitleOtpData);
		private string _otpExportPath = LanguageManager.GetMessage(Managers.Messages.TitleKeyPath);
		private string _otpKeyName = LanguageManager.GetMessage(Managers.Messages.TitleKeyName);
		private string _keyName = LanguageManager.GetMessage(Managers.Messages.TitleKeyName);
		private string _keyPath = LanguageManager.GetMessage(Managers.Messages.TitleKeyPath);
		/// <summary>
		/// The first value comes from the Globals suggested minimum, while every reset uses
		/// DefaultKeySize from StorageManager, so the two sources can differ.
		/// </summary>
		private string _keySize = Globals.DEFAULT_PROFILE_SUGGESTED_MINIMUM.ToString(CultureInfo.InvariantCulture);

		private SmartBox.ErrorDisplays _smartBoxErrorDisplay = SmartBox.ErrorDisplays.ToolTip;
		private SmartBox.MessageStyles _smartBoxMessageStyle;
		private double _smartBoxResetTime;

		/// <summary>
		/// Each command is built lazily on first read of its property and reused afterwards.
		/// </summary>
		private RelayCommand _createOtpCommand;
		private RelayCommand _createKeyCommand;
		private RelayCommand _deleteFileCommand;
		private RelayCommand _deleteKeyCommand;
		private RelayCommand _importKeyCommand;
		private RelayCommand _loadKeyCommand;
		private RelayCommand _showDialogCommand;
		private RelayCommand _showOtpPathDialogCommand;
		#endregion

		#region Binding Properties
		/// <summary>
		/// Each Default property reads the localized message anew on every access.
		/// </summary>
		public string DefaultKeyName
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleKeyName); }
		}

		public string KeyName
		{
			get { return _keyName; }
			set
			{
				_keyName = value;
				base.RaisePropertyChanged("KeyName");
			}
		}

		public string DefaultKeyPath
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleKeyPath); }
		}

		/// <summary>
		/// An empty string or an unchanged value is ignored, so assigning "" keeps the previous
		/// path. A new path is evaluated before the change notification, so the binding's
		/// validation read already finds any queued error.
		/// </summary>
		public string KeyPath
		{
			get { return _keyPath; }
			set
			{
				if (_keyPath != value && value != string.Empty)
				{
					_keyPath = value;
					EvaluateKeyPath();
					base.RaisePropertyChanged("KeyPath");
				}
			}
		}

		/// <summary>
		/// Only an existing folder other than the title is checked. A read-only folder queues
		/// ErrorDirectoryReadOnly; a writable one queues ErrorDriveNoSpace when the drive cannot
		/// hold KeySize. A folder that does not exist queues nothing here.
		/// </summary>
		private void EvaluateKeyPath()
		{
			if (!KeyPath.Equals(DefaultKeyPath) && CryptoManager.DirectoryExists(KeyPath))
			{
				if (CryptoManager.DirectoryCanCreate(KeyPath))
				{
					// KeySize goes through ConvertType, so non-numeric text is checked as size 0.
					if (!CryptoManager.DriveHasSpace(KeyPath, ConvertType(KeySize)))
					{
						AddError(Columns.KeyPath, LanguageManager.GetMessage(Managers.Messages.ErrorDriveNoSpace));
					}
				}
				else
				{
					AddError(Columns.KeyPath, LanguageManager.GetMessage(Managers.Messages.ErrorDirectoryReadOnly));
				}
			}
		}

		public string DefaultKeySize
		{
			get { return StorageManager.DefaultKeySize.ToString(CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Unchanged values are ignored, which skips evaluation and notification.
		/// </summary>
		public string KeySize
		{
			get { return _keySize; }
			set
			{
				if (_keySize != value)
				{
					_keySize = value;
					EvaluateKeySize();
					base.RaisePropertyChanged("KeySize");
				}
			}
		}

		/// <summary>
		/// Only a size that parses and that IsValidKeySize accepts is checked, and only against an
		/// existing chosen KeyPath. A non-numeric or invalid size queues no error here;
		/// CreateKeyCanFire blocks the command instead.
		/// </summary>
		private void EvaluateKeySize()
		{
			if (!string.IsNullOrEmpty(KeySize) && CryptoManager.IsValidKeySize(ConvertType(KeySize)))
			{
				if (ConvertType(KeySize) != 0 && !KeyPath.Equals(DefaultKeyPath) && CryptoManager.DirectoryExists(KeyPath) && !CryptoManager.DriveHasSpace(KeyPath, ConvertType(KeySize)))
				{
					AddError(Columns.KeySize, LanguageManager.GetMessage(Managers.Messages.ErrorDriveNoSpace));
				}
			}
		}

		public string DefaultOtpDataPath
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleOtpData); }
		}

		/// <summary>
		/// Unlike the path setters, this has no equality guard, so assigning the same value
		/// evaluates and notifies again.
		/// </summary>
		public string OtpDataPath
		{
			get { return _otpDataPath; }
			set
			{
				_otpDataPath = value;
				EvaluateOtpDataPath();
				base.RaisePropertyChanged("OtpDataPath");
			}
		}

		/// <summary>
		/// All three checks run, but AddError keeps only the first message per column. A missing
		/// file therefore shows ErrorFileNotFound even if the size and randomness checks also fail.
		/// </summary>
		private void EvaluateOtpDataPath()
		{
			if (!string.IsNullOrEmpty(OtpDataPath) && !OtpDataPath.Equals(DefaultOtpDataPath))
			{
				if (!CryptoManager.FileExists(OtpDataPath))
				{
					AddError(Columns.OtpDataPath, LanguageManager.GetMessage(Managers.Messages.ErrorFileNotFound));
				}

				if (CryptoManager.FileGetSize(OtpDataPath) < 1)
				{
					AddError(Columns.OtpDataPath, LanguageManager.GetMessage(Managers.Messages.ErrorFileNotFound));
				}

				if (!CryptoManager.IsRandomData(OtpDataPath))
				{
					AddError(Columns.OtpDataPath, LanguageManager.GetMessage(Managers.Messages.ErrorNotRandom));
				}
			}
		}

		public string DefaultOtpExportPath
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleKeyPath); }
		}

		/// <summary>
		/// Same guard as KeyPath: an empty or unchanged value is ignored.
		/// </summary>
		public string OtpExportPath
		{
			get { return _otpExportPath; }
			set
			{
				if (_otpExportPath != value && value != string.Empty)
				{
					_otpExportPath = value;
					EvaluateOtpExportPath();
					base.RaisePropertyChanged("OtpExportPath");
				}
			}
		}

		/// <summary>
		/// DriveHasSpace is given OtpDataPath rather than a byte count, so the check depends on the
		/// random data file already chosen. When the folder is missing, its message wins and the
		/// space message is dropped by AddError.
		/// </summary>
		private void EvaluateOtpExportPath()
		{
			if (!string.IsNullOrEmpty(OtpExportPath) && !OtpExportPath.Equals(DefaultOtpExportPath))
			{
				if (!CryptoManager.DirectoryExists(OtpExportPath))
				{
					AddError(Columns.OtpExportPath, LanguageManager.GetMessage(Managers.Messages.ErrorDirectoryReadOnly));
				}

				if (!CryptoManager.DriveHasSpace(OtpExportPath, OtpDataPath))
				{
					AddError(Columns.OtpExportPath, LanguageManager.GetMessage(Managers.Messages.ErrorDriveNoSpace));
				}
			}
		}

		public string DefaultOtpKeyName
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleKeyName); }
		}

		/// <summary>
		/// No validation here; CreateOtpCanFire applies the naming rules.
		/// </summary>
		public string OtpKeyName
		{
			get { return _otpKeyName; }
			set
			{
				_otpKeyName = value;
				base.RaisePropertyChanged("OtpKeyName");
			}
		}

		public string DefaultImportPath
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleImportPath); }
		}

		public string ImportPath
		{
			get { return _importPath; }
			set
			{
				if (_importPath != value)
				{
					_importPath = value;
					EvaluateImportPath();
					base.RaisePropertyChanged("ImportPath");
				}
			}
		}

		/// <summary>
		/// An export file is rejected first and the method returns, so ErrorImportExists is only
		/// tested for a file that is not an export.
		/// </summary>
		private void EvaluateImportPath()
		{
			if (!string.IsNullOrEmpty(ImportPath) && !ImportPath.Equals(DefaultImportPath))
			{
				if (CryptoManager.IsKeyExport(ImportPath))
				{
					AddError(Columns.ImportPath, LanguageManager.GetMessage(Managers.Messages.ErrorKeyIsExport));
					return;
				}
				
				if (CryptoManager.KeyExists(ImportPath))
				{
					AddError(Columns.ImportPath, LanguageManager.GetMessage(Managers.Messages.ErrorImportExists));
				}
			}
		}

		public string DefaultDeleteFilePath
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleDeleteFile); }
		}

		public string DeleteFilePath
		{
			get { return _deleteFilePath; }
			set
			{
				if (_deleteFilePath != value)
				{
					_deleteFilePath = value;
					EvaluateDeleteFilePath();
					base.RaisePropertyChanged("DeleteFilePath");
				}
			}
		}

		/// <summary>
		/// Existence is checked first; FileCanDelete is asked only about a file that exists.
		/// </summary>
		private void EvaluateDeleteFilePath()
		{
			if (!string.IsNullOrEmpty(DeleteFilePath) && !DeleteFilePath.Equals(DefaultDeleteFilePath))
			{
				if (!CryptoManager.FileExists(DeleteFilePath))
				{
					AddError(Columns.DeleteFilePath, LanguageManager.GetMessage(Managers.Messages.ErrorFileNotFound));
				}
				else if (!CryptoManager.FileCanDelete(DeleteFilePath))
				{
					AddError(Columns.DeleteFilePath, LanguageManager.GetMessage(Managers.Messages.ErrorFileReadOnly));
				}
			}
		}

		/// <summary>
		/// Acts only on a real change. Cancelling puts DeleteKeyName back to its title. Either
		/// value closes the key dialog, which re-enables the controls through AnimateKeyDialog.
		/// </summary>
		public bool DeleteCancelled
		{
			get { return _deleteCancelled; }
			set
			{
				if (_deleteCancelled != value)
				{
					_deleteCancelled = value;

					if (value)
					{
						DeleteKeyName = DefaultDeleteKeyName;
					}

					AnimateKeyDialog = false;
					base.RaisePropertyChanged("DeleteCancelled");
				}
			}
		}

		public string DefaultDeleteKeyName
		{
			get { return LanguageManager.GetMessage(Managers.Messages.TitleDeleteName); }
		}

		public string DeleteKeyName
		{
			get { return _deleteKeyName; }
			set
			{
				_deleteKeyName = value;
				EvaluateDeleteKeyName();
				base.RaisePropertyChanged("DeleteKeyName");
			}
		}

		/// <summary>
		/// Has side effects beyond validation. A name KeyManager knows but whose file is gone is
		/// removed from the key store as well as reported. A name whose file exists and is writable
		/// closes the key dialog, so choosing a name ends the selection step.
		/// </summary>
		private void EvaluateDeleteKeyName()
		{
			if (!string.IsNullOrEmpty(DeleteKeyName) && !DeleteKeyName.Equals(DefaultDeleteKeyName))
			{
				if (KeyManager.Exists(DeleteKeyName))
				{
					// KeyGetPath returns an empty string for a name KeyManager cannot find; here
					// the name is known to exist.
					if (!CryptoManager.FileExists(KeyGetPath(DeleteKeyName)))
					{
						KeyData key = KeyManager.GetKey(DeleteKeyName);
						KeyManager.Remove(key);
						AddError(Columns.DeleteKeyName, LanguageManager.GetMessage(Managers.Messages.ErrorFileNotFound));
					}
					else if (CryptoManager.FileReadOnly(KeyGetPath(DeleteKeyName)))
					{
						AddError(Columns.DeleteKeyName, LanguageManager.GetMessage(Managers.Messages.ErrorFileReadOnly));
					}
					else
					{
						AnimateKeyDialog = false;
					}
				}
				else
				{
					AddError(Columns.DeleteKeyName, LanguageManager.GetMessage(Managers.Messages.ErrorFileNotFound));
				}
			}
		}

		/// <summary>
		/// Binds to KeyManager's own collection rather than a copy.
		/// </summary>
		public ObservableCollection<KeyData> KeyDataSource
		{
			get { return KeyManager.KeyStore; }
		}

		/// <summary>
		/// Opening the browser disables the controls and closing it enables them. This happens only
		/// on a change, so setting the same value leaves ControlsEnabled alone.
		/// </summary>
		public bool AnimateDialog
		{
			get { return _animateDialog; }
			set
			{
				if (_animateDialog != value)
				{
					_animateDialog = value;
					ControlsEnabled = !value;
					base.RaisePropertyChanged("AnimateDialog");
				}
			}
		}

		public bool AnimateEnt
		{
			get { return _animateEnt; }
			set
			{
				_animateEnt = value;
				base.RaisePropertyChanged("AnimateEnt");
			}
		}

		public bool AnimateProgress
		{
			get { return _animateProgress; }
			set
			{
				if (_animateProgress != value)
				{
					_animateProgress = value;
					base.RaisePropertyChanged("AnimateProgress");
				}
			}
		}

		public bool AnimateLayout
		{
			get { return _animateLayout; }
			set
			{
				_animateLayout = value;
				base.RaisePropertyChanged("AnimateLayout");
			}
		}

		/// <summary>
		/// Same pairing as AnimateDialog: the key dialog disables the controls while open.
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
					base.RaisePropertyChanged("AnimateKeyDialog");
				}
			}
		}

		/// <summary>
		/// Also switches the main window toolbar through MainViewModel. Any path that sets this
		/// false must set it true again, or the toolbar stays off.
		/// </summary>
		public bool ControlsEnabled
		{
			get { return _controlsEnabled; }
			set
			{
				_controlsEnabled = value;
				MainViewModel.ToolbarEnabled = value;
				base.RaisePropertyChanged("ControlsEnabled");
			}
		}

		/// <summary>
		/// Written when the browser closes. Every set closes the dialog, then CommandTag picks the
		/// target input. A confirmed choice copies DialogFullPath into that input; a cancel puts
		/// that input back to its title. Other tags, such as Waiting or DeleteKey, change no input.
		/// </summary>
		public bool DialogCancelled
		{
			get { return _dialogCancelled; }
			set
			{
				if (_dialogCancelled != value)
				{
					_dialogCancelled = value;
					base.RaisePropertyChanged("DialogCancelled");
				}

				// Runs on every set, even when the value is unchanged, so a repeated cancel still
				// closes the dialog and re-enables controls.
				AnimateDialog = false;

				if (!_dialogCancelled)
				{
					switch (CommandTag)
					{
						case CommandTags.DeleteFile:
							DeleteFilePath = DialogFullPath;
							break;
						case CommandTags.NewKey:
							// The KeyPath setter ignores "", so an empty DialogFullPath leaves the
							// previous folder in place.
							KeyPath = DialogFullPath;
							break;
						case CommandTags.Import:
							ImportPath = DialogFullPath;
							break;
						case CommandTags.ImportRandom:
							OtpDataPath = DialogFullPath;
							break;
						case CommandTags.ExportOtp:
							// OtpExportPath has the same empty-string guard as KeyPath.
							OtpExportPath = DialogFullPath;
							break;
					}
				}
				else
				{
					switch (CommandTag)
					{
						case CommandTags.DeleteFile:
							DeleteFilePath = DefaultDeleteFilePath;
							break;
						case CommandTags.NewKey:
							KeyPath = DefaultKeyPath;
							break;
						case CommandTags.Import:
							ImportPath = DefaultImportPath;
							break;
						case CommandTags.ImportRandom:
							OtpDataPath = DefaultOtpDataPath;
							break;
						case CommandTags.ExportOtp:
							OtpExportPath = DefaultOtpExportPath;
							break;
					}
				}
			}
		}

		public string DialogFullPath
		{
			get { return _dialogFullPath; }
			set
			{
				if (_dialogFullPath != value)
				{
					_dialogFullPath = value;
					base.RaisePropertyChanged("DialogFullPath");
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
					base.RaisePropertyChanged("DialogSearchString");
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
					base.RaisePropertyChanged("DialogTag");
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
					base.RaisePropertyChanged("DialogText");
				}
			}
		}

		public Browsers DialogType
		{
			get { return _dialogType; }
			set
			{
				if (_dialogType != value)
				{
					_dialogType = value;
					base.RaisePropertyChanged("DialogType");
				}
			}
		}

		/// <summary>
		/// Private and raises no notification. Read by DialogCancelled, PreloadProgress and
		/// GetMessage.
		/// </summary>
		private CommandTags CommandTag
		{
			get { return _commandTag; }
			set { _commandTag = value; }
		}

		/// <summary>
		/// Pass-throughs to objects owned by CryptoManager and StorageManager, which the view binds
		/// to directly.
		/// </summary>
		public Result EntResult { get { return CryptoManager.EntResult; } }
		public bool EntEnabled { get { return StorageManager.EntropyReport; } }
		public ProgressData Progress { get { return CryptoManager.Progress; } }

		public SmartBox.ErrorDisplays SmartBoxErrorDisplay
		{
			get { return _smartBoxErrorDisplay; }
			set
			{
				if (_smartBoxErrorDisplay != value)
				{
					_smartBoxErrorDisplay = value;
					base.RaisePropertyChanged("SmartBoxErrorDisplay");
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
					base.RaisePropertyChanged("SmartBoxMessageStyle");
				}
			}
		}

		/// <summary>
		/// GetMessage sets this to 0 and then to 2 or 3, so two equal times in a row still produce
		/// a change.
		/// </summary>
		public double SmartBoxResetTime
		{
			get { return _smartBoxResetTime; }
			set
			{
				if (_smartBoxResetTime != value)
				{
					_smartBoxResetTime = value;
					base.RaisePropertyChanged("SmartBoxResetTime");
				}
			}
		}

		/// <summary>
		/// Stored on the main view model, not here.
		/// </summary>
		public string FooterText { get { return MainViewModel.FooterText; } set { MainViewModel.FooterText = value; } }
		#endregion

		#region Delegated Methods
		/// <summary>
		/// Resets every input when the view loads. A caller that finds the static flag already set
		/// skips the reset instead of waiting. The finally block clears the flag even if ResetData
		/// throws.
		/// </summary>
		void IViewModelInterface.Loaded()
		{
			// Only one task at a time
			if (0 == Interlocked.Exchange(ref _Locked, 1))
			{
				try
				{
					ResetData(CommandTags.Reset);
				}
				finally
				{
					Interlocked.Exchange(ref _Locked, 0);
				}
			}
		}

		public string Name
		{
			get { return "Manage"; }
		}

		/// <summary>
		/// Looked up on each access, so it needs Application.Current with a main window whose
		/// DataContext is an ApplicationViewModel. Otherwise the member access or cast throws.
		/// </summary>
		public ApplicationViewModel MainViewModel
		{
			get { return (ApplicationViewModel)Application.Current.MainWindow.DataContext; }
		}

		/// <summary>
		/// Nothing to do here; Loaded performs the reset for this view.
		/// </summary>
		void IViewModelInterface.Reset()
		{
		}
		#endregion

		#region Binding Commands
		public ICommand CreateOtpCommand
		{
			// CanExecute calls CreateOtpCanFire each time it is queried, so the button follows the
			// inputs.
			get { return _createOtpCommand ?? (_createOtpCommand = new RelayCommand(param => CreateOtp(), param => CanCreateOtp)); }
		}

		private bool CanCreateOtp
		{
			get { return CreateOtpCanFire(); }
		}

		/// <summary>
		/// Builds a key from a user-supplied random file. The key is registered with KeyManager and
		/// positioned just past the header. Progress is shown while CryptoManager.CreateOtp writes
		/// the local export copy and the file in OtpExportPath. On success the entropy report may
		/// run on the new file; on failure the registered key and any partly written files are
		/// removed. Every path ends with the OTP inputs back at their titles.
		/// </summary>
		private void CreateOtp()
		{
			// The command may fire after the inputs changed, so the checks are repeated here.
			if (!CreateOtpCanFire())
			{
				return;
			}

			// Configure the manager
			StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreating));
			// The key size is the data file's length in bytes plus the key header, so a one-time
			// pad can hold no more than the random data supplied.
			long DataSize = CryptoManager.FileGetSize(OtpDataPath);

			// Create the Key
			KeyData NewKey = KeyManager.Create(OtpKeyName, (ulong)(DataSize + Factory.KeyHeader.GetHeaderSize));

			// Need Key
			if (NewKey == null)
			{
				// Remove the key
				KeyManager.Remove(NewKey);

				// Reset all data
				ResetData(CommandTags.ExportOtp, false);
				// Queued on the name column so the message appears on the OTP key name box.
				AddError(Columns.OtpKeyName, LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));
				return;
			}

			// Set the key position
			NewKey.KeyPosition = (ulong)Factory.KeyHeader.GetHeaderSize;

			// Update Command Tag
			CommandTag = CommandTags.ExportOtp;

			// Update the user
			StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreating));

			// Initialize the progress bar
			PreloadProgress(NewKey);

			// Disable the UI Controls
			ControlsEnabled = false;

			// Animate the Progress Bar
			Progress.AnimateFlyOut = true;

			// Get an export path for the key
			string ExportPath = KeyManager.GetExportPath(OtpKeyName);

			// Export to selected path
			string SelectedPath = Path.Combine(OtpExportPath, OtpKeyName + ".vkey");

			// Verify existing
			if (File.Exists(SelectedPath))
			{
				// An existing file is not overwritten; FileUtilities picks another name in the
				// same folder.
				SelectedPath = FileUtilities.FileGetUniqueName(SelectedPath);
			}

			// Create the key
			if (CryptoManager.CreateOtp(NewKey.KeyId, OtpDataPath, ExportPath, SelectedPath))
			{
				// Update success
				CommandTag = CommandTags.Success;
				// With CommandTag now Success, GetMessage shows this in the success style with
				// reset time 2 rather than as an error.
				AddError(Columns.OtpKeyName, LanguageManager.GetMessage(Managers.Messages.KeyCreated));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreated));

				// Check EntropyReport
				if (StorageManager.EntropyReport)
				{
					// The progress panel is switched to its layout state while the entropy report
					// runs on the written file.
					Progress.AnimateFlyOut = false;
					Progress.AnimateLayout = true;

					// Start calculating entropy
					CryptoManager.CalculateEntropy(SelectedPath, StorageManager.CustomSampleSize ? StorageManager.EntropySampleSize : 5);

					// Fly the progress bar away
					Progress.AnimateFlyOff = true;
					// Shows the entropy result panel, which ResetEnt hides again.
					AnimateEnt = true;
				}
			}
			else
			{
				// Fly the progress bar away
				Progress.AnimateFlyOut = false;
				// On failure the progress panel leaves at once and no entropy report runs.
				Progress.AnimateFlyOff = true;

				// Remove the key
				KeyManager.Remove(NewKey);

				// Verify files
				if (File.Exists(ExportPath))
				{
					// Partial output from the failed run is removed from both the export location
					// and the chosen folder.
					CryptoManager.Delete(ExportPath, false);
				}

				if (File.Exists(SelectedPath))
				{
					CryptoManager.Delete(SelectedPath, false);
				}

				AddError(Columns.OtpKeyName, LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));

				// Reset result in case there is entropy already calculated
				ResetEnt();
			}

			// Remove if unused
			if (!StorageManager.UseLocalExport)
			{
				// When local export is off, the key record is dropped from KeyManager after the
				// file is written. The failure branch has already removed it by this point.
				KeyManager.Remove(NewKey);
			}

			// Reset all
			ResetData(CommandTags.ExportOtp, false);
			// Non-exclusive reset clears only the OTP inputs. Controls come back on and the
			// progress data is cleared for the next run.
			ControlsEnabled = true;
			Progress.Reset();
			OtpKeyName = DefaultOtpKeyName;
		}

		/// <summary>
		/// Needs a chosen data file, a chosen export folder, and a key name longer than four
		/// characters that differs from the title and is not already a key. For example "abcd"
		/// fails on length and an unused "abcde" passes. Queued validation messages do not block
		/// the command.
		/// </summary>
		private bool CreateOtpCanFire()
		{
			if (!string.IsNullOrEmpty(OtpDataPath) && !OtpDataPath.Equals(DefaultOtpDataPath) && 
				!string.IsNullOrEmpty(OtpExportPath) && !OtpExportPath.Equals(DefaultOtpExportPath) && 
				!string.IsNullOrEmpty(OtpKeyName) && !OtpKeyName.Equals(DefaultOtpKeyName) &&
				OtpKeyName.Length > 4)
			{
				return !KeyManager.Exists(OtpKeyName);
			}

			return false;
		}

		public ICommand CreateKeyCommand
		{
			get { return _createKeyCommand ?? (_createKeyCommand = new RelayCommand(param => CreateKey(), param => CanCreateKey)); }
		}

		private bool CanCreateKey
		{
			get { return CreateKeyCanFire(); }
		}

		/// <summary>
		/// Same flow as CreateOtp, but CryptoManager.Create generates the key bytes from KeySize
		/// and writes the file into KeyPath. On success without an entropy report, the progress
		/// panel leaves at once.
		/// </summary>
		private void CreateKey()
		{
			if (!CreateKeyCanFire())
			{
				return;
			}

			// Configure the manager
			StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreating));
			// KeySize is parsed by ConvertType and scaled by CryptoManager.ConvertToBytes, which
			// fixes the unit the user types.
			long Size = CryptoManager.ConvertToBytes(ConvertType(KeySize));

			// Create the Key
			KeyData NewKey = KeyManager.Create(KeyName, (ulong)Size);

			// Need Key
			if (NewKey == null)
			{
				// Remove the key
				KeyManager.Remove(NewKey);

				// Reset all data
				ResetData(CommandTags.NewKey, false);
				// Queued on the KeyName column so the failure shows on the name box.
				AddError(Columns.KeyName, LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));
				return;
			}

			// Set the key position
			NewKey.KeyPosition = (ulong)Factory.KeyHeader.GetHeaderSize;

			// Update Command Tag
			CommandTag = CommandTags.NewKey;

			// Update the user
			StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreating));

			// Initialize the progress bar
			PreloadProgress(NewKey);

			// Disable the UI Controls
			ControlsEnabled = false;

			// Animate the Progress Bar
			Progress.AnimateFlyOut = true;

			// Get an export path for the key
			string ExportPath = KeyManager.GetExportPath(KeyName);

			// Export to selected path
			string SelectedPath = Path.Combine(KeyPath, KeyName + ".vkey");

			// Verify existing
			if (File.Exists(SelectedPath))
			{
				// An existing file keeps its name; the new key gets a unique one beside it.
				SelectedPath = FileUtilities.FileGetUniqueName(SelectedPath);
			}

			// Create the key
			if (CryptoManager.Create(Size, NewKey.KeyId, ExportPath, SelectedPath))
			{
				// Update success
				CommandTag = CommandTags.Success;
				// The Success tag makes GetMessage style this as a success message.
				AddError(Columns.KeyName, LanguageManager.GetMessage(Managers.Messages.KeyCreated));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreated));

				// Check EntropyReport
				if (StorageManager.EntropyReport)
				{
					Progress.AnimateFlyOut = false;
					Progress.AnimateLayout = true;

					// Start calculating entropy
					CryptoManager.CalculateEntropy(SelectedPath, StorageManager.CustomSampleSize ? StorageManager.EntropySampleSize : 5);

					// Fly the progress bar away
					Progress.AnimateFlyOff = true;
					AnimateEnt = true;
				}
				else
				{
					// No entropy report, so the progress panel leaves straight away.
					Progress.AnimateFlyOut = false;
					Progress.AnimateFlyOff = true;
				}
			}
			else // Key Failed
			{
				// Fly the progress bar away
				Progress.AnimateFlyOut = false;
				Progress.AnimateFlyOff = true;

				// Remove the key
				KeyManager.Remove(NewKey);

				// Verify files
				if (File.Exists(ExportPath))
				{
					// Partial output from the failed run is removed from both locations.
					CryptoManager.Delete(ExportPath, false);
				}

				if (File.Exists(SelectedPath))
				{
					CryptoManager.Delete(SelectedPath, false);
				}

				AddError(Columns.KeyName, LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyCreateFail));

				// Reset result in case there is entropy already calculated
				ResetEnt();
			}

			// Remove if unused
			if (!StorageManager.UseLocalExport)
			{
				// When local export is off, the key record is dropped after its file is written.
				KeyManager.Remove(NewKey);
			}

			// Reset all
			ResetData(CommandTags.NewKey, false);
			// Controls are re-enabled, progress is cleared and the name box returns to its title
			// for the next key.
			ControlsEnabled = true;
			Progress.Reset();
			KeyName = DefaultKeyName;
		}

		/// <summary>
		/// Requires a nonzero numeric size accepted by IsValidKeySize, a chosen folder, and a new
		/// name longer than four characters. For example "1k" parses to 0 and fails, and "1,000"
		/// also fails because the parse allows no group separators.
		/// </summary>
		private bool CreateKeyCanFire()
		{
			if (!string.IsNullOrEmpty(KeySize) && ConvertType(KeySize) != 0 && CryptoManager.IsValidKeySize(ConvertType(KeySize)) && !string.IsNullOrEmpty(KeyPath) && !KeyPath.Equals(DefaultKeyPath) && !string.IsNullOrEmpty(KeyName) && !KeyName.Equals(DefaultKeyName) && KeyName.Length > 4)
			{
				return !KeyManager.Exists(KeyName);
			}

			return false;
		}

		public ICommand DeleteFileCommand
		{
			get { return _deleteFileCommand ?? (_deleteFileCommand = new RelayCommand(param => DeleteFile(), param => CanDeleteFile)); }
		}

		private bool CanDeleteFile
		{
			get { return DeleteFileCanFire(); }
		}

		/// <summary>
		/// Deletes the chosen file through CryptoManager.Delete with its second argument true,
		/// where the cleanup paths pass false. The outcome and the file's full name are written to
		/// the log, and DeleteFilePath then returns to its title.
		/// </summary>
		private void DeleteFile()
		{
			if (!DeleteFileCanFire())
			{
				return;
			}

			// The file may have vanished since it was chosen; that case is reported and logged as
			// a failed delete.
			if (CryptoManager.FileExists(DeleteFilePath))
			{
				ControlsEnabled = false;

				// Delete file
				if (CryptoManager.Delete(DeleteFilePath, true))
				{
					// With CommandTag Success, the message on the path box is styled as a success.
					CommandTag = CommandTags.Success;
					AddError(Columns.DeleteFilePath, LanguageManager.GetMessage(Managers.Messages.FileDeleteSuccess));
					StatusMessage(LanguageManager.GetMessage(Managers.Messages.FileDeleteSuccess));
					Logger.Message(LanguageManager.GetMessage(Managers.Messages.FileDeleteSuccess) + " [" + FileUtilities.FileGetFullName(DeleteFilePath) + "]");
				}
				else
				{
					AddError(Columns.DeleteFilePath, LanguageManager.GetMessage(Managers.Messages.FileDeleteFail));
					StatusMessage(LanguageManager.GetMessage(Managers.Messages.FileDeleteFail));
					Logger.Message(LanguageManager.GetMessage(Managers.Messages.FileDeleteFail) + " [" + FileUtilities.FileGetFullName(DeleteFilePath) + "]");
				}
			}
			else
			{
				AddError(Columns.DeleteFilePath, LanguageManager.GetMessage(Managers.Messages.FileDeleteFail));
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.FileDeleteFail));
				Logger.Message(LanguageManager.GetMessage(Managers.Messages.FileDeleteFail) + " [" + FileUtilities.FileGetFullName(DeleteFilePath) + "]");
			}

			// Non-exclusive reset clears only the delete-file input before controls come back.
			ResetData(CommandTags.DeleteFile, false);
			ControlsEnabled = true;
		}

		private bool DeleteFileCanFire()
		{
			return !string.IsNullOrEmpty(DeleteFilePath) && !DeleteFilePath.Equals(DefaultDeleteFilePath);
		}

		public ICommand DeleteKeyCommand
		{
			get { return _deleteKeyCommand ?? (_deleteKeyCommand = new RelayCommand(param => DeleteKey(), param => CanDeleteKey)); }
		}

		private bool CanDeleteKey
		{
			get { return DeleteKeyCanFire(); }
		}

		/// <summary>
		/// Removes the selected key by name. Only a success queues a message on the DeleteKeyName
		/// column; a failure updates the footer only.
		/// </summary>
		private void DeleteKey()
		{
			if (!DeleteKeyCanFire())
			{
				return;
			}

			if (KeyManager.Exists(DeleteKeyName))
			{
				ControlsEnabled = false;

				if (KeyManager.Remove(DeleteKeyName))
				{
					CommandTag = CommandTags.Success;
					AddError(Columns.DeleteKeyName, LanguageManager.GetMessage(Managers.Messages.KeyDestroyed));
					StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyDestroyed));
				}
				else
				{
					StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyDestroyFail));
				}
			}
			else
			{
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyDestroyFail));
			}

			// Controls return before the name is reset to its title.
			ControlsEnabled = true;
			ResetData(CommandTags.DeleteKey, false);
		}

		private bool DeleteKeyCanFire()
		{
			// Unlike DeleteFileCanFire, this also asks KeyManager whether the name exists.
			return (!string.IsNullOrEmpty(DeleteKeyName) && (!DeleteKeyName.Equals(DefaultDeleteKeyName) && KeyManager.Exists(DeleteKeyName)));
		}

		public ICommand LoadKeyCommand
		{
			get { return _loadKeyCommand ?? (_loadKeyCommand = new RelayCommand(param => LoadKey(), param => CanLoadKey)); }
		}

		private bool CanLoadKey
		{
			get { return true; }
		}

		/// <summary>
		/// Clears every input to its title, since the Reset group ignores the Exclusive flag. It
		/// then opens the key dialog, which disables the controls until a name is chosen or the
		/// dialog is cancelled.
		/// </summary>
		private void LoadKey()
		{
			CommandTag = CommandTags.DeleteKey;
			ResetData(CommandTags.Reset, false);
			AnimateKeyDialog = true;
		}

		public ICommand ImportKeyCommand
		{
			get { return _importKeyCommand ?? (_importKeyCommand = new RelayCommand(param => ImportKey(), param => CanImportKey)); }
		}

		private bool CanImportKey
		{
			get { return ImportCanFire(); }
		}

		/// <summary>
		/// Reads the key from the file first; a null result means the file gives no usable key, and
		/// only the footer reports it. Otherwise the progress panel shows while
		/// CryptoManager.Import runs. Both paths clear the import path, then every input, and send
		/// the progress panel away.
		/// </summary>
		private void ImportKey()
		{
			if (!ImportCanFire())
			{
				return;
			}

			KeyData Key = KeyManager.GetKeyFromFile(ImportPath);

			// PreloadProgress reads CommandTag for its header, so the Import tag is set before it
			// is called.
			if (Key != null)
			{
				// Update CommandTag
				CommandTag = CommandTags.Import;

				// Update the user
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyImporting));

				// Init the progress bar
				PreloadProgress(Key);

				// Disable controls
				ControlsEnabled = false;

				// Animate the progress
				Progress.AnimateFlyOut = true;

				// Attempt to import the key
				if (CryptoManager.Import(ImportPath))
				{
					// Update the command tag
					CommandTag = CommandTags.Success;
					// Queued on the ImportPath column and styled as success because of the tag set
					// just above.
					AddError(Columns.ImportPath, LanguageManager.GetMessage(Managers.Messages.KeyImported));
					StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyImported));
				}
				else // Import failed
				{
					// Update the user
					StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyImportFail));
				}
			}
			else
			{
				// Not a valid key
				StatusMessage(LanguageManager.GetMessage(Managers.Messages.KeyImportFail));
			}

			// Reset progress
			ResetData(CommandTags.Import, false);
			// The progress panel leaves even when the import was never started.
			Progress.AnimateFlyOut = false;
			Progress.AnimateFlyOff = true;
			Progress.Reset();

			// Reset all
			ResetData(CommandTags.Reset, false);
			ControlsEnabled = true;
		}

		private bool ImportCanFire()
		{
			return !string.IsNullOrEmpty(ImportPath) && !ImportPath.Equals(DefaultImportPath);
		}

		public ICommand ShowDialogCommand
		{
			get { return _showDialogCommand ?? (_showDialogCommand = new RelayCommand(param => ShowDialog(param), param => CanShowDialog)); }
		}

		private bool CanShowDialog
		{
			get { return true; }
		}

		/// <summary>
		/// Parameter strings from the view pick the browser mode, file filter, target tag and reset
		/// group. Each known value clears the other tasks' inputs and keeps its own. An unknown or
		/// non-string parameter still opens the browser, with an empty filter and the previous
		/// CommandTag.
		/// </summary>
		private void ShowDialog(Object parameter)
		{
			// Reset
			DialogSearchString = "";

			if (parameter != null)
			{
				// An exact type test, so only a string parameter selects a mode.
				if (parameter.GetType() == typeof(string))
				{
					if (parameter.Equals("FileDelete"))
					{
						ResetData(CommandTags.DeleteFile);
						DialogType = Browsers.ChooseFile;
						CommandTag = CommandTags.DeleteFile;
						DialogSearchString = "*.*";
						DialogTag = "MAFD";
					}

					if (parameter.Equals("NewKey"))
					{
						ResetData(CommandTags.NewKey);
						DialogType = Browsers.ChooseFolder;
						CommandTag = CommandTags.NewKey;
						DialogSearchString = "*.*";
						DialogTag = "MANK";
					}
					else if (parameter.Equals("ImportKey"))
					{
						ResetData(CommandTags.Import);
						DialogType = Browsers.ChooseFile;
						CommandTag = CommandTags.Import;
						DialogSearchString = "*.vkey";
						DialogTag = "MAIK";
					}
					else if (parameter.Equals("ImportRandomPath"))
					{
						// Uses the ExportOtp reset group, so the OTP inputs survive while the
						// others clear. The ImportRandom tag sends the chosen file to OtpDataPath.
						ResetData(CommandTags.ExportOtp);
						DialogType = Browsers.ChooseFile;
						CommandTag = CommandTags.ImportRandom;
						DialogSearchString = "*.*";
						DialogTag = "MAIR";
					}
				}
			}

			// Opening the browser disables the controls until DialogCancelled closes it.
			AnimateDialog = true;
		}

		public ICommand ShowOtpPathDialogCommand
		{
			get { return _showOtpPathDialogCommand ?? (_showOtpPathDialogCommand = new RelayCommand(param => ShowOtpPathDialog(), param => CanShowOtpPathDialog)); }
		}

		private bool CanShowOtpPathDialog
		{
			get { return ShowOtpPathCanFire(); }
		}

		/// <summary>
		/// Opens a folder chooser whose result DialogCancelled routes to OtpExportPath. Other
		/// tasks' inputs are cleared first and the OTP inputs kept.
		/// </summary>
		private void ShowOtpPathDialog()
		{
			ResetData(CommandTags.ExportOtp);
			DialogType = Browsers.ChooseFolder;
			CommandTag = CommandTags.ExportOtp;
			DialogSearchString = "*.*";
			AnimateDialog = true;
		}

		private bool ShowOtpPathCanFire()
		{
			// An export folder can be chosen only after a random data file is set.
			return !string.IsNullOrEmpty(OtpDataPath) && !OtpDataPath.Equals(DefaultOtpDataPath);
		}
		#endregion

		#region Custom Methods
		/// <summary>
		/// No object-level error; all messages are per column.
		/// </summary>
		public string Error { get { return string.Empty; } }

		/// <summary>
		/// IDataErrorInfo lookup is destructive: the first bound column asked after an AddError
		/// gets its message, then that error is removed, so each message is shown once; the other
		/// columns keep theirs.
		/// </summary>
		public string this[string ColumnName] { get { return GetMessage(ColumnName); } }

		/// <summary>
		/// The style depends on CommandTag. Success gives an animation-only success style with
		/// reset time 2; any other tag gives a tooltip error style with reset time 3. The tag then
		/// drops to Waiting, so later messages are styled as errors until the next Success.
		/// Removing a column that has no entry does nothing.
		/// </summary>
		private string GetMessage(string ColumnName)
		{
			string ReturnMessage = string.Empty;

			// Get current error if exists
			if (Errors.ContainsKey(ColumnName))
			{
				// Reset time
				SmartBoxResetTime = 0;

				// Get Message
				ReturnMessage = Errors[ColumnName];

				// Check style
				if (CommandTag == CommandTags.Success)
				{
					SmartBoxErrorDisplay = SmartBox.ErrorDisplays.AnimateOnly;
					SmartBoxMessageStyle = SmartBox.MessageStyles.Success;

					// Reset time
					SmartBoxResetTime = 2;
				}
				else
				{
					SmartBoxErrorDisplay = SmartBox.ErrorDisplays.ToolTip;
					SmartBoxMessageStyle = SmartBox.MessageStyles.Error;

					// Reset time
					SmartBoxResetTime = 3;
				}

				// Reset the command tag
				CommandTag = CommandTags.Waiting;
			}

			if (Errors.Count > 0)
			{
				Errors.Remove(ColumnName);
			}

			return ReturnMessage;
		}

		/// <summary>
		/// First message wins. For example, if a file is missing and also not random, only
		/// ErrorFileNotFound is kept for OtpDataPath.
		/// </summary>
		private void AddError(Columns Column, string Message)
		{
			if (!Errors.ContainsKey(GetColumn(Column)))
			{
				Errors.Add(GetColumn(Column), Message);
			}
		}

		/// <summary>
		/// Returns 0 for null, empty or unparseable text, such as "12a" or a value beyond the Int64
		/// range. Callers treat 0 as "no size". Negative numbers parse, and IsValidKeySize decides
		/// about them.
		/// </summary>
		private Int64 ConvertType(string Size)
		{
			Int64 NewSize = 0;

			if (!string.IsNullOrEmpty(Size))
			{
				if (Int64.TryParse(Size, out NewSize))
				{
					return NewSize;
				}
			}

			return 0;
		}

		/// <summary>
		/// The enum member name is the dictionary key and must match the bound property name.
		/// </summary>
		private string GetColumn(Columns Column)
		{
			return Column.ToString();
		}

		private void PreloadProgress(KeyData Key)
		{
			// Completion estimate assumes 8 units of KeySize per second, e.g. 4096 gives 512
			// seconds, shown as "08:32"; whole hours are put in front, so 28800 (1 hour) shows as
			// "1:00:00".
			TimeSpan TS = TimeSpan.FromSeconds(Key.KeySize / 8);
			// The int cast floors the hours and mm:ss omits them. For example 3725 seconds gives
			// "1:02:05".
			string KeyTime = (TS.TotalHours >= 1 ? (int)TS.TotalHours + ":" : string.Empty) + TS.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
			Progress.ProgressValue = 0;
			// The bar uses a fixed scale from 0 to 100 whatever the key size.
			Progress.ProgressMaximum = 100;
			Progress.ProgressKeyName = LanguageManager.GetMessage(Managers.Messages.ProgressUser) + " " + Key.KeyName;
			Progress.ProgressCompletionTime = LanguageManager.GetMessage(Managers.Messages.ProgressCompletion) + " " + KeyTime;
			Progress.ProgressBlockCount = "0 " + LanguageManager.GetMessage(Managers.Messages.ProgressBlockCount);

			// Callers set CommandTag before calling. Tags outside these cases leave the previous
			// header in place.
			switch (CommandTag)
			{
				case CommandTags.Import:
					Progress.ProgressHeader = LanguageManager.GetMessage(Managers.Messages.ProgressImporting);
					break;
				case CommandTags.ExportOtp:
				case CommandTags.NewKey:
					Progress.ProgressHeader = LanguageManager.GetMessage(Managers.Messages.ProgressHeader);
					break;
			}
		}

		/// <summary>
		/// Returns an empty string when KeyManager does not know the name.
		/// </summary>
		private string KeyGetPath(string keyName)
		{
			KeyData SelectedKey = KeyManager.GetKey(keyName);

			if (SelectedKey != null)
			{
				return KeyManager.GetKeyPath(SelectedKey);
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns inputs to their titles by group. With Exclusive true, the default used before a
		/// browser opens, the task's own inputs are kept and the other groups cleared. With false,
		/// used after a task ends, only the task's own inputs are cleared. DeleteFile, Dialog,
		/// EntResult, Pending and Reset ignore the flag. Each assignment goes through the property
		/// setter, so notifications and evaluation run.
		/// </summary>
		private void ResetData(CommandTags CurrentTask, bool Exclusive = true)
		{
			switch (CurrentTask)
			{
				case CommandTags.DeleteFile: // File deletion file
					DeleteFilePath = DefaultDeleteFilePath;
					break;
				case CommandTags.DeleteKey: // Key delete
					if (Exclusive)
					{
						DeleteFilePath = DefaultDeleteFilePath;
						ResetEnt();
						ImportPath = DefaultImportPath;
						KeyName = DefaultKeyName;
						KeySize = DefaultKeySize;
						KeyPath = DefaultKeyPath;
						OtpDataPath = DefaultOtpDataPath;
						OtpExportPath = DefaultOtpExportPath;
						OtpKeyName = DefaultOtpKeyName;
					}
					else
					{
						DeleteKeyName = DefaultDeleteKeyName;
					}
					break;
				case CommandTags.Dialog: // General dialog reset
					DialogFullPath = string.Empty;
					DialogText = string.Empty;
					break;
				case CommandTags.EntResult: // Ent results
					ResetEnt();
					break;
				case CommandTags.Import: // Key message
					if (Exclusive)
					{
						DeleteFilePath = DefaultDeleteFilePath;
						ResetEnt();
						DeleteKeyName = DefaultDeleteKeyName;
						KeyName = DefaultKeyName;
						KeySize = DefaultKeySize;
						KeyPath = DefaultKeyPath;
						OtpDataPath = DefaultOtpDataPath;
						OtpExportPath = DefaultOtpExportPath;
						OtpKeyName = DefaultOtpKeyName;
					}
					else
					{
						ImportPath = DefaultImportPath;
					}
					break;
				case CommandTags.ExportOtp: // Reset result arguments but don't set new path
					if (Exclusive)
					{
						DeleteFilePath = DefaultDeleteFilePath;
						ResetEnt();
						ImportPath = DefaultImportPath;
						DeleteKeyName = DefaultDeleteKeyName;
						KeyName = DefaultKeyName;
						KeySize = DefaultKeySize;
						KeyPath = DefaultKeyPath;
					}
					else
					{
						OtpKeyName = DefaultOtpKeyName;
						OtpDataPath = DefaultOtpDataPath;
						OtpExportPath = DefaultOtpExportPath;
					}
					break;
				case CommandTags.NewKey: // Reset result arguments but don't set new path
					if (Exclusive)
					{
						DeleteFilePath = DefaultDeleteFilePath;
						ResetEnt();
						ImportPath = DefaultImportPath;
						DeleteKeyName = DefaultDeleteKeyName;
						OtpDataPath = DefaultOtpDataPath;
						OtpExportPath = DefaultOtpExportPath;
						OtpKeyName = DefaultOtpKeyName;
					}
					else
					{
						KeyName = DefaultKeyName;
						KeyPath = DefaultKeyPath;
						KeySize = DefaultKeySize;
					}
					break;
				// Clears every input and also DeleteCancelled, then closes the browser, progress
				// and key dialogs.
				case CommandTags.Pending:
					DeleteFilePath = DefaultDeleteFilePath;
					DeleteCancelled = false;
					DeleteKeyName = DefaultDeleteKeyName;
					ResetEnt();
					ImportPath = DefaultImportPath;
					KeyName = DefaultKeyName;
					KeySize = DefaultKeySize;
					KeyPath = DefaultKeyPath;
					OtpDataPath = DefaultOtpDataPath;
					OtpExportPath = DefaultOtpExportPath;
					OtpKeyName = DefaultOtpKeyName;
					AnimateDialog = false;
					AnimateProgress = false;
					AnimateKeyDialog = false;
					break;
				case CommandTags.Reset:
					// Set before DialogCancelled = true below, so the cancel routing meets Waiting
					// and changes no input while the browser is closed.
					CommandTag = CommandTags.Waiting;
					DeleteFilePath = DefaultDeleteFilePath;
					DialogCancelled = true;
					DialogFullPath = string.Empty;
					DialogSearchString = "*.*";
					DialogText = string.Empty;
					DialogType = Browsers.ChooseFolder;
					ResetEnt();
					// The footer shows the new-key destination prompt as the screen's starting
					// message.
					FooterText = LanguageManager.GetMessage(Managers.Messages.StatusNewKeyDestination);
					ImportPath = DefaultImportPath;
					DeleteKeyName = DefaultDeleteKeyName;
					KeyName = DefaultKeyName;
					KeySize = DefaultKeySize;
					KeyPath = DefaultKeyPath;
					OtpDataPath = DefaultOtpDataPath;
					OtpExportPath = DefaultOtpExportPath;
					OtpKeyName = DefaultOtpKeyName;
					break;
			}
		}

		/// <summary>
		/// Hides the entropy panel and clears its result only when CryptoManager has one.
		/// </summary>
		private void ResetEnt()
		{
			if (EntResult != null)
			{
				AnimateEnt = false;
				EntResult.Reset();
			}
		}

		/// <summary>
		/// Same target as the FooterText setter; used to report each step and outcome.
		/// </summary>
		private void StatusMessage(string message)
		{
			if (MainViewModel != null)
			{
				MainViewModel.FooterText = message;
			}
		}
		#endregion
	}
}
