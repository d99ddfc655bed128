using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MimeTec.Applications.VPad.ViewModel;

namespace MimeTec.Applications.VPad.View
{
    /// <summary>
    /// Interaction logic for Security.xaml
    /// </summary>
    public partial class Security : UserControl
    {
        public Security()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        // The view model raises PasswordFocus when the current password verifies; the focus then
        // moves to the new-password box.
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SecurityViewModel oldModel = e.OldValue as SecurityViewModel;
            SecurityViewModel newModel = e.NewValue as SecurityViewModel;

            if (oldModel != null)
                oldModel.PropertyChanged -= OnViewModelPropertyChanged;
            if (newModel != null)
                newModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PasswordFocus" && ((SecurityViewModel)sender).PasswordFocus)
                NewPasswordText.Focus();
        }
    }
}
