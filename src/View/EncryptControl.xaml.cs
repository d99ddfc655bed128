/*
 * Shows the encrypt screen as a user control that keeps the application footer text in step with
 * whichever element holds keyboard focus. Focus changes are caught in the keyboard-focus preview
 * override, reduced to an element name and stored in the FocusedElement dependency property, whose
 * change callback maps known names to localized status messages on the main window's view model.
 * That view model is fetched in OnApplyTemplate, so footer updates do nothing before the template
 * has been applied.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using MimeTec.Applications.VPad.Controls;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Applications.VPad.Properties;
using MimeTec.Applications.VPad.ViewModel;

namespace MimeTec.Applications.VPad.View
{
	/// <summary>
	/// Interaction logic for Encrypt.xaml
	/// </summary>

	public partial class Encrypt : UserControl
	{
		#region Private Fields

        /// <summary>
        /// Null when no element named "UpdateProgress" is found.
        /// </summary>
        private ProgressPanel _progressUpdate;
		private ApplicationViewModel _parentDataSource;
		#endregion

		#region Constructor

		public Encrypt()
		{
			InitializeComponent();
            // After loading, focus moves to the next element in tab order so a child control
            // starts focused.
            this.Loaded += (sender, e) => { this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); };
		}

		#endregion

		#region Public Properties

        // Using a DependencyProperty as the backing store for FocusedElement.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FocusedElementProperty =
            DependencyProperty.Register("FocusedElement", typeof(string),
            typeof(Encrypt), new FrameworkPropertyMetadata("", OnFocusedElementChanged));

        public string FocusedElement
        {
            get { return (string)GetValue(FocusedElementProperty); }
            set { if (value != this.FocusedElement) { SetValue(FocusedElementProperty, value); } }
        }

		#endregion

		#region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Throws if the main window's DataContext is not an ApplicationViewModel.
            _parentDataSource = (ApplicationViewModel)System.Windows.Application.Current.MainWindow.DataContext;
            _progressUpdate = (ProgressPanel)FindElement("UpdateProgress");
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            FrameworkElement element = e.NewFocus as FrameworkElement;
            
            // trap focus events from templated textboxes within controls
            if (element == null) { return; }
            if (string.IsNullOrEmpty(element.Name)) { return; }

            // Exact type match, so TextBox subclasses take the else branch. A focused TextBox
            // reports the name of its nearest enclosing UserControl instead of its own, so a text
            // box templated inside a named control maps to that control's footer message.
            if (e.NewFocus.GetType().Equals(typeof(TextBox)))
            {
                UserControl owner = FindAncestor<UserControl>(element);
                
                if (owner != null) 
                { 
                    this.FocusedElement = owner.Name; 
                }
            }
            else 
            { 
                this.FocusedElement = element.Name; 
            }

            // Left unhandled so focus still moves normally.
            e.Handled = false;
        }

        private static void OnFocusedElementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Encrypt control = o as Encrypt;
            string name = e.NewValue as string;
            
            // Null or empty names are ignored, leaving the previous footer text in place.
            if (!String.IsNullOrEmpty(name))
            {
                control.SetFooterMessage(name);
            }
        }

        public void SetFooterMessage(string ElementName)
        {
            if (_parentDataSource == null) { return; }
            // The footer only changes while the encrypt view model is the current one.
            if (_parentDataSource.CurrentViewModel.GetType() != typeof(EncryptViewModel)) { return; }

            // Names not listed here leave the footer unchanged.
            switch (ElementName)
            {
                case "EncryptedPathButton":
                    _parentDataSource.FooterText = LanguageManager.GetMessage(Messages.StatusEncryptFile);
                    break;

                case "OutputPathButton":
                    _parentDataSource.FooterText = LanguageManager.GetMessage(Messages.StatusEncryptOutputFile);
                    break;

                case "SelectKeyButton":
                    _parentDataSource.FooterText = LanguageManager.GetMessage(Messages.StatusEncryptKey);
                    break;

                case "EncryptButton":
                    _parentDataSource.FooterText = LanguageManager.GetMessage(Messages.StatusEncrypt);
                    break;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Looks the name up with FindName only when a template is set; any exception is swallowed
        /// and gives null.
        /// </summary>
        private object FindElement(string name)
        {
            try
            {
                if (this.Template != null)
                {
                    return this.FindName(name);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Walks visual parents starting with the element itself and returns the first of type T,
        /// or null at the root, when no template is set, or on an exception.
        /// </summary>
        private T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            try
            {
                if (this.Template != null)
                {
                    do
                    {
                        if (current is T)
                        {
                            return (T)current;
                        }
                        current = VisualTreeHelper.GetParent(current);
                    }
                    while (current != null);
                }
            }
            catch { }

            return null;
        }

        #endregion
    }
}
