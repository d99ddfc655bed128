/*
 * A settings view model that exposes stored options to the view through data binding. Nearly every
 * property reads straight from the static StorageManager and, when a new value differs, writes it
 * back and raises PropertyChanged. A few also push the value into Logger or adjust a related
 * setting. Language selection differs: the chosen index is kept in a local field, and the
 * LanguageIndex and LanguageAutoSelect setters call each other, so the order of their assignments
 * decides which language is applied. IDataErrorInfo reports no errors.
 */
namespace MimeTec.Applications.VPad.ViewModel
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using State;
    using Managers;

    public sealed class AdvancedViewModel : ViewModelBase, IViewModelInterface, IDataErrorInfo
    {
        public string Name
        {
            get { return "Advanced"; }
        }

        void IViewModelInterface.Loaded()
        {
        }

        public ApplicationViewModel MainViewModel
        {
            // Resolves the application view model from the main window on every read. The cast
            // throws if that DataContext is anything else, and LanguageIndex relies on it to reset
            // the main view model.
            get { return (ApplicationViewModel)Application.Current.MainWindow.DataContext; }
        }

        void IViewModelInterface.Reset()
        {
        }

        /// <summary>
        /// Like most properties here, writes back only when the value differs, so assigning the
        /// current value raises no PropertyChanged.
        /// </summary>
        public bool CustomSampleSize
        {
            get { return StorageManager.CustomSampleSize; }
            set
            {
                if (value != StorageManager.CustomSampleSize)
                {
                    StorageManager.CustomSampleSize = value;
                    this.RaisePropertyChanged("CustomSampleSize");
                }
            }
        }

        public bool DeleteDepletedKeys
        {
            get { return StorageManager.DeleteDepletedKeys; }
            set
            {
                if (value != StorageManager.DeleteDepletedKeys)
                {
                    StorageManager.DeleteDepletedKeys = value;
                    this.RaisePropertyChanged("DeleteDepletedKeys");
                }
            }
        }

        public bool DeleteEncryptedMessage
        {
            get { return StorageManager.DeleteEncryptedMessage; }
            set
            {
                if (value != StorageManager.DeleteEncryptedMessage)
                {
                    StorageManager.DeleteEncryptedMessage = value;
                    this.RaisePropertyChanged("DeleteEncryptedMessage");
                }
            }
        }

        public bool EnforceMinimumSize
        {
            get { return StorageManager.EnforceMinimumSize; }
            set
            {
                if (value != StorageManager.EnforceMinimumSize)
                {
                    StorageManager.EnforceMinimumSize = value;
                    // StorageManager already holds the new value here, so the test sees it.
                    // Turning enforcement off always resets the default size to the suggested
                    // minimum; turning it on resets only when the size is below 1 (0 becomes the
                    // minimum, 256 is kept). The reset goes through DefaultProfileSize, so that
                    // property raises its own change.
                    if (!StorageManager.EnforceMinimumSize || DefaultProfileSize < 1)
                    {
                        DefaultProfileSize = Globals.DEFAULT_PROFILE_SUGGESTED_MINIMUM;
                    }
                    this.RaisePropertyChanged("EnforceMinimumSize");
                }
            }
        }

        public bool EntropyReport
        {
            get { return StorageManager.EntropyReport; }
            set
            {
                if (value != StorageManager.EntropyReport)
                {
                    StorageManager.EntropyReport = value;
                    this.RaisePropertyChanged("EntropyReport");
                }
            }
        }

        public bool LogEntropy
        {
            get { return StorageManager.LogEntropy; }
            set
            {
                if (value != StorageManager.LogEntropy)
                {
                    StorageManager.LogEntropy = value;
                    // The flag is copied into Logger as well as StorageManager; LogErrors and
                    // LogUser do the same with their own Logger fields.
                    Logger.LogEnt = value;
                    this.RaisePropertyChanged("LogEntropy");
                }
            }
        }

        public int EntropySampleSize
        {
            get { return StorageManager.EntropySampleSize; }
            set
            {
                if (value != StorageManager.EntropySampleSize)
                {
                    StorageManager.EntropySampleSize = value;
                    this.RaisePropertyChanged("EntropySampleSize");
                }
            }
        }

        public bool ImportDeleteCopy
        {
            get { return StorageManager.ImportDeleteCopy; }
            set
            {
                if (value != StorageManager.ImportDeleteCopy)
                {
                    StorageManager.ImportDeleteCopy = value;
                    this.RaisePropertyChanged("ImportDeleteCopy");
                }
            }
        }

        public int KeyMaximumValidTime
        {
            get { return StorageManager.KeyMaximumValidTime; }
            set
            {
                if (value != StorageManager.KeyMaximumValidTime)
                {
                    StorageManager.KeyMaximumValidTime = value;
                    this.RaisePropertyChanged("KeyMaximumValidTime");
                }
            }
        }

        public bool KeyHasValidTime
        {
            get { return StorageManager.KeyHasValidTime; }
            set
            {
                if (value != StorageManager.KeyHasValidTime)
                {
                    StorageManager.KeyHasValidTime = value;
                    this.RaisePropertyChanged("KeyHasValidTime");
                }
            }
        }

        public KeyMinimumConditions KeyMinimumCondition
        {
            get { return StorageManager.KeyMinimumCondition; }
            set
            {
                if (value != StorageManager.KeyMinimumCondition)
                {
                    StorageManager.KeyMinimumCondition = value;
                    this.RaisePropertyChanged("KeyMinimumCondition");
                }
            }
        }

        public int KeyMinimumPercent
        {
            get { return StorageManager.KeyMinimumPercent; }
            set
            {
                // Zero and negative values are dropped silently, so setting 0 leaves the stored
                // percent unchanged and raises no notification.
                if (value != StorageManager.KeyMinimumPercent && value > 0)
                {
                    StorageManager.KeyMinimumPercent = value;
                    this.RaisePropertyChanged("KeyMinimumPercent");
                }
            }
        }

        public int KeyMinimumSize
        {
            get { return StorageManager.KeyMinimumSize; }
            set
            {
                // Changes are accepted only while EnforceMinimumSize is true; with enforcement
                // off, any assignment is ignored and the stored size stays as it was.
                if (value != StorageManager.KeyMinimumSize && EnforceMinimumSize == true)
                {
                    StorageManager.KeyMinimumSize = value;
                    this.RaisePropertyChanged("KeyMinimumSize");
                }
            }
        }

        /// <summary>
        /// Read from LanguageManager once, when the view model is built. Later changes in
        /// LanguageManager are not seen here except through the two language setters.
        /// </summary>
        private int _languageIndex = LanguageManager.GetLanguageIndex;
        
        public int LanguageIndex
        {
            get { return _languageIndex; }
            set
            {
                // Negative indices and repeats are ignored. The field is updated before
                // LanguageAutoSelect is cleared, so that setter, which re-applies the language for
                // LanguageIndex, already reads the new index. The language is then set here as
                // well and the main view model is reset.
                if (value > -1 && _languageIndex != value)
                {
                    _languageIndex = value;
                    Languages lang = LanguageManager.GetLanguageKey(value);

                    if (LanguageAutoSelect)
                    {
                        LanguageAutoSelect = false;
                    }

                    LanguageManager.SetLanguage(lang);
                    MainViewModel.Reset();
                    this.RaisePropertyChanged("LanguageIndex");
                }
            }
        }

        public bool LanguageAutoSelect
        {
            get { return LanguageManager.AutoSelect; }
            set
            {
                if (LanguageManager.AutoSelect != value)
                {
                    // Turning auto-select on applies the native language and passes
                    // LanguageManager's reported index back through LanguageIndex.
                    // LanguageManager.AutoSelect is still false at that point, so the nested
                    // setter does not switch auto-select off again. Turning it off re-applies the
                    // language for the current index.
                    if (value)
                    {
                        LanguageManager.Language = LanguageManager.NativeLanguage;
                        LanguageIndex = LanguageManager.GetLanguageIndex;
                    }
                    else if (LanguageIndex > -1)
                    {
                        Languages lang = LanguageManager.GetLanguageKey(LanguageIndex);
                        LanguageManager.SetLanguage(lang);
                    }

                    LanguageManager.AutoSelect = value;
                    this.RaisePropertyChanged("LanguageAutoSelect");
                }
            }
        }

        public bool LogClear
        {
            get { return StorageManager.LogClear; }
            set
            {
                if (value != StorageManager.LogClear)
                {
                    StorageManager.LogClear = value;
                    this.RaisePropertyChanged("LogClear");
                }
            }
        }

        public LogClearConditions LogClearCondition
        {
            get { return StorageManager.LogClearCondition; }
            set
            {
                if (value != StorageManager.LogClearCondition)
                {
                    StorageManager.LogClearCondition = value;
                    this.RaisePropertyChanged("LogClearCondition");
                }
            }
        }

        public bool LogErrors
        {
            get { return StorageManager.LogErrors; }
            set
            {
                if (value != StorageManager.LogErrors)
                {
                    StorageManager.LogErrors = value;
                    Logger.LogError = value;
                    this.RaisePropertyChanged("LogErrors");
                }
            }
        }

        public int LogMaximumValidSize
        {
            get { return StorageManager.LogMaximumValidSize; }
            set
            {
                if (value != StorageManager.LogMaximumValidSize)
                {
                    StorageManager.LogMaximumValidSize = value;
                    this.RaisePropertyChanged("LogMaximumValidSize");
                }
            }
        }

        public int LogMaximumValidTime
        {
            get { return StorageManager.LogMaximumValidTime; }
            set
            {
                if (value != StorageManager.LogMaximumValidTime)
                {
                    StorageManager.LogMaximumValidTime = value;
                    this.RaisePropertyChanged("LogMaximumValidTime");
                }
            }
        }

        public bool LogUser
        {
            get { return StorageManager.LogUser; }
            set
            {
                if (value != StorageManager.LogUser)
                {
                    StorageManager.LogUser = value;
                    Logger.LogDetail = value;
                    this.RaisePropertyChanged("LogUser");
                }
            }
        }

        public int DefaultProfileSize
        {
            // Backed by StorageManager.DefaultKeySize under a different name. EnforceMinimumSize
            // writes through this setter, so a reset there also notifies bindings of
            // DefaultProfileSize.
            get { return StorageManager.DefaultKeySize; }
            set
            {
                if (value != StorageManager.DefaultKeySize)
                {
                    StorageManager.DefaultKeySize = value;
                    this.RaisePropertyChanged("DefaultProfileSize");
                }
            }
        }

        public bool UseLocalExport
        {
            get { return StorageManager.UseLocalExport; }
            set
            {
                if (value != StorageManager.UseLocalExport)
                {
                    StorageManager.UseLocalExport = value;
                    this.RaisePropertyChanged("UseLocalExport");
                }
            }
        }


        public bool UseSecureErase
        {
            get { return StorageManager.UseSecureErase; }
            set
            {
                if (value != StorageManager.UseSecureErase)
                {
                    StorageManager.UseSecureErase = value;
                    this.RaisePropertyChanged("UseSecureErase");
                }
            }
        }

		#region IDataErrorInfo Members
		public string Error
		{
			// The object-level error is the indexer's answer for an empty column name, so it
			// follows whatever the indexer returns.
			get { return this[string.Empty]; }
		}

		/// <summary>
		/// Returns an empty string for every column, which IDataErrorInfo treats as no error, so no
		/// binding on this view model ever shows a validation failure.
		/// </summary>
		public string this[string columnName]
		{
			get
            {
                return string.Empty;
            }
		}
		#endregion	
    }
}
