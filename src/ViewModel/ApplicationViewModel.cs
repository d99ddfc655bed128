namespace MimeTec.Applications.VPad.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// The main window's DataContext: holds one instance of each screen's view model, the current
    /// one, the footer text and the toolbar state.
    /// </summary>
    public sealed class ApplicationViewModel : ViewModelBase
    {
        #region Fields
        private List<IViewModelInterface> _viewModels;
        private IViewModelInterface _currentViewModel;
        private string _footerText = string.Empty;
        private bool _toolbarEnabled = true;
        private RelayCommand _changeViewCommand;
        #endregion

        #region Constructor
        public ApplicationViewModel()
        {
            CreateViewModels();
        }
        #endregion

        #region Properties
        public IViewModelInterface CurrentViewModel
        {
            get { return _currentViewModel; }
            private set
            {
                _currentViewModel = value;
                RaisePropertyChanged("CurrentViewModel");
            }
        }

        public string FooterText
        {
            get { return _footerText; }
            set
            {
                _footerText = value;
                RaisePropertyChanged("FooterText");
            }
        }

        public bool ToolbarEnabled
        {
            get { return _toolbarEnabled; }
            set
            {
                _toolbarEnabled = value;
                RaisePropertyChanged("ToolbarEnabled");
            }
        }

        /// <summary>
        /// Changes the view to the one whose Name is the command parameter.
        /// </summary>
        public ICommand ChangeViewCommand
        {
            get { return _changeViewCommand ?? (_changeViewCommand = new RelayCommand(param => ChangeViewRequest(param as string), param => ToolbarEnabled)); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the view model of that name and calls its Loaded.
        /// </summary>
        public void ChangeViewRequest(string Name)
        {
            IViewModelInterface target = _viewModels.FirstOrDefault(model => model.Name == Name);
            if (target == null)
                return;

            CurrentViewModel = target;
            target.Loaded();
        }

        /// <summary>
        /// Makes every view model anew, after a language change, and shows the same view again.
        /// </summary>
        public void Reset()
        {
            string current = _currentViewModel != null ? _currentViewModel.Name : "HomePage";
            CreateViewModels();
            ChangeViewRequest(current);
        }

        private void CreateViewModels()
        {
            _viewModels = new List<IViewModelInterface>()
            {
                new HomePageViewModel(),
                new EncryptViewModel(),
                new DecryptViewModel(),
                new ManageViewModel(),
                new AdvancedViewModel(),
                new SecurityViewModel(),
                new WizardViewModel(),
                new HelpViewModel(),
            };
        }
        #endregion
    }
}
