/*
 * Gates the application behind a password prompt shown as a dialog. OnApplyTemplate finds the
 * password box, focuses it and, when login escape is enabled, starts a one-second timer whose
 * ticks count toward shutting the application down. A correct password, entered through the login
 * button or through Ctrl+Alt+E when erase-on-key-press is on, stops that timer and closes the
 * dialog with a true result. The key combination also calls SecurityManager.TriggeredErase before
 * closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MimeTec.Applications.VPad.Controls;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Libraries.CryptoEngine;

namespace MimeTec.Applications.VPad {
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Null unless login escape is enabled, which is why every use checks it first.
        /// </summary>
        private DispatcherTimer _escapeTimer;
        /// <summary>
        /// Number of one-second ticks counted so far.
        /// </summary>
        private int _escapeElapsed;
        private SmartBox _smartPassword;

        #region Construction

        public LoginWindow()
        {
            InitializeComponent();
            // Once the window is loaded, focus moves to the next focusable element.
            this.Loaded += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public override void OnApplyTemplate()
        {
            // load existing
            base.OnApplyTemplate();
            _smartPassword = (SmartBox)FindElement("PasswordText");
            if (_smartPassword != null)
                _smartPassword.Focus();

            // A zero or negative escape time means no countdown is started.
            if (StorageManager.LoginEscape && StorageManager.LoginEscapeTime > 0)
            {
                // start the timer
                _escapeTimer = new DispatcherTimer();
                _escapeTimer.Interval = TimeSpan.FromSeconds(1);
                _escapeTimer.Tick += OnEscapeTimerTick;
                _escapeTimer.Start();
            }
        }
        #endregion

        #region Events

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            if (_smartPassword == null)
                return;

            if (_smartPassword.SecurePassword == null)
                return;

            // The timer is stopped before closing, so it cannot go on to shut the application down
            // after a successful login.
            if (SecurityManager.PasswordCheck(_smartPassword.SecurePassword))
            {
                if (_escapeTimer != null)
                    _escapeTimer.Stop();

                this.DialogResult = true;
            }
            else
            {
                _smartPassword.ErrorMessage = LanguageManager.GetMessage(Messages.ErrorLoginFailure);
                // reset the login button focus
                Button btn = sender as Button;
                // This assumes the sender is a Button; a wrong password leaves the dialog open
                // with the error shown.
                btn.Focus();
            }
        }

        private void OnEscapeTimerTick(object sender, EventArgs e)
        {
            _escapeElapsed++;
            // shutdown the application
            if (_escapeElapsed > StorageManager.LoginEscapeTime)
            {
                _escapeTimer.Stop();
                App.Current.Shutdown();
            }
        }

        void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            // eliminate password by combintaion key-click
            if (StorageManager.EraseOnKeyPress)
            {
                // Ctrl, Alt and E must all be held when the key press arrives; either side's
                // modifier key counts.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        if (Keyboard.IsKeyDown(Key.E))
                        {
                            if (_smartPassword.SecurePassword != null &&
                                SecurityManager.PasswordCheck(_smartPassword.SecurePassword))
                            {
                                if (_escapeTimer != null)
                                    _escapeTimer.Stop();

                                SecurityManager.TriggeredErase();
                                this.DialogResult = true;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// FindName is only tried once a template is present; any exception is swallowed and null
        /// is returned.
        /// </summary>
        private object FindElement(string name)
        {
            try
            {
                if (this.Template != null)
                    return this.FindName(name);
            }
            catch { }

            return null;
        }
        #endregion
    }
}
