namespace MimeTec.Applications.VPad.ViewModel
{
    using System.Windows;

    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public sealed class HomePageViewModel : ViewModelBase, IViewModelInterface
    {
        /// <summary>
        /// The interface name property.
        /// </summary>
        public string Name
        {
            // Fixed name exposed through IViewModelInterface for this page.
            get { return "HomePage"; }
        }

        /// <summary>
        /// Handles any actions on loading this ViewModel.
        /// </summary>
        void IViewModelInterface.Loaded()
        {
        }

        /// <summary>
        /// The Main Views DataContext as the ApplicationViewModel
        /// </summary>
        public ApplicationViewModel MainViewModel
        {
            // Throws if there is no main window or its DataContext is not an ApplicationViewModel.
            get { return (ApplicationViewModel)Application.Current.MainWindow.DataContext; }
        }

        /// <summary>
        /// Handles any actions on reseting this ViewModel.
        /// </summary>
        void IViewModelInterface.Reset()
        {
        }
    }
}
